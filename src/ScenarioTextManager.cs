/*
 * Plays a scenario script as a stack of up to four message windows per page, which appear one
 * second apart and advance on touch. InitWindow builds the windows, the skip button and the touch
 * catcher, and SetText loads the script and opens the first window. Each Show runs the script
 * through the Execute* callbacks, which keep only the tags of the message whose index equals
 * messageCount. It then either opens that message or moves to Wait_e. A next-page tag, the end tag
 * or a full page sends it to Wait_e. Touch then either finishes the page instantly or starts the
 * next page. End tears everything down.
 */
using UnityEngine;
using System;
using System.Text;

public class ScenarioTextManager : SceneBase,	ScenarioText.IExecXmlText
{
	//! メッセージウィンドウの最大数
	public const int WINDOW_MAX = 4;
	//! 1ウィンドウ表示の時間
	const float	WAIT_TIME = 1.0f;

	//! ウィンドウ表示カウンタ
	private int messageCount;
	//! シナリオ読み込みカウンタ
	private int listCount;
	//! アバター
	private int avatarId;
	//! アバター名
	private string avatarName;
	//! テキストリスト
	private string[] textList;

	/// <summary>
	/// Icon type from the last matching kind tag; it is handed to the window as an int, where 1
	/// means avatar and 2 means monster.
	/// </summary>
	private ScenarioText.IconKind kind;

	/*!
	 * @brief メッセージウィンドウの青、右バージョン
	 */
	public ScenarioTextWindow[]		windowAllyRight = new ScenarioTextWindow[WINDOW_MAX];

	/*!
	 * @brief メッセージウィンドウの青、左バージョン
	 */
	public ScenarioTextWindow[]		windowAllyLeft = new ScenarioTextWindow[WINDOW_MAX];

	/*!
	 * @brief メッセージウィンドウの赤、右バージョン
	 */
	public ScenarioTextWindow[]		windowFoeRight = new ScenarioTextWindow[WINDOW_MAX];

	/*!
	 * @brief メッセージウィンドウの赤、左バージョン
	 */
	public ScenarioTextWindow[]		windowFoeLeft = new ScenarioTextWindow[WINDOW_MAX];

	//! ウィンドウ生成カウンタ
	private int windowCount;

	//! シナリオ.
	private ScenarioText scenarioData;
	//! シナリオ表示時間.
	private float scinarioTime;

	//! 表示タイプ。
	public enum ScenarioState {
		/// <summary>
		/// Default value of State until SetText succeeds; IsScenario treats it like End_e.
		/// </summary>
		None_e,
		//! 読み込み.
		Load_e,
		//! タッチ待機.
		Wait_e,
		//! 終了.
		End_e
	}

	/*!
	 *	プロパティ群
	 */

	//メッセージをいきなり表示させるか否か
	public bool IsNext {
		// Set when a next-page tag sits at index messageCount; it stops further windows on this
		// page and makes Touch step over that tag's slot.
		get;
		set;
	}

	//終了判定
	public bool IsEnd {
		// Set when the end tag sits at index messageCount; Show and Touch open no more windows
		// while it is true.
		get;
		set;
	}

	//ウィンドウ開く場所
	public ScenarioText.WindowType Type {
		// Type and Color keep their previous values when a tag carries a code other than 1 or 2;
		// if neither branch in ShowWindow matches, no window is filled but both counters still
		// advance.
		get;
		set;
	}

	//ウィンドウの色
	public ScenarioText.WindowColor Color {
		get;
		set;
	}

	// シーンの状態
	public ScenarioState State {
		get;
		set;
	}

	// トランスボタン
	private TransButton transButton = null;
	// トランスボタン管理オブジェクト
	private GameObject transObj = null;
	// スキップボタン
	private ScenarioSkipButton	skipButton = null;
	/// <summary>
	/// Found under the UI root in InitWindow; its colliders stay disabled while the scenario runs
	/// and End re-enables them.
	/// </summary>
	private Transform sideBar = null;

	// 初期化
	protected override void AwakeScene()
	{
		// Only the wrappers are created here; their prefabs are attached by InitWindow, which must
		// run before any Show.
		for(int i = 0; i < WINDOW_MAX; ++i) {
			windowAllyRight[i] = new ScenarioTextWindow();
			windowAllyLeft[i] = new ScenarioTextWindow();
			windowFoeRight[i] = new ScenarioTextWindow();
			windowFoeLeft[i] = new ScenarioTextWindow();
		}
		messageCount = 0;
		listCount = 0;
		windowCount = 0;
		scenarioData = new ScenarioText();
	}

