/*
 * Provides the shared base for Wi-Fi play scenes: a sealed per-frame phase machine, a common view
 * held in static fields, input-focus routing, and helpers for loading prefabs, list views, option
 * windows, the lobby object and server packets. EntryScene builds the _uiTop root and its disabled
 * message root. UpdateScene then calls the derived startupScene once and updateScene each frame.
 * On exit it waits for dialogs and the fade before calling exitScene and sceneExit. The common
 * view, title bar, ticker, option window, lobby and focused scene are static, so every derived
 * scene shares them; common-view and title clicks go through static handlers to whichever scene
 * last called getInputFocus, and only while that scene is in the execute phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class WiFiSceneBase : SceneBase
{
	/// <summary>
	/// 遷移元コード：戻る
	/// </summary>
	protected const int END_CODE_BACK = 0;

	/// <summary>
	/// 遷移元コード：ロビー
	/// </summary>
	protected const int END_CODE_TO_LOBBY = 1;

	/// <summary>
	/// 遷移元コード：バトル開始
	/// </summary>
	protected const int END_CODE_START_BATTLE = 2;

	/// <summary>
	/// 遷移元コード：クエスト
	/// </summary>
	protected const int END_CODE_TO_MODEQUEST = 3;

	/// <summary>
	/// 遷移元コード：アボート（強制終了
	/// </summary>
	protected const int END_CODE_ABORT = 100;

	/// <summary>
	/// GUIアセットのプレフィックスパス
	/// </summary>
	protected const string GUI_PATH = "WiFi";

	/// <summary>
	/// WiFi対戦からゲームプレイダイアログのキー
	/// </summary>
	protected const string DLG_KEY_EXIT_WIFI = "confirmExitWiFiPlay";
	protected const string DLG_KEY_MOVE_TO_MAIN_GAME = "confirmMoveToMainGame";

	/// <summary>
	/// WiFi対戦画面でロビーを解散するダイアログのキー
	/// </summary>
	protected const string DLG_KEY_END_LOBBY = "endWiFiLobby";

	/// <summary>
	/// WiFi対戦ロビー画面を解散するダイアログのキー
	/// </summary>
	protected const string DLG_KEY_CONFIRM_END_LOBBY = "confirmEndWiFiLobby";

	/// <summary>
	/// WiFi対戦ロビー退出ダイアログのキー
	/// </summary>
	protected const string DLG_KEY_CONFIRM_EXIT_LOBBY = "confirmExitWiFiLobby";

	/// <summary>
	/// WiFi対戦エラーダイアログのキー
	/// </summary>
	protected const string DLG_KEY_ERR_WIFI_NO_CONNECT = "errWiFiNotConnectWithMessage";
	protected const string DLG_KEY_ERR_WIFI_COMMON = "errWiFiConnectionWithMessage";

	/// <summary>
	/// WiFiロビー作成に失敗しました。もう一度ロビーを開いてください。
	/// </summary>
	protected const string DLG_KEY_ERR_CREATE_LOBBY = "couldNotCreateWiFiLobby";

	/// <summary>
	/// WiFiロビー検索に失敗しました。もう一度ロビーを開いてください。キー
	/// </summary>
	protected const string DLG_KEY_ERR_FIND_LOBBY = "couldNotFindWiFiLobby";

	/// <summary>
	/// WiFiロビー参加に失敗しました。画面からロビーを消して、もう一度ロビーを開いてください。キー
	/// </summary>
	protected const string DLG_KEY_ERR_JOIN_LOBBY = "couldNotJoinWiFiLobby";

	/// <summary>
	/// 対戦戦績ダイアログのキー
	/// </summary>
	protected const string DLG_KEY_RECORD_OF_BATTLE = "recordOfWiFiBattle";

	/// <summary>
	/// WiFi対戦について
	/// </summary>
	protected const string DLG_KEY_ABOUT_WIFI_PLAY = "aboutWiFiPlay";

	/// <summary>
	/// アリーナのひとからクエスト式台シーン用のクエストID
	/// </summary>
	protected const string WIFI_QUEST_ID = "WiFi_Quest";
	protected const string WIFI_MISSION_ID = "WiFi_Mission";
	protected const string WIFI_STAGE_ID = "WiFi_Statge";

	/// <summary>
	/// 対戦画面の背景ID Text.dat option1300 wifi_bg_list
	/// </summary>
	protected const string WIFI_BG_KEY = "wifi_bg_list";
	protected const string WIFI_DEFAULT_BG = "BG_003";

	//コード変換だるいからエラー渡し方仕様？
	protected const string WIFI_ERR_CODE_UNAVAILABLE = "00000001";
	protected const string WIFI_ERR_CODE_MULTI_LOBBY = "00000002";
	protected const string WIFI_ERR_CODE_SYNC_TIMEOUT = "00000003";
	protected const string WIFI_ERR_CODE_LOBBY_LOST = "00000004";
	protected const string WIFI_ERR_CODE_TIMEOUT_START = "00000005";

	/// <summary>
	/// ボタン名 設定
	/// </summary>
	protected const string BUTTON_NAME_OPTION = "ButtonOption";
	protected const string BUTTON_NAME_BANNER = "banner";

	//--- 使用頻度の高いオブジェクトはプロパティ廃止

	/// <summary>
	/// シーン管理の制御オブジェクト(プレハブから作成したもの)
	/// </summary>
	protected GameObject _uiTop;

	/// <summary>
	/// 管理オブジェクトのTransform(高速化用キャッシュ)
	/// </summary>
	protected Transform _uiTrs;

	/// <summary>
	/// UIメッセージのルートオブジェクト
	/// </summary>
	protected UIMessageRoot _messRoot;

	/// <summary>
	/// リストビューの参照を保持
	/// 生成時に保持→画面から離れる時に破棄
	/// </summary>
	protected ListViewBase _listView;

	/// <summary>
	/// シーン遷移時の終了データ
	/// </summary>
	private EndResult _endResult;

	/// <summary>
	/// コモンビュー関連の共有オブジェクト
	/// </summary>
	protected static CommonViewForWiFi _commonView;
	/// <summary>
	/// Set by initCommonView and passed by EntryScene to CreateObject when building _uiTop, so a
	/// scene entered after initCommonView has run receives this shared object there.
	/// </summary>
	protected static GameObject _commonViewGO;
	protected static OptionButtonForWiFi _option;
	protected static MenuTitleBar _titleBar;
	protected static TickerMessage _ticker;

	//----

	/// <summary>
	/// シーンを制御するステート
	/// </summary>
	private enum Phase
	{
		/// <summary>
		/// UpdateScene acts only on start_e, execute_e and exit_e; in easeWait_e or destroyed_e it
		/// does nothing each frame, and the click and title handlers ignore input outside
		/// execute_e.
		/// </summary>
		start_e,
		execute_e,
		exit_e,
		/// <summary>
		/// Set by exitWithEaseOut while the slide-out tween runs; the tween's finish callback then
		/// moves the phase to exit_e.
		/// </summary>
		easeWait_e,
		destroyed_e
	}

	/// <summary>
	/// デフォルトのアバターID
	/// </summary>
	private static readonly uint DEFAULT_AVATAR_ID = 51;

	/// <summary>
	/// プレイヤーID毎のデフォルトモンスターIDテーブル
	/// </summary>
	private static readonly uint[][] DEFAULT_MONSTER_ID_TABLE = new uint[][]
	{
		new uint[]{ 0, 323, 325 },
		new uint[]{ 0, 322, 324 },
		new uint[]{ 0, 321, 326 },
	};

	/// <summary>
	/// WiFi対戦用のプレイヤーIDからデフォルトのアバターIDを求める
	/// </summary>
	/// <param name="playerId">プレイヤーID</param>
	/// <returns>アバターID</returns>
	protected static uint getDefaultAvatarId(int playerId)
	{
		// Returns the same DEFAULT_AVATAR_ID for every playerId.
		return DEFAULT_AVATAR_ID;
	}

	/// <summary>
	/// デフォルトモンスターIdの設定
	/// </summary>
	protected static void setDefaultMonsterIdIndex()
	{
		// Works on the shared MultiPlayLobby.mydata entry; when there is no entry nothing changes.
		MultiPlayLobby.LobbyPlayerData pdata = MultiPlayLobby.mydata;
		if(null != pdata)
		{
			// Random.Range(int,int) excludes its upper bound, so the raw value is 0..99 and % 2 +
			// 1 gives 1 or 2, e.g. 37 gives 2 and 58 gives 1; 0 is never chosen here.
			pdata.monsterId = UnityEngine.Random.Range(0,100) % 2 + 1;
			// The new value is pushed to the lobby only when a lobby instance exists; otherwise it
			// stays in the local entry.
			if(null != multiLobby)
			{
				multiLobby.UpdateMyPlayerData(pdata);
			}
		}
	}

	/// <summary>
	/// WiFi対戦用のプレイヤーIDからデフォルトのモンスターIDを求める
	/// </summary>
	/// <param name="playerId">プレイヤーID</param>
	/// <param name="idx">モンスターインデックス</param>
	/// <returns></returns>
	protected static uint getDefaultMonsterId(int playerId , int idx)
	{
		// Takes the player's row first; an out-of-range playerId and an out-of-range idx both fall
		// back to 0 instead of throwing.
		uint[] tbl = getDefaultMonsterId(playerId);
		if(null == tbl)
		{
			return 0;
		}
		if(idx < 0 || tbl.Length <= idx)
		{
			return 0;
		}
		// Column 0 of every row in DEFAULT_MONSTER_ID_TABLE is 0, so idx 0 also yields 0; only idx
		// 1 and 2 return real table values, e.g. playerId 1 with idx 2 returns the third entry of
		// the second row.
		return tbl[idx];
	}

	/// <summary>
	/// WiFi対戦用のプレイヤーIDからデフォルトのモンスターIDを求める
	/// </summary>
	/// <param name="playerId">プレイヤーID</param>
	/// <returns></returns>
	protected static uint[] getDefaultMonsterId(int playerId)
	{
		// Valid playerIds run from 0 to DEFAULT_MONSTER_ID_TABLE.Length - 1, which is 0..2 for the
		// three rows; anything else returns null.
		if(playerId < 0 || DEFAULT_MONSTER_ID_TABLE.Length <= playerId)
		{
			return null;
		}
		// The array itself is returned, not a copy, so writing into it changes the shared static
		// table.
		return  DEFAULT_MONSTER_ID_TABLE[playerId];
	}

	/// <summary>
	/// WiFi対戦用のプレイヤーIDから所持しているモンスターの
	/// リーダー変更を除いた数を求める。結果は１スタート
	/// の数で算出される
	/// </summary>
	/// <param name="playerId">プレイヤーID</param>
	/// <returns></returns>
	protected static int getDefaultMonsterIdCount(int playerId)
	{
		uint[] tbl = getDefaultMonsterId(playerId);
		// Subtracts one for column 0, so a three-entry row gives 2; a missing row gives 0.
		return (null == tbl) ? 0 : tbl.Length - 1;
	}

	/// <summary>
	/// 対戦画面の背景のバックグラウンドIDをランダムに決定する
	/// </summary>
	/// <returns>バックグラウンドID</returns>
	protected string setBattleBg(string bgId = null)
	{
		MultiPlayLobby.LobbyPlayerData pdata = MultiPlayLobby.mydata;
		// A null or empty bgId means pick one at random; any other string is stored as given. The
		// chosen ID is written into MultiPlayLobby.mydata.BGId and also returned.
		pdata.BGId = (string.IsNullOrEmpty(bgId)) ? selectBattleBg() : bgId;
		return pdata.BGId;
	}
	private string selectBattleBg()
	{
		// Reads the text stored under 1300 and WIFI_BG_KEY; a missing or empty entry falls back to
		// WIFI_DEFAULT_BG.
		string debug = LocalizedData.GetText(1300 , WIFI_BG_KEY);
		if(string.IsNullOrEmpty(debug))
		{
			return WIFI_DEFAULT_BG;
		}
		// Splits the text into a dictionary with '|' and '=' as separators; only its keys are used
		// below as background IDs, and the values are ignored.
		Dictionary<string,string> dec = CommonUtility.decodeGeneralStrOptionParam(debug,'|','=');
		if(dec == null)
		{
			return WIFI_DEFAULT_BG;
		}
		// An empty dictionary gives a zero-length array and so the default background.
		string[] keys = new string[dec.Count];
		if(null == keys || keys.Length <= 0)
		{
			return WIFI_DEFAULT_BG;
		}
		dec.Keys.CopyTo(keys,0);
		// Random.Range(int,int) excludes the upper bound, so idx lies in 0..Count-1; with three
		// keys, each is picked with roughly equal chance.
		int idx = UnityEngine.Random.Range(0,keys.Length);
		return keys[idx];
	}

	/*--- ここからUI設計ガイドの共通処理 ---*/

	/// <summary>
	/// WiFi対戦で利用するすべてのシーンから遷移するメソッド
	/// </summary>
	/// <param name="result">遷移時のデータ</param>
	/// <param name="isSetFade">trueのときはフェードアウトさせて強制終了する</param>
	protected void exitWiFiScene(EndResult result, bool isSetFade = false)
	{
		// The 0.5 fade is optional because the exit phase in UpdateScene waits for sceneIsFadeEnd
		// either way.
		if(true == isSetFade)
		{
			sceneSetFadeOut(0.5f);
		}
		// The result is only stored here. sceneExit is called on a later UpdateScene call, once no
		// dialog is open and the fade has ended.
		_endResult = result;
		setPhase(Phase.exit_e);
	}

	/// <summary>
	/// Easeオプション付きのシーンの終了処理
	/// シーンの終了シーケンスを開始する
	/// </summary>
	/// <param name="result"></param>
	protected void exitWithEaseOut(EndResult result , EaseDirection easeDir = EaseDirection.backward_e)
	{
		// Unlike exitWiFiScene, the phase passes through easeWait_e, so UpdateScene neither runs
		// updateScene nor exits while the UI slides out.
		_endResult = result;
		setPhase(Phase.easeWait_e);
		easeOutUI(easeDir, (UITweener ut)=>
		{
			setPhase(Phase.exit_e);
		});
	}

	//---------------------- CommonView関連 ----------------------

	/// <summary>
	/// WiFi対戦用MultiPlayLobby.LobbyIdから部屋名文字列を求める
	/// </summary>
	/// <returns>部屋名文字列</returns>
	public static string createRoomName(string lobbyId)
	{
		// Examples: "abc:12" splits into two parts and gives the localized room name formatted
		// with 12; "abc" has one part and is returned unchanged; null gives an empty string.
		string[] ids = (null == lobbyId) ? null : lobbyId.Split(':');
		int roomNumber = 0;
		if(null == ids || 1 > ids.Length)
		{
			return string.Empty;
		}
		else if(ids.Length < 2)
		{
			return ids[0];
		}
		// A second part that is not a number, as in "abc:x", leaves roomNumber at 0, so the name
		// is formatted with 0. Parts after the second are ignored.
		int.TryParse(ids[1] , out roomNumber);
		return string.Format( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib ,"roomNameWithNumber") , roomNumber );
	}

	/// <summary>
	/// MultiPlayLobbyインスタンス
	/// </summary>
	protected static MultiPlayLobby multiLobby = null;

	/// <summary>
	/// MultiPlayLobbyインスタンスを生成
	/// </summary>
	/// <returns></returns>
	protected MultiPlayLobby createMultiPlayLobby(string prefabName = "MPLobby")
	{
		// Creates the lobby once and keeps it in the static multiLobby, so every derived scene
		// gets the same instance until destroyMultiPlayLobby clears it.
		if(null == multiLobby)
		{
			Transform trs = this.createWiFiUI(prefabName ,AdjustAspect.none_e );
			if(null != trs)
			{
				// Detaching from _uiTrs keeps the lobby out of the _uiTop hierarchy, which
				// DestroyScene destroys, so the lobby outlives the scene that created it.
				trs.parent = null;
				multiLobby = trs.GetComponent<MultiPlayLobby>();
			}
		}
		return multiLobby;
	}

	/// <summary>
	/// MultiPlayLobbyインスタンスを破棄
	/// PhotonServerからの退出もここで処理
	/// </summary>
	protected void destroyMultiPlayLobby()
	{
		if(null == multiLobby)
		{
			return;
		}
		// Destroys the whole GameObject, not only the component, then clears the static so
		// createMultiPlayLobby builds a fresh one.
		GameObject.Destroy(multiLobby.gameObject);
		multiLobby = null;
	}

	/// <summary>
	/// ロビーをリロード
	/// </summary>
	/// <param name="callback">コールバック</param>
	/// <returns>Coroutineによる実行</returns>
	protected IEnumerator reloadMultiPlayLobby(System.Action callback)
	{
		destroyMultiPlayLobby();
		// Unity destroys objects at the end of the frame, so waiting one frame lets the old lobby
		// go away before its replacement is instantiated.
		yield return null;
		createMultiPlayLobby();
		yield return null;
		// The callback runs one frame after creation; a null callback is allowed.
		if(null != callback)
		{
			callback();
		}
		yield break;
	}

	/// <summary>
	/// ヘルプページを開く
	/// </summary>
	protected static void openHelpPage()
	{
		Application.OpenURL(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.WiFiMenuLib ,"url_help"));
	}

	//---------------------- Asset関連 ----------------------

	/// <summary>
	/// アセットの参照パスから末尾を取得する
	/// ex)WiFi/WiFi_DialogInfo -> WiFi_DialogInfo
	/// </summary>
	/// <param name="prefabName">プレハブの名前</param>
	/// <returns>プレハブ名から親パスを取り除いた名前</returns>
	protected static string stripPathName(string prefabName)
	{
		// Returns the last segment after '/': "WiFi/WiFi_DialogInfo" gives "WiFi_DialogInfo", and
		// a name with no '/' is returned whole. Null or empty input gives string.Empty, never
		// null.
		if(false == string.IsNullOrEmpty(prefabName))
		{
			string[] stripName = prefabName.Split('/');
			if(null != stripName && 0 < stripName.Length)
			{
				return stripName[stripName.Length-1];
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// WiFi-Sceneアセットの特定のパスを返す
	/// </summary>
	/// <param name="prefabName">プレファブの名前</param>
	/// <returns>プレフィックスパスを加えたアセットの参照パス</returns>
	protected string GetGUIPath(string prefabName)
	{
		// Prefixes the name with GUIPathName, e.g. "DialogGameOption" becomes
		// "WiFi/DialogGameOption" unless a derived scene overrides GUIPathName.
		return string.Format("{0}/{1}",this.GUIPathName ,prefabName );
	}
	/// <summary>
	/// GUIアセットのプレフィックスパスプロパティ
	/// 暫定：各シーン共通で別パスが必要な場合はここを変更
	/// </summary>
	protected virtual string GUIPathName
	{
		get { return GUI_PATH; }
	}

	/// <summary>
	/// プレハブをロード
	/// </summary>
	/// <param name="path">プレハブのパス名</param>
	/// <returns>成功時UnityObject/失敗時null</returns>
	protected UnityEngine.Object loadWiFiPrefab(string path)
	{
		// Every prefab load goes through GetGUIPath, so callers pass names relative to the GUI
		// folder; a missing asset is logged and null is returned.
		UnityEngine.Object o = _guiMng.LoadUI( GetGUIPath(path) );
		if(null == o)
		{
			Debug.LogError("loadWiFiPrefab:{0} is not found" , path );
		}
		return o;
	}

	/// <summary>
	/// プレハブから画面オプション指定で、WiFi-UIObjectプレハブを作成
	/// </summary>
	/// <param name="prefabName">プレハブの名前</param>
	/// <param name="adjust">画面アジャスト</param>
	/// <param name="parent">親トランスフォーム</param>
	/// <returns>成功時Transform/失敗時null</returns>
	protected Transform createWiFiUI(string prefabName, AdjustAspect adjust = AdjustAspect.none_e, Transform parent = null)
	{
		UnityEngine.Object src = loadWiFiPrefab(prefabName);
		// A failed load and an asset that is not a GameObject both end in the null branch below.
		GameObject obj = (null == src) ? null : UnityEngine.Object.Instantiate(src) as GameObject;
		if(null == obj)
		{
			Debug.LogError("CreateWiFiUI:{0} is not found" , prefabName );
			return null;
		}
		// Instantiate gives the copy a "(Clone)" suffix; renaming it to the last path segment
		// gives a predictable name for name-based lookups.
		obj.name = WiFiSceneBase.stripPathName(prefabName);
		Transform trs = obj.transform;
		// Local position, scale and rotation are saved before reparenting and restored afterwards.
		// Assigning Transform.parent keeps the world transform, which would otherwise change these
		// local values under the new parent.
		Vector3 pos = trs.localPosition;
		Vector3 scale = trs.localScale;
		Quaternion rot = trs.localRotation;
		// Without an explicit parent, the object goes under the scene root _uiTrs, so it is
		// destroyed together with _uiTop in DestroyScene.
		Transform prt = (null == parent) ? this._uiTrs : parent;
		trs.parent = prt;
		trs.localScale = scale;
		trs.localPosition = pos;
		trs.localRotation = rot;
		// none_e leaves the layout alone; the other values hand the object to the matching _screen
		// top, top-half, bottom or bottom-half adjustment.
		switch(adjust)
		{
			case AdjustAspect.none_e:
				break;
			case AdjustAspect.top_e:
				_screen.setMultiAspectTop(obj);
				break;
			case AdjustAspect.topHalf_e:
				_screen.setMultiAspectTopHalf(obj);
				break;
			case AdjustAspect.bottom_e:
				_screen.setMultiAspectBottom(obj);
				break;
			case AdjustAspect.bottomHalf_e:
				_screen.setMultiAspectBottomHalf(obj);
				break;
		}
		return trs;
	}

	//---------------------- CommonView関連 ----------------------

	/// <summary>
	/// 引き数のオブジェクトにCommonViewコンポーネントをアタッチする
	/// CommonViewコンポーネントが用意していた機能を解放(設定)する
	/// </summary>
	/// <param name="cvObj">CommonViewをアタッチさせるゲームオブジェクト</param>
	protected void initCommonView(GameObject cvObj)
	{
		// A null object leaves the shared common-view fields unchanged.
		if(null == cvObj)
		{
			return;
		}
		// These are static fields, so the common view set up by one scene is the one every other
		// derived scene uses until clearCommonView.
		_commonViewGO = cvObj;
		_commonView = _commonViewGO.AddComponent<CommonViewForWiFi>();
		if(null != _commonView)
		{
			_titleBar = _commonView.TitleBar;
			_ticker = _commonView.Ticker;
			// The option button is set up from the prefixed path of BUTTON_NAME_OPTION;
			// internalCommonViewHandler later matches clicks by the stripped name.
			_option = _commonView.addComponentOption( GetGUIPath(BUTTON_NAME_OPTION) );
			//メッセージハンドラをアタッチ
			_commonView.SetClickHandler( new UIMessage.EventHandler(internalCommonViewHandler) );
		}
		// The right title button is set to help but starts hidden; scenes that need it call
		// setTitleButtonVisible.
		if(null != _titleBar)
		{
			_titleBar.SetButtonString(MenuTitleBar.Button.right_e , MenuTitleBar.Kind.help_e);
			_titleBar.ButtonAnimationEnabled = false;
			// Title clicks go to the static internalTitleButtonHandler, which forwards them to
			// whichever scene holds input focus.
			_titleBar.OnClickHandler = new MenuTitleBar.OnClick(internalTitleButtonHandler);
			setTitleButtonVisible(MenuTitleBar.Button.right_e , false);
		}
	}

	/// <summary>
	/// 終了時に必ず呼ぶ
	/// WiFi−Scene利用時は保持しているComponentを捨てる
	/// </summary>
	protected void clearCommonView()
	{
		// Only the CommonViewForWiFi component is destroyed and the GameObject stays. All static
		// references are cleared, so a later initCommonView starts fresh.
		if(null != _commonView)
		{
			GameObject.Destroy(_commonView);
		}

		_commonView = null;
		_commonViewGO = null;
		_titleBar = null;
		_ticker = null;
		_option = null;
	}

	/// <summary>
	/// CommonViewに生成したTitleBarにテキストを設定する
	/// </summary>
	/// <param name="textKey">Text.datのオプション部分</param>
	protected void setTitleText(string textKey)
	{
		// This setter and the ticker, title-button and banner setters below do nothing when the
		// common view was never initialised or has been cleared.
		if(null != _titleBar)
		{
			_titleBar.Title = textKey;
		}
	}

	/// <summary>
	/// CommonViewに生成したTitleBar側面のボタンの表示コントロール
	/// (錠アイコンが静的なI/Fのため公開
	/// </summary>
	/// <param name="side">サイド</param>
	/// <param name="isVisible">表示状態</param>
	protected void setTitleButtonVisible(MenuTitleBar.Button side , bool isVisible)
	{
		if(null != _titleBar)
		{
			_titleBar.SetButtonVisible(side , isVisible);
		}
	}

	/// <summary>
	/// ティッカーの設定
	/// </summary>
	/// <param name="mesKey"></param>
	/// <param name="options"></param>
	protected void setTickerMessage(string mesKey, params string[] options)
	{
		if(null != _ticker)
		{
			_ticker.setMessage(mesKey,options);
		}
	}

	/// <summary>
	/// バナー画像の設定
	/// </summary>
	/// <param name="texture"></param>
	protected void setBannerImage(Texture texture)
	{
		if(null != _commonView)
		{
			_commonView.SetBannerTexture(texture);
		}
	}

	/// <summary>
	/// デフォルトのバナー画像を展開
	/// </summary>
	protected void setDefaultBanner()
	{
		// Loads the fixed default texture from UI/Images/; with no common view, it is loaded but
		// not shown.
		UnityEngine.Texture tex = _resMng.LoadTexture("UI/Images/", "WifiDefaultBanner");
		setBannerImage(tex);
	}

	/// <summary>
	/// シーンフレーム「今」の座標から元の位置まで１００％補間でイージングイン
	/// </summary>
	/// <param name="finishDelegate">完了イベントに渡すデリゲート</param>
	protected virtual void easeInUI(EaseDirection easeDir,  UITweener.OnFinished finishDelegate = null)
	{
		if(null != this._uiTop)
		{
			// Places the UI 640 units to one side before tweening back to zero: forward_e starts
			// at x = 640 and backward_e at x = -640.
			_uiTrs.localPosition = Vector3.right * ((easeDir != EaseDirection.forward_e) ? -640f : 640f);
			sceneTweenPosition(_uiTop, Vector3.zero , UITweener.Method.EaseIn  ,finishDelegate);
		}
	}

	/// <summary>
	/// シーンフレーム「今」の座標から元の位置まで１００％補間でイージングアウト
	/// </summary>
	/// <param name="finishDelegate">完了イベントに渡すデリゲート</param>
	protected virtual void easeOutUI(EaseDirection easeDir,  UITweener.OnFinished finishDelegate = null)
	{
		if(null != this._uiTop)
		{
			// Mirrors easeInUI: forward_e slides to x = -640 and backward_e to x = 640. A scene
			// leaving with backward_e moves right, while one entering with backward_e comes in
			// from the left.
			Vector3 toPostision = Vector3.left * ((easeDir != EaseDirection.forward_e) ? -640f : 640f);
			sceneTweenPosition(_uiTop, toPostision , UITweener.Method.EaseOut  ,finishDelegate);
		}
	}

	#region Find/Create-Component
	
	protected T findComponent<T>(Transform root, string name) where T : Component
	{
		// Transform.Find accepts a child name or a slash-separated path such as "a/b"; a missing
		// child gives null rather than an exception.
		Transform trs = root.Find(name);
		T comp = (null == trs) ? null : trs.GetComponent<T>();
		return comp;
	}

	/// <summary>
	/// ルートオブジェクトから指定したUILabelコンポーネントにテキストを設定する
	/// </summary>
	/// <param name="root">対象ゲームオブジェクトのルートオブジェクトのTransform</param>
	/// <param name="name">Transformキャストされた対象のゲームオブジェクトコンポネントオブジェクト名(子を含む</param>
	/// <param name="text">UILabelに描画される文字列</param>
	/// <returns></returns>
	protected UILabel setLabelText(Transform root, string name , string text , float width = 0f)
	{
		// Returns the label, or null when it is not found, in which case no text is set.
		UILabel lbl = this.findComponent<UILabel>(root, name);
		if(null != lbl)
		{
			lbl.text = text;
			// A width of 0 or less keeps the label's own width; a positive value is passed to
			// AdjustTextWidth.
			if(0 < width)
			{
				ObneRix.Utility.AdjustTextWidth(lbl, width);
			}
		}
		return lbl;
	}

	/// <summary>
	/// ListViewBaseを継承したListViewをアタッチする
	/// </summary>
	/// <returns>リストビューコンポーネントへの参照</returns>
	protected WiFiListView createListView(float zOffset = 30f)
	{
		// Uses a z offset of 30 where the generic overload defaults to 0.
		return this.createListView<WiFiListView>(zOffset);
	}
	protected T createListView<T>(float zOffset = 0f) where T : ListViewBase
	{
		// The list view is a component on the scene's own GameObject, and its Parent is then set
		// to _uiTrs.
		T listView = this.gameObject.AddComponent<T>();
		UIScrollBar bar;
		Bounds clipArea;
		Vector3 background = new Vector3();
		Vector3 backgroundPos = new Vector3();

		// Without a common view, the bounds are zero-sized, so the clip area is zero apart from
		// the 1-pixel offset below.
		if(_commonView != null)
		{
			clipArea = _commonView.GameAreaBounds;

		}
		else
		{
			clipArea = new Bounds(Vector3.zero , Vector3.zero);
		}

		listView.Parent = _uiTrs;
		// Anchors the list at the top edge of the game area: with a centre of (0,0) and a size of
		// (640,800), Position becomes (0,400,zOffset) and ClipRange becomes (0,-399,640,800).
		listView.Position = new Vector3(clipArea.center.x , clipArea.center.y + clipArea.extents.y ,zOffset);
		listView.ClipRange = new Vector4(0 ,-clipArea.extents.y + 1,clipArea.size.x , clipArea.size.y);//1pxは下線

		//スクロールされないよう無効化
		listView.enabled = false;
		// Scrolling is turned off on both the view and its drag panel, so the list does not move
		// until a caller enables them again.
		listView.DragPanel.enabled = false;

		listView.createMarginTop<MarginListItem>("Top");
		listView.createMarginBottom<MarginListItem>("Bottom");
		bar = listView.ScrollBar;


		// Unity's bool conversion also treats destroyed objects as null, so both checks guard
		// against a missing bar or background.
		if(bar && bar.background)
		{
			//バーの長さを128px縮め、位置を64px下げる
			background = bar.background.transform.localScale;
			backgroundPos = bar.transform.localPosition;
			background.y -= 128.0f;
			backgroundPos.y -= 64.0f;
			bar.background.transform.localScale = background;
			bar.transform.localPosition = backgroundPos;
		}
		// getInputFocus and releaseInputFocus toggle _listView, so only the most recently created
		// list view follows focus changes.
		_listView = listView;
		return listView;
	}

	/// <summary>
	/// GameOptionWindowを使用した設定画面UIを生成
	/// 背景タッチ,操作キーC,バックキー,終了ボタンで閉じる
	/// </summary>
	protected GameOptionWindow createOptionWindow(System.Action closeDelegate = null)
	{

		// The new window is built before any earlier one is destroyed, and _optionWindow then
		// points at the new window.
		Transform trs = createWiFiUI("DialogGameOption" , WiFiSceneBase.AdjustAspect.none_e );
		GameObject go = (null == trs) ? null : trs.gameObject;
		GameOptionWindow win = (null == go) ? null : go.AddComponent<GameOptionWindow>();

		if(null != _optionWindow)
		{
			destroyOptionWindow();
		}

		if(null != win)
		{
			sceneSetLayer(go , 11);
			win.CallInitialize();
			// The default close action destroys the window object, takes input focus back for this
			// scene, then calls checkSwipeTutorial.
			if(null == closeDelegate)
			{
				closeDelegate = ()=>{
					GameObject.Destroy(go);
					getInputFocus();
					checkSwipeTutorial();//一番最初にチュートリアル表示
				};
			}
			win.OnCloseHandler = closeDelegate;
			// Hides the entries named battleCamera, battleSpeed and stackRelease in this window.
			win.PauseMenuOptionButtonSetVisible("battleCamera",false);
			win.PauseMenuOptionButtonSetVisible("battleSpeed",false);
			win.PauseMenuOptionButtonSetVisible("stackRelease",false);
		}
		// Stored even when win is null, which clears any previous reference.
		_optionWindow = win;
		return win;
	}

	/// <summary>
	/// 名前付きのGameOptionWindowポインター
	/// 利用シーンによってはなしでよい
	/// </summary>
	protected static GameOptionWindow _optionWindow;

	/// <summary>
	/// GameOptionWindowを破棄
	/// </summary>
	protected void destroyOptionWindow()
	{
		if(null != _optionWindow)
		{
			// Destroys the component and then its GameObject; gameObject is still readable here
			// because Destroy takes effect at the end of the frame.
			GameObject.Destroy(_optionWindow);
			GameObject.Destroy(_optionWindow.gameObject);
		}
		_optionWindow = null;
	}

	#endregion


	protected bool checkSwipeTutorial(System.Action closeDelegate = null)
	{
		// Reads the tutorial data once; the dialog callback increments it and writes it back
		// through SystemData.Tutorial.
		SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;

		//フリックチュートリアル
		if(SystemData.Option.modeTouch == 1 &&
			tutorialInfo.swipe == 0)
		{
			// The dialog is shown only when modeTouch is 1 and the swipe count is still 0. After
			// it closes, the count becomes 1, so later calls return false without a dialog.
			sceneDialogBox("tutorialSwipe", (DialogBoxBase dlg, string key, int buttonIdx)=>{
				//フリックのスイープチュートリアルの終了カウントアップ
				tutorialInfo.swipe++;
				SystemData.Tutorial = tutorialInfo;

				if(closeDelegate != null)
				{
					closeDelegate();
				}
			});
			//モーダル扱い処理続行フラグとしてTrueを返す
			return true;
		}
		// false tells the caller no dialog was opened, so it may carry on at once.
		return false;
	}

	//---------------------- Input関連 ----------------------

	/// <summary>
	/// WiFiSceneBaseの派生シーンで現在のインプットをもつシーンのポインタ
	/// </summary>
	private static WiFiSceneBase _focusScene;

	/// <summary>
	/// 自分がフォーカスを持っているかを判定
	/// </summary>
	/// <returns>true:フォーカスを持っている / false:フォーカスを持っていない</returns>
	protected bool isFocusScene()
	{
		// Compares against the static _focusScene, so at most one derived scene answers true at a
		// time.
		return ((null != _focusScene && this == _focusScene));
	}

	/// <summary>
	/// 自分がフォーカスを持っていない場合、コモンビュー/自分の部品を操作可能にする
	/// </summary>
	/// <returns>true:インプットフォーカス取得成功/false:???</returns>
	protected bool getInputFocus()
	{
		// The previous holder is switched off first, so only one scene's message root and list
		// view take input.
		if( null != _focusScene ) { _focusScene.releaseInputFocus(); }
		_focusScene = this;
		// _messRoot is created in EntryScene, so focus can only be taken after entry.
		_messRoot.IsEnabled = true;
		if(null != _commonView)
		{
			// The left title button follows IsTitleButtonEnable each time focus is taken.
			if( null != _titleBar ) { _titleBar.SetButtonVisible(MenuTitleBar.Button.left_e , IsTitleButtonEnable); }
			_commonView.AllInputEnabled(true);
		}
		if(null != _listView)
		{
			_listView.EventEnabled = true;
		}
		return true;
	}

	/// <summary>
	/// タイトルのボタンを使えるかを変更する
	/// </summary>
	protected virtual bool IsTitleButtonEnable{get {return true;}}

	/// <summary>
	/// コモンビュー/自分の部品を操作不可にする
	/// </summary>
	protected void releaseInputFocus()
	{
		_messRoot.IsEnabled = false;
		if(null != _listView)
		{
			_listView.EventEnabled = false;
		}
		// Leaves _focusScene alone when another scene holds focus, so releasing a scene without
		// focus does not take focus away from the holder.
		if( this == _focusScene ) { _focusScene = null; }
	}
	/// <summary>
	/// フォーカス中のシーンをクリアする
	/// </summary>
	protected void clearFocusScene()
	{
		// Clears focus without disabling anything, unlike releaseInputFocus.
		_focusScene = null;
	}

	/// <summary>
	/// GUIから呼ばれるイベントハンドラのバインド
	/// </summary>
	/// <param name="uiObj"></param>
	protected void bindEventHandler(GameObject uiObj)
	{
		// Binds ImageButton components in uiObj to this scene's message root, routing their clicks
		// to internalClickHandler.
		UIMessageManager.BindButtonMessage<ImageButton>(
			this._messRoot ,
			uiObj ,
			this.internalClickHandler,
			null , null , null ,
			0 );
	}

	/// <summary>
	/// タイトルバー左ボタンを押した時にSEを鳴らすか
	/// </summary>
	protected virtual bool IsPlaySE_TitleLeft { get {return true;} }
	/// <summary>
	/// タイトルバー右ボタンを押した時にSEを鳴らすか
	/// </summary>
	protected virtual bool IsPlaySE_TitleRight { get {return true;}}


	//---------------------- PacketBase封筒 ----------------------

	private PacketBase _packet;

	/// <summary>
	/// パケットオブジェクトの生成
	/// </summary>
	protected void createPacket()
	{
		// Adds at most one PacketBase per scene; later calls keep the existing one.
		if(null != _packet) { return ; }
		_packet = this.gameObject.AddComponent<PacketBase>();
	}
	/// <summary>
	/// パケット情報の初期化
	/// 通信完了、エラーの処理先を渡す
	/// </summary>
	protected void packetInitParam(PacketBase.DelegateMethod callback)
	{
		// Every packet helper is a silent no-op until createPacket has run.
		if(null == _packet) { return ; }

		_packet.InitPacket();
		// Callers then use packetSetParam and packetCallAPI, in that order, for the same request.
		_packet.Delegate = callback;
	}

	/// <summary>
	/// パケットパラメータの設定
	/// 必ずGameUtil.InitPacketと対で使用すること
	/// </summary>
	protected void packetSetParam(string key , string value)
	{
		if(null == _packet) { return ; }

		_packet.SetParam( key , value );
	}

	/// <summary>
	/// パケットAPIによる通信開始
	/// 必ずGameUtil.InitPacketと対で使用すること
	/// </summary>
	protected void packetCallAPI(string apiName , bool isNonSSL = false)
	{
		if(null == _packet) { return ; }

		_packet.post(apiName , isNonSSL);
	}

	//---------------------- JSON出力 ----------------------

	[Serializable]
	public class GetMultiPvPUserData
	{
		public string gameuserId;
		public int winCount;
		public int loseCount;
		public int continueWinCount;
	}

	/// <summary>
	/// Returns false only when no packet exists. true means the request was sent, and the answer
	/// arrives later through getMultiPvPUserDataHandler.
	/// </summary>
	protected bool getMultiPvPUserData(string gameuserId)
	{
		if(null == _packet) { return false; }

		// Order matters: packetInitParam, then the gameuser_id parameter, then the API call.
		packetInitParam(new PacketBase.DelegateMethod(getMultiPvPUserDataDelegate));
		packetSetParam("gameuser_id", gameuserId);
		packetCallAPI("GetMultiPvPUserData");
		return true;
	}

	protected void entryNetworkErrorHandler()
	{
		// Hands this scene's packet to a NetworkErrorHandler sub-scene.
		this.entrySubScene<NetworkErrorHandler>(_packet);
	}

	private void getMultiPvPUserDataDelegate(PacketBase.Result result, string result_data)
	{
		switch(result)
		{
			// On success, an empty body still reaches the handler, with null data and isError
			// false.
			case PacketBase.Result.success_e:
			{
				GetMultiPvPUserData data = null;
				if(false == string.IsNullOrEmpty(result_data))
				{
					data = _packet.Server.JsonDecode<GetMultiPvPUserData>(result_data);
				}
				getMultiPvPUserDataHandler(data, false);
			}
			break;

			// Network errors, an invalid status and any other result all give the handler null
			// data with isError true.
			case PacketBase.Result.network_error_e:
			case PacketBase.Result.invalid_status_e:
			default:
			{
				getMultiPvPUserDataHandler(null, true);
			}
			break;
		}
	}

	/// <summary>
	/// Does nothing by default; derived scenes override it to use the decoded data.
	/// </summary>
	protected virtual void getMultiPvPUserDataHandler(GetMultiPvPUserData userData, bool isError)
	{
	}

	//---------------------- Coroutine Util ----------------------

	/// <summary>
	/// 指定したアクション配列を直列で呼出し
	/// </summary>
	/// <param name="actions">System.Action配列</param>
	protected void execActionList(params System.Action[] actions)
	{
		// Runs the actions as a coroutine, one per frame: the first runs when the coroutine
		// starts, and each next one a frame later.
		StartCoroutine(internalExecActionList(actions));
	}
	private IEnumerator internalExecActionList(System.Action[] actions)
	{
		// A null array ends the coroutine at once.
		if(null == actions) { yield break; }
		foreach(Action action in actions)
		{
			action();
			yield return null;
		}
	}

	//---------------------- シーン遷移系メソッド高速化 ----------------------

	/// <summary>
	/// シーンのエントリーシーケンスから終了シーケンスまでの状態
	/// </summary>
	private WiFiSceneBase.Phase _nowPhase = Phase.start_e;

	/// <summary>
	/// Sealed so derived scenes cannot replace entry. The root is named "uiTop_" plus the full type
	/// name and is created with the shared _commonViewGO.
	/// </summary>
	protected sealed override void EntryScene()
	{
		//プレハブからシーン管理の制御オブジェクトである_uiTopを作成 SceneBase
		//_uiTop名前付ける
		this._uiTop = _guiMng.CreateObject( string.Format("uiTop_{0}",this.GetType().FullName ) , _commonViewGO);
		this._uiTrs = _uiTop.transform;

		this._messRoot = _uiTop.AddComponent<UIMessageRoot>();
		// The message root starts disabled; the scene receives input only after getInputFocus
		// enables it.
		this._messRoot.IsEnabled = false;
	}

	/// <summary>
	/// Acts on the current phase each frame; derived scenes supply startupScene, updateScene and
	/// exitScene instead of overriding this.
	/// </summary>
	protected sealed override void UpdateScene()
	{
		switch(_nowPhase)
		{
			case Phase.start_e:
			{
				// start_e runs once: startupScene, then setMultiAspect, then the switch to
				// execute_e, so the first updateScene call comes on the next frame.
				this.startupScene();
				this.setMultiAspect();
				this.setPhase(Phase.execute_e);
			}
			break;
			case Phase.execute_e:
			{
				//派生シーンの処理
				this.updateScene();
			}
			break;
			case Phase.exit_e:
			{
				//ダイアログが表示されている間はまてー
				if(0 < sceneDialogCount())
				{
					// Exit waits while any dialog is open, and then until the fade has ended,
					// before exitScene runs.
					break;
				}
				//画面遷移を開始したらフェード終了待ち。別の画面へ遷移中はシーンはフローズン
				if( false == sceneIsFadeEnd() )
				{
					break;
				}
				// exitScene runs before sceneExit so the derived scene can finish before the
				// transition; a null _endResult becomes END_CODE_ABORT, which is 100.
				this.exitScene();
				//終了コードが未設定ならアボート扱いでシーン遷移
				this.sceneExit(_endResult ?? new EndResult( END_CODE_ABORT ) ); //シーン遷移！
			}
			break;
		}
	}

	/// <summary>
	/// SceneMnagerからのシーン破棄のコールバック
	/// </summary>
	protected sealed override void DestroyScene()
	{
		// The derived destroyScene runs while _uiTop still exists; then the root and every child
		// under it are destroyed.
		this.destroyScene();
		if(null != this._uiTop)
		{
			GameObject.Destroy(this._uiTop);
		}
		this._uiTop = null;
		this._uiTrs = null;
		// destroyed_e has no case in UpdateScene, so any later update does nothing.
		this.setPhase(Phase.destroyed_e);
	}

	/// <summary>
	/// 派生クラス用のスタートアップ
	/// 基本的にはStartのタイミング部分でコールされる
	/// </summary>
	protected abstract void startupScene();

	/// <summary>
	/// 自前のアップデート
	/// </summary>
	protected abstract void updateScene();

	/// <summary>
	/// シーン破棄時に派生側をコール
	/// </summary>
	protected virtual void destroyScene(){}

	/// <summary>
	/// シーン遷移用の終了シーケンス
	/// </summary>
	protected abstract void exitScene();


	/// <summary>
	/// シーンステートの変更
	/// </summary>
	/// <param name="nextPhase"></param>
	private void setPhase(Phase nextPhase)
	{
		_nowPhase = nextPhase;
	}

	//---------------------- シーン遷移系メソッド高速化 ----------------------

	protected enum AdjustAspect
	{
		/// <summary>
		/// top_e, topHalf_e, bottom_e and bottomHalf_e select the matching _screen.setMultiAspect
		/// call in createWiFiUI; none_e skips the adjustment.
		/// </summary>
		none_e,
		top_e,
		topHalf_e,
		bottom_e,
		bottomHalf_e,
	}

	/// <summary>
	/// イージングの方向
	/// </summary>
	protected enum EaseDirection
	{
		forward_e,	//下 or 右
		backward_e,	//上 or 左
	}

	//---------------------- オブザーバー通知処理の高速化 ----------------------
	/// <summary>
	/// シーンの遷移通知をうけとって派生が何かするときはここからオーバーライドする
	/// </summary>
	/// <param name="endScene"></param>
	/// <param name="result"></param>
	/// <returns></returns>
	protected virtual bool endSubSceneNotify(SceneBase endScene , EndResult result)
	{
		// Returning true from an override stops EndSubSceneNotify from applying its default
		// handling.
		return false;
	}

	protected sealed override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		if(this.endSubSceneNotify(endScene, result))
		{
			return;
		}

		// End code 3 is the value of END_CODE_TO_MODEQUEST and the one onBannerClickHandler sends.
		// It makes this scene exit with the same result and no fade; other codes are ignored.
		if(result.EndCode == 3)
		{
			this.exitWiFiScene(result, false);
		}
	}

	//---------------------- タイトルボタンの処理 ----------------------
	protected virtual bool onTitleLeftButtonHandler(){return false;}
	protected virtual bool onTitleRightButtonHandler(){return false;}

	/// <summary>
	/// タイトルのボタンを押したら
	/// </summary>
	/// <returns></returns>
	private static bool internalTitleButtonHandler(MenuTitleBar.Button side)
	{
		// Static because the single title bar is shared; it forwards to the focused scene only
		// while that scene is in execute_e.
		if(null == _focusScene)
		{
			return false;
		}
		if(_focusScene._nowPhase != Phase.execute_e)
		{
			return false;
		}
		switch(side)
		{
			case MenuTitleBar.Button.left_e:
			// The sound plays before the override runs and regardless of what the override
			// returns.
			if(_focusScene.IsPlaySE_TitleLeft)
			{
				SoundManager.PlaySE(SoundManager.SEID.cancel_e);
			}
			return _focusScene.onTitleLeftButtonHandler();
			case MenuTitleBar.Button.right_e:
			if(_focusScene.IsPlaySE_TitleRight)
			{
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
			}
			return _focusScene.onTitleRightButtonHandler();
		}
		// Any other button returns false.
		return false;
	}

	//---------------------- コモンビューのハンドリング ----------------------
	protected virtual bool onClickHandler(UIMessage instance , object param){return false;}
	/// <summary>
	/// クリックしたら
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	private bool internalClickHandler(UIMessage instance, object param)
	{
		// Although bindEventHandler binds it per scene, it still checks focus, so a scene without
		// focus ignores its own buttons.
		if( !this.isFocusScene())
		{
			return false;
		}
		if(_nowPhase != Phase.execute_e)
		{
			return false;
		}

		// _focusScene equals this here, since isFocusScene has just passed.
		return _focusScene.onClickHandler(instance ,param);
	}

	protected virtual bool onOptionButtonHandler(UIMessage instance){
		// Opens the option window with the default close action, which gives focus back to this
		// scene.
		this.createOptionWindow();
		return true;
	}
	protected virtual bool onBannerClickHandler(UIMessage instance){
		this.sceneDialogBox(DLG_KEY_MOVE_TO_MAIN_GAME, (DialogBoxBase dlg, string key, int buttonIdx)=>{
			// Button index 0 keeps the player here and takes focus back; any other index exits
			// with end code 3 and a fade.
			if(buttonIdx != 0)
			{
				exitWiFiScene(new EndResult(3), true);
			}
			else
			{
				getInputFocus();
			}
		});
		return true;
	}

	/// <summary>
	/// 共通ビューのクリック判定
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	private static bool internalCommonViewHandler(UIMessage instance, object param)
	{
		if( null == _focusScene)
		{
			return false;
		}
		if(_focusScene._nowPhase != Phase.execute_e)
		{
			return false;
		}
		//メッセージルートにメソッドをハンドラするコンポーネント(ボタン等)
		//取れたコンポーネントがUnityObject型にキャストされたオブジェクト名を取得
		string stripName = stripPathName(instance.name);
		if(null != stripName)
		{
			// Matching uses the last path segment of the clicked object's name, so
			// "Root/ButtonOption" and "ButtonOption" both match BUTTON_NAME_OPTION.
			switch(stripName)
			{
			case BUTTON_NAME_OPTION:
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				return _focusScene.onOptionButtonHandler(instance);
			case BUTTON_NAME_BANNER:
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
				return _focusScene.onBannerClickHandler(instance);
			}
		}
		// Names other than the option button and the banner are not handled and return false.
		return false;
	}

	/// <summary>
	/// プレイヤーの最大人数
	/// </summary>
	protected int PlayerMax{
		// Returns 0 when no lobby exists.
		get { return (null != multiLobby) ? multiLobby.LobbyPlayerMax : 0; }
	}
}
