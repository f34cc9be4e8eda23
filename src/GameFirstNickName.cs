/// <summary>
/// ネームを入力するダイアログ.
/// </summary>
using System;
using UnityEngine;
using ObneRix.DataStream.ServerData;
using Gacha = ObneRix.DataStream.ServerData.Gacha;

/// <summary>
/// ゲーム開始前ネーム入力ダイアログ.
/// </summary>
public class GameFirstNickName
{
	#region 定数
	/// <summary>
	/// 未徹郎ID.
	/// </summary>
	private const int MIINO_ID = 223;

	/// <summary>
	/// 文字数最大数.
	/// </summary>
	private const int LENGTH_MAX = 10;

	/// <summary>
	/// 文字数最小数.
	/// </summary>
	private const int LENGTH_MIN = 2;
	
	/// <summary>
	/// 選択の連打防止のウェイトタイマー.
	/// </summary>
	private const float SUBMIT_WAIT = 0.5f;
	#endregion

	#region デリゲート
	/// <summary>
	/// グローバルデリゲート.
	/// </summary>
	public delegate void SelectItem( UIMessage.Event kind, GameFirstNickName item );
	#endregion

	#region パーツ変数
	/// <summary>
	/// 背景.
	/// </summary>
	private UISprite bg = null;

	/// <summary>
	/// 底辺エラー文言.
	/// </summary>
	private UILabel errorMessage = null;

	/// <summary>
	/// エラー用文言.
	/// </summary>
	private UILocalize errorMessageText = null;

	/// <summary>
	/// ウインドウ文言.
	/// </summary>
	private UILocalize warningMessageText = null;

	/// <summary>
	/// ウインドウ.
	/// </summary>
	private UIPanel window = null;

	/// <summary>
	/// アバターフレーム.
	/// </summary>
	private AvatarFrame avatarFrame = null;

	/// <summary>
	/// 選択時の処理.
	/// </summary>
	private SelectItem dicideDelegate;

	/// <summary>
	/// 決定ボタン.
	/// </summary>
	private ImageButton decideBtn = null;

	/// <summary>
	/// チュートリアルタグ.
	/// </summary>
	private UILabel tagText = null;
	
	/// <summary>
	/// 入力オブジェクト.
	/// </summary>
	private UIInput inputObj = null;

	/// <summary>
	/// ウェイトタイマー.
	/// </summary>
	private float submitWaitTimer = 0.0f ;
	
	/// <summary>
	/// ウェイトフラグ.
	/// </summary>
	private bool submitWaitFlag = true;
	#endregion

	#region プロパティ
	/// <summary>
	/// モデルへのアクセス.
	/// </summary>
	/// <value>The model.</value>
	public GameObject Model{set;get;}

	/// <summary>
	/// 決定フラグ.
	/// </summary>
	/// <value><c>true</c> if decide flag; otherwise, <c>false</c>.</value>
	public bool DecideFlag{get;set;}
	
	/// <summary>
	/// 選択時の処理.
	/// </summary>
	public SelectItem Delegate
	{
		get{return this.dicideDelegate;}
		set{this.dicideDelegate = value;}
	}

	/// <summary>
	/// ウェイトタイマー.
	/// </summary>
	public float SubmitWaitTimer
	{
		get { return this.submitWaitTimer; }
		set 
		{ 
			this.submitWaitTimer = value;
			// The flag is only released through this setter, so whoever drives the countdown has
			// to write through it.
			if( this.submitWaitTimer <= 0.0f ){
				submitWaitFlag = true;
			}
		}
	}

	/// <summary>
	/// ウェイトフラグ.
	/// </summary>
	public bool SubmitWaitFlag{ get{return this.submitWaitFlag;} } 

	#endregion