	// シーン毎の更新
	protected override void UpdateScene() {
		// ウィンドウの表示時間をカウントする。
		// 0になったら次のウィンドウを開く。

		if(scinarioTime > 0) {
			// Counts down the gap between windows without clamping to zero; Show resets it to
			// WAIT_TIME after each window it opens.
			scinarioTime -= Time.deltaTime;
		}
		else {
			if(State == ScenarioState.Load_e) {
				Show();
			}
		}
	}

	// ウィンドウ生成.
	private void ShowWindow()
	{
		// windowCount is both the slot index into the four arrays and the number of windows open
		// on this page, so a fifth call on one page is ignored.
		if(windowCount >= WINDOW_MAX) {
			return;
		}

		// textList holds per-gender variants; index 0 or 1 comes from the player's avatar, and any
		// other or missing gender falls back to 0.
		int genderType = 0;
		AvatarData.Info avatar = AvatarData.GetAvatar((int)UserData.AvatarId);
		if(avatar != null) {
			if(avatar.genderType == 0 ||
				avatar.genderType == 1) {
				genderType = avatar.genderType;
			}
		}

		if(Type == ScenarioText.WindowType.Left_e){
			if(Color == ScenarioText.WindowColor.Blue_e) {
				windowAllyLeft[windowCount].SetState(avatarId, TextConvert.Convert(avatarName), TextConvert.Convert(textList[genderType]), (int)kind);
				windowAllyLeft[windowCount].SetVisible(true);
			}
			else if(Color == ScenarioText.WindowColor.Red_e) {
				windowFoeLeft[windowCount].SetState(avatarId, TextConvert.Convert(avatarName), TextConvert.Convert(textList[genderType]), (int)kind);
				windowFoeLeft[windowCount].SetVisible(true);
			}
		}
		else if(Type == ScenarioText.WindowType.Right_e){
			if(Color == ScenarioText.WindowColor.Blue_e) {
				// Right-side windows flip the avatar icon.
				windowAllyRight[windowCount].SetAvatarMirror();
				windowAllyRight[windowCount].SetState(avatarId, TextConvert.Convert(avatarName), TextConvert.Convert(textList[genderType]), (int)kind);
				windowAllyRight[windowCount].SetVisible(true);
			}
			else if(Color == ScenarioText.WindowColor.Red_e) {
				windowFoeRight[windowCount].SetAvatarMirror();
				windowFoeRight[windowCount].SetState(avatarId, TextConvert.Convert(avatarName), TextConvert.Convert(textList[genderType]), (int)kind);
				windowFoeRight[windowCount].SetVisible(true);
			}
		}

		// messageCount moves on so the next Execute pass captures the following message.
		windowCount++;
		messageCount++;
	}

	/*!
	 * @brief	シナリオをスキップして一気に見れるようにする.
	 */
	private void Skip()
	{
		// A zero duration makes every window's slide tween finish at once; NextPage restores the
		// stored durations.
		for(int i = 0; i < WINDOW_MAX; ++i) {
			windowAllyRight[i].SetDuration(0f);
			windowAllyLeft[i].SetDuration(0f);
			windowFoeRight[i].SetDuration(0f);
			windowFoeLeft[i].SetDuration(0f);
		}
		scinarioTime = 0f;
		// Re-reading refreshes the captured data and flags at the current messageCount before
		// waiting for a touch.
		scenarioData.Execute(this);
		State = ScenarioState.Wait_e;
	}

	private void NextPage()
	{
		// ウィンドウ非表示.
		for(int i = 0; i < WINDOW_MAX; i++) {
			windowAllyRight[i].SetVisible(false);
			windowAllyLeft[i].SetVisible(false);
			windowFoeRight[i].SetVisible(false);
			windowFoeLeft[i].SetVisible(false);
			// Restarts each tween with the duration read from its prefab, undoing Skip's zero.
			windowAllyRight[i].SetDuration(windowAllyRight[i].Duration);
			windowAllyLeft[i].SetDuration(windowAllyLeft[i].Duration);
			windowFoeRight[i].SetDuration(windowFoeRight[i].Duration);
			windowFoeLeft[i].SetDuration(windowFoeLeft[i].Duration);
		}

		// A next-page tag takes its own listCount slot, so messageCount steps over it; e.g. after
		// messages 0 to 2 are shown the tag is at 3 and the next page starts at message 4.
		if(IsNext) {
			messageCount++;
		}
		windowCount = 0;
	}	// 公開メソッド。

	/*!
	 * @brief	ウィンドウ初期化.
	 */
	public void InitWindow(GameObject parent)
	{
		// When the view rectangle height is under 0.85 the skip button is raised by 88 units;
		// otherwise it sits at y 0.
		const float SKIP_HEIGHT_OFS	= 88f;
		const float SKIP_MIN_HEIGHT = 0.85f;

		// ウィンドウ生成のために3D空間の位置指定
		const float	Window_x = 1f;
		const float	Window_y_base = 60f;
		const float	Window_z = -24f;

		float heightOfs = 0.0f;

		// Slot i sits at y 60 minus 120 times i, from 60 down to -300; all four styles share each
		// slot position, so only visibility decides which one is seen.
		for(int i = 0; i < WINDOW_MAX; ++i) {
			// 座標値更新。
			Vector3	WindowPos = new Vector3( Window_x, Window_y_base - (120f * i), Window_z );

			windowAllyRight[i].SetPrefab(_resMng.CreateObject("Prefabs/UI/", "WordsBaseAllyRight"));
			sceneAddObject(parent, windowAllyRight[i].Model);
			sceneSetLayer(windowAllyRight[i].Model, 8);
			windowAllyRight[i].SetScale(Vector3.one);
			windowAllyRight[i].SetPosition(WindowPos);
			windowAllyRight[i].SetVisible(false);

			windowAllyLeft[i].SetPrefab(_resMng.CreateObject("Prefabs/UI/", "WordsBaseAllyLeft"));
			sceneAddObject(parent, windowAllyLeft[i].Model);
			sceneSetLayer(windowAllyLeft[i].Model, 8);
			windowAllyLeft[i].SetScale(Vector3.one);
			windowAllyLeft[i].SetPosition(WindowPos);
			windowAllyLeft[i].SetVisible(false);

			windowFoeRight[i].SetPrefab(_resMng.CreateObject("Prefabs/UI/", "WordsBaseFoeRight"));
			sceneAddObject(parent, windowFoeRight[i].Model);
			sceneSetLayer(windowFoeRight[i].Model, 8);
			windowFoeRight[i].SetScale(Vector3.one);
			windowFoeRight[i].SetPosition(WindowPos);
			windowFoeRight[i].SetVisible(false);

			windowFoeLeft[i].SetPrefab(_resMng.CreateObject("Prefabs/UI/", "WordsBaseFoeLeft"));
			sceneAddObject(parent, windowFoeLeft[i].Model);
			sceneSetLayer(windowFoeLeft[i].Model, 8);
			windowFoeLeft[i].SetScale(Vector3.one);
			windowFoeLeft[i].SetPosition(WindowPos);
			windowFoeLeft[i].SetVisible(false);
		}

		/* スキップボタン */

		skipButton = new ScenarioSkipButton();
		skipButton.SetPrefab(_resMng.CreateObject("Prefabs/UI/", "Tutorial/TutorialSkip"));
		sceneAddObject(parent, skipButton.Model);
		sceneSetLayer(skipButton.Model, 8);
		skipButton.SetScale(Vector3.one);

		if(_screen.ViewRect.height < SKIP_MIN_HEIGHT) {
			heightOfs = SKIP_HEIGHT_OFS;
		}

		skipButton.SetPosition(new Vector3(0, heightOfs, -40f));
		skipButton.SetVisible(true);

		/* シナリオ実行ボタン */

		transObj = _guiMng.CreateObject("TransBtn", parent);
		transButton = transObj.AddComponent<TransButton>();
		transButton.CreateBtn(768, 1136);
		transObj.transform.localPosition = new Vector3(transObj.transform.localPosition.x,
														transObj.transform.localPosition.y,
														-38f);

		/* サイドバーのボタン */

		sideBar = _uiSysRoot.transform.Find("Outside");
		// Sidebar colliders are switched off so touches there are ignored during the scenario.
		if(sideBar != null) {
			BoxCollider[] list = VersionUtility.GetComponentsInChildren<BoxCollider>(sideBar.gameObject);
			for(int i = 0, max = list.Length; i < max; ++i) {
				BoxCollider	box = list[ i ];
				box.enabled = false;
			}
		}

		/* 各種カウンタ初期化 */

		windowCount = 0;
		// Counters restart so the first Show fills slot 0 with message 0.
		messageCount = 0;
	}