	#region メソッド
	/// <summary>
	/// GameObjectを設定.
	/// </summary>
	/// <returns>The parent object.</returns>
	/// <param name="obj">GameObject.</param>
	public void SetPrefab( GameObject obj )
	{
		Model = obj;
	}
	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init()
	{
		SetScale          ( Vector3.one                      );
		SetPosition       ( new Vector3( 0.0f ,  0.0f ,-24.0f ) );
		SetVisible        ( true                             );

		// 背景半透明の黒
		bg = Model.transform.Find("background").GetComponent<UISprite>();
		BoxCollider bgBox = bg.gameObject.AddComponent<BoxCollider>();
		bgBox.center = new Vector3( 0.0f , 0.0f, 0.0f );
		bgBox.size   = new Vector3( 1.0f , 1.0f, 0.0f );
		
		// チュートリアルタグ
		tagText = Model.transform.Find("string_message").GetComponent<UILabel>();
		VersionUtility.SetActive( tagText.gameObject, false );

		// ウインドウ
		window = Model.transform.Find("Window").GetComponent<UIPanel>();

		// エラー文
		errorMessage = window.transform.Find( "String2" ).GetComponent<UILabel>();
		VersionUtility.SetActive( errorMessage.gameObject, false );

		// エラー文（言語対応のために別に用意）
		errorMessageText = window.transform.Find( "String2" ).GetComponent<UILocalize>();

		// 入力オブジェクト
		inputObj = window.transform.Find( "Input" ).GetComponent<UIInput>();
		// Pressing submit in the field runs the NG-word check straight away; the length check runs
		// only through CheckNGWord.
		inputObj.onSubmit = new UIInput.OnSubmit( this.OnSubmit );
		
		// ウインドウ文言
		warningMessageText = window.transform.Find( "StringWarning" ).GetComponent<UILocalize>();
		warningMessageText.key = "StringWarning";
		warningMessageText.Localize();
		
		// 未徹郎アバター
		Transform parentTrans = Model.transform.Find("avatar");
		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame( parentTrans, parentTrans.Find("avatar_icon") );
		avatarFrame.MonsterId = MIINO_ID;
		avatarFrame.ActiveButton = false;

		// 決定ボタン.
		UIMessageManager.BindButtonMessage<ImageButton>( null
		                                                , window.gameObject
		                                                , itemTouchDelegate 
		                                                );
		// The decide button is bound through the window-wide handler above, and itemTouchDelegate
		// picks it out by object name.
		decideBtn = window.transform.Find("button_determine").GetComponent<ImageButton>();
	}
	
	/// <summary>
	/// 表示状態の選択.
	/// </summary>
	/// <param name="flg">If set to <c>true</c> flg.</param>
	public void SetVisible (bool flg)
	{
		VersionUtility.SetActive(Model,flg);
	}
	
	/// <summary>
	/// スケールを設定.
	/// </summary>
	/// <param name="scale">Scale.</param>
	public void SetScale(Vector3 scale)
	{
		Model.transform.localScale = scale;
	}

	/// <summary>
	/// 位置を設定.
	/// </summary>
	/// <param name="pos">Position.</param>
	public void SetPosition(Vector3 pos)
	{
		Model.transform.localPosition = pos;
	}
	
	/// <summary>
	/// InputText取得.
	/// </summary>
	/// <returns>取得文字列.</returns>
	public string InputText()
	{
		// Returns an empty string before Init has run, so callers never get null.
		if( inputObj == null ) return string.Empty;
		return inputObj.text;
	}

	/// <summary>
	/// Inputオブジェクトのレングス取得.
	/// </summary>
	/// <returns>The text length.</returns>
	public int InputTextLength()
	{
		if( inputObj == null ) return 0;
		// Counts UTF-16 code units, so a character outside the BMP counts as 2 against LENGTH_MIN
		// and LENGTH_MAX.
		return inputObj.text.Length;
	}

	/// <summary>
	/// ボタンの有効フラグ.
	/// </summary>
	/// <param name="flag">フラグ.</param>
	public void SetButtonEnable( bool flag )
	{
		if( decideBtn != null )
		{
			decideBtn.enabled = flag;
		}
	}

	/// <summary>
	/// ニックネーム部分の表示オフ.
	/// </summary>
	public void HideNickname()
	{
		// アバター
		UIPanel avatar = Model.transform.Find("avatar").GetComponent<UIPanel>();
		VersionUtility.SetActive( avatar.gameObject,false );
		
		// 背景
		VersionUtility.SetActive( bg.gameObject,false );

		// モンスター説明・たつろー
		UISprite mascot = Model.transform.Find("mascot_words_base").GetComponent<UISprite>();
		VersionUtility.SetActive( mascot.gameObject,false );
		
		// ウインドウ
		VersionUtility.SetActive( window.gameObject,false );
		
		// 選択しました文言
		VersionUtility.SetActive( tagText.gameObject,true );
	}
	