	// シナリオのテキストをセットし全ウィンドウをオープン.
	public bool SetText(string textData)
	{
		// Returns false when no scenario object exists or SetupText rejects the text; on success
		// the first window opens at once and the rest follow from the countdown.
		if(scenarioData != null) {
			if(scenarioData.SetupText(textData)) {
				State = ScenarioState.Load_e;
				if(skipButton != null) {
					skipButton.SetVisible(true);
				}
				Show();
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Per-frame variant for callers that drive the view themselves; it clamps the timer to zero
	/// and opens the next window each time it runs out while in Load_e.
	/// </summary>
	public void UpdateScenarioView()
	{
		if(scinarioTime > 0) {
			scinarioTime -= Time.deltaTime;
		}
		else {
			scinarioTime = 0;

			if(State == ScenarioState.Load_e) {
				Show();
			}
		}
	}

    /// <summary>
    /// Runs the script through this object's callbacks to capture the message at messageCount. It
    /// then either opens it and restarts the timer, or switches to Wait_e on a next-page tag, the
    /// end tag or a full page, leaving the captured message for Touch.
    /// </summary>
    public void Show()
	{
		if(scenarioData == null) {
			return;
		}

		scenarioData.Execute(this);

		if(IsNext == false && IsEnd == false && windowCount < WINDOW_MAX)
		{
			ShowWindow();
			scinarioTime = WAIT_TIME;
		}
		else{
			State = ScenarioState.Wait_e;
		}
	}

	//! @return 戻値がtrueだった場合にシナリオ終了するのでSTATE_ENDに切り替えよ
	// バトルシーンでTouchしている。
    public bool Touch()
	{
		// Returns true only when a touch in Wait_e finds nothing more to open, meaning the caller
		// should end the scenario; a touch in Load_e instead completes the page instantly.
		bool ret = false;

		switch(State)
		{
		// シナリオ読み込みの瞬間
		case ScenarioState.Load_e:
			// シナリオ終了判定が出るまで処理
			while(IsNext == false && IsEnd == false && windowCount < WINDOW_MAX) {
				// Opens every remaining window of the page in one go; on the last pass Show moves
				// State to Wait_e when the loop condition fails.
				Show();
			}
			// 一気に見れるようにする
			Skip();
			break;

		// クリック待機中
		case ScenarioState.Wait_e:
			// 次のメッセージかページ送りならウィンドウ閉じる
			if(IsNext || IsEnd == false) {
				// クリック処理終了
				NextPage();

				// Re-run so the flags and data describe the message after the skipped tag.
				if(IsNext) {
					scenarioData.Execute(this);
				}

				// 続きのメッセージが取れたらウィンドウ開いて表示開始
				if(IsNext == false && IsEnd == false) {
					// Without a next-page tag the message captured by the last Show is already
					// loaded and opens directly; e.g. after a full page of messages 0 to 3,
					// message 4 is waiting.
					ShowWindow();
					scinarioTime = WAIT_TIME;
					State = ScenarioState.Load_e;
				}
				else {
					ret = true;
				}
			}
			else {
				// End tag with no next-page tag: the script is finished.
				ret = true;
			}
			break;
		}

		return ret;
	}

	// メッセージウィンドウ表示中.
	public bool IsScenario()
	{
		if(State == ScenarioState.Wait_e || State == ScenarioState.Load_e) {
			return true;
		}
		return false;
	}

	// デリゲート登録
	public void SetTransDelegate(UIMessage.EventHandler btnDelegate)
	{
		if(transButton != null) {
			transButton.Delegate = btnDelegate;
		}
	}

	// デリゲート登録
	public void SetSkipDelegate(UIMessage.EventHandler btnDelegate)
	{
		if(skipButton != null) {
			skipButton.Delegate = btnDelegate;
		}
	}

	// 世界儀移動対応
	public void SetWindowPosition(Vector3 basePos)
	{
		// Uses the same 120-unit spacing as InitWindow from a given base; the skip button goes to
		// fixed y -124, and both buttons keep z offsets of -40 and -38 from the base, so
		// InitWindow must have run first.
		for( int i=0; i<WINDOW_MAX; ++i ) {
			Vector3	Pos = new Vector3( basePos.x, basePos.y - ( 120f * i ), basePos.z );

			windowAllyRight[i].SetPosition(Pos);
			windowAllyLeft[i].SetPosition(Pos);
			windowFoeRight[i].SetPosition(Pos);
			windowFoeLeft[i].SetPosition(Pos);
		}

		skipButton.SetPosition( new Vector3( 0, -124f, basePos.z - 40f ) );
		transObj.transform.localPosition = new Vector3( transObj.transform.localPosition.x,
														transObj.transform.localPosition.y,
													    basePos.z - 38f );
	}

	// アバターアイコンテキスト読み込み
	public void ExecuteAvatar(ScenarioText.AvatarIconData data)
	{
		// Each tag is applied only when listCount equals messageCount, so one pass picks out a
		// single message.
		if(listCount == messageCount) {
			avatarId = data.AvatarId;
		}
	}

	// アバター名のテキスト読み込み
	public void ExecuteName(ScenarioText.NameData data)
	{
		if(listCount == messageCount) {
			avatarName = data.Name;
		}
	}

	// タイプ
	public void ExecuteType(ScenarioText.TypeData data)
	{
		if(listCount == messageCount) {
			// Codes other than 1 and 2 leave the previous Type in place.
			switch(data.Type) {
			case 1:
				Type = ScenarioText.WindowType.Left_e;
				break;
			case 2:
				Type = ScenarioText.WindowType.Right_e;
				break;
			}
		}
	}

	// カラー
	public void ExecuteColor(ScenarioText.ColorData data)
	{
		if(listCount == messageCount) {
			// Codes other than 1 and 2 leave the previous Color in place.
			switch(data.Color) {
			case 1:
				Color = ScenarioText.WindowColor.Blue_e;
				break;
			case 2:
				Color = ScenarioText.WindowColor.Red_e;
				break;
			}
		}
	}

	// アイコンの種類
	public void ExecuteKind(ScenarioText.KindData data)
	{
		if(listCount == messageCount) {
			// Codes other than 1 and 2 leave the previous kind in place.
			switch(data.Kind) {
			case 1:
				kind = ScenarioText.IconKind.Avatar_e;
				break;
			case 2:
				kind = ScenarioText.IconKind.Monster_e;
				break;
			}
		}
	}

	// 本文
	public void ExecuteScenarioText(ScenarioText.ScenarioTextData data)
	{
		if(listCount == messageCount) {
			textList = data.TextData;
		}
	}

	// シナリオスタート.
	public void ExecuteEnter(ScenarioText.EnterData data)
	{
		// Each enter tag closes one message, so listCount counts the messages seen so far in this
		// pass.
		listCount++;
	}

	// メッセージウィンドウの表示状態を即時にしないタグ
	public void ExecuteNext(ScenarioText.NextData data)
	{
		// The tag counts as its own slot whether or not it matches.
		if(listCount == messageCount) {
			IsNext = true;
		}
		listCount++;
	}

	/*!
	 * @brief	イベントの開始地点を教えるタグの情報を読むたびに初期化.
	 * @param[in] data	タグに記述されている情報
	 */	
	public	void ExecuteStart(ScenarioText.StartData data)
	{
		// Every pass starts here, so it begins at message 0 with both flags clear.
		listCount = 0;
		IsNext = false;
		IsEnd = false;
	}

	// シナリオ終了テキストタグ
	public void ExecuteEnd(ScenarioText.EndData data)
	{
		if(listCount == messageCount) {
			IsEnd = true;
		}
		// After the end tag, any later tags would be counted from 0 again.
		listCount = 0;
	}

	// フリーテキスト
	public void ExecuteText(ScenarioText.TextData data)
	{
		// Free text tags are logged as errors instead of being shown.
		Debug.LogError("not use:" + data.Text);
	}

	// デバッグ用
	public void DebugPrint()
	{
		Debug.Log("********************************");
		Debug.Log("*** avatarId:" + avatarId + " ***");
		Debug.Log("*** avatarName:" + TextConvert.Convert(avatarName) + " ***");
		for(int i = 0; i < textList.Length; ++i) {
			Debug.Log("*** text:" + TextConvert.Convert(textList[i]) + " ***");
		}
		Debug.Log("********************************");

		// Besides logging, this advances messageCount, which changes the message the next pass
		// captures.
		messageCount++;
	}

	/*!
	 * @brief	シナリオ画面終了メソッド.
	 */
	public void End()
	{
		// Tears down what InitWindow built and finishes in End_e, after which IsScenario returns
		// false.
		for(int i = 0; i < WINDOW_MAX; ++i) {
			windowAllyRight[i].Destroy();
			windowAllyLeft[i].Destroy();
			windowFoeRight[i].Destroy();
			windowFoeLeft[i].Destroy();
		}

		/* スキップボタン */

		if(skipButton != null) {
			skipButton.Destroy();
		}

		skipButton = null;

		/* シナリオ実行ボタン */
	
		if(transButton != null) {
			Destroy(transButton.gameObject);
		}
		transButton = null;

		/* サイドバーのボタンを開く */

		if(sideBar != null) {
			BoxCollider[] list = VersionUtility.GetComponentsInChildren<BoxCollider>(sideBar.gameObject);
			for(int i = 0, max = list.Length; i < max; ++i) {
				BoxCollider	box = list[ i ];
				box.enabled = true;
			}
		}

		State = ScenarioState.End_e;
	}
}