	/// <summary>
	/// 文字入力タグ非表示
	/// </summary>
	public void HideTagString()
	{
		VersionUtility.SetActive( tagText.gameObject,false );
	}
	
	/// <summary>
	/// NGチェック.
	/// </summary>
	/// <returns><c>true</c> if check NGW ord the specified target; otherwise, <c>false</c>.</returns>
	public bool CheckNGWord()
	{
		// Reports failure when there is no input object, so an uninitialized dialog never accepts
		// a name.
		if( inputObj == null ) return false;
		bool retVal = NGWordCheck.CheckNGWord( inputObj.text );
		if( retVal )
		{
			// The length check runs only after the word check passes, so at most one error message
			// shows at a time.
			HideErrorMessage();
			// 文字数チェック
			retVal = CheckLength();
		}else{
			// The offending words are stripped from the field, so the user sees the cleaned text
			// and has to submit again.
			ShowErrorMessage("StringNG");
			// NG単語の削除
			inputObj.text = NGWordCheck.DeleteNGWord( inputObj.text );
		}


		return retVal;
	}

	/// <summary>
	/// 文字数チェック.
	/// </summary>
	/// <returns><c>true</c> if check length the specified target; otherwise, <c>false</c>.</returns>
	public bool CheckLength()
	{
		int inputLength = InputTextLength();

		// 文字数が多い
		if( inputLength > LENGTH_MAX )
		{
			// Nicknameが長いのでキー設定
			ShowErrorMessage("StringNicknameMax");
			return false;
		}
		
		// 文字数が少ない
		if( inputLength < LENGTH_MIN )
		{
			// Nicknameが短いのでキー設定
			ShowErrorMessage("StringNicknameMin");
			return false;
		}

		return true;
	}
	
	/// <summary>
	/// 確定を押したときに呼ばれる.
	/// </summary>
	/// <param name="inputString">Input string.</param>
	public void OnSubmit( string inputString )
	{
		bool retVal = NGWordCheck.CheckNGWord( inputString );
		if( retVal )
		{
			HideErrorMessage();
		}else{
			// Turns on the double-tap guard; SubmitWaitFlag stays false until the SubmitWaitTimer
			// setter gets a value of 0 or less.
			ShowErrorMessage("StringNG");
			// NG単語の削除
			inputObj.text = NGWordCheck.DeleteNGWord( inputObj.text );
			// 選択の連打防止のタイマー起動
			submitWaitTimer = SUBMIT_WAIT;
			submitWaitFlag = false;
		}
	}

	/// <summary>
	/// 決定を押したときのエラー文言.
	/// </summary>
	public void ShowErrorMessage()
	{
		// Shows the length message when the length is wrong; if the length passes, the remaining
		// cause is an NG word.
		if( CheckLength() )
		{
			// NG単語警告を出す
			ShowErrorMessage("StringNG");
		}
	}

	/// <summary>
	/// エラー文言の表示.
	/// </summary>
	public void ShowErrorMessage( string key )
	{
		errorMessageText.key = key;
		errorMessageText.Localize();
		VersionUtility.SetActive( errorMessage.gameObject, true );
	}
	
	/// <summary>
	/// エラー文言の非表示.
	/// </summary>
	public void HideErrorMessage()
	{
		VersionUtility.SetActive( errorMessage.gameObject, false );
	}

	/// <summary>
	/// オブジェクトの削除.
	/// </summary>
	public void Destroy()
	{
		if(Model != null)
		{
			UnityEngine.Object.Destroy(Model);
		}
		Model = null;
	}
	
	/// <summary>
	/// 内部処理：選択時の処理.
	/// </summary>
	private bool itemTouchDelegate(UIMessage instance, System.Object obj) 
	{
		// Only the decide button is forwarded; taps on every other bound button are ignored.
		if( "button_determine" == instance.name )
		{
			if( this.dicideDelegate != null ) this.dicideDelegate( UIMessage.Event.OnClick, this );
		}
		// Returns false for every tap, the decide button included.
		return false;
	}
	#endregion
}
