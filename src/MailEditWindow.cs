/*
 * Holds the mail editing controls inside the dialog: Awake finds the nickname label, the error
 * label and the text input among its children by name, and the properties expose the typed text to
 * MailEdit. When the input is submitted, the text is checked against the NG word list and the
 * error label is shown or hidden.
 */
using UnityEngine;

public class MailEditWindow : MonoBehaviour
{
	//=========================.
	//  define.
	//=========================.
	private	string			mNickName;
	private	UILabel			mNickNameLabel;
	private	UILabel			mErrorMessage;
	private	UIInput			mMailInput;


	//=========================.
	//  property.
	//=========================.
	public string	NickName{
		get{ return mNickName;}
		// The label is updated only if Awake found one named String.
		set{ mNickName = value; 
			if( mNickNameLabel ){
				mNickNameLabel.text = mNickName;
			}
		}
	}

	//=========================.
	//  property.
	//=========================.
	public int	InputLength{
		get{
			// Without an input control the length is 0, which keeps MailEdit's send button
			// disabled.
			if( mMailInput ){
				return mMailInput.text.Length;
			}
			return 0;
		}
	}

	public string	InputText{
		get{
			if( mMailInput ){
				return mMailInput.text;
			}
			return string.Empty;
		}
	}

	//=========================.
	//  method.
	//=========================.
	// Use this for initialization
	void Awake () 
	{
		// ネーム&エラーラベル取得.
		UILabel[] update_labels = VersionUtility.GetComponentsInChildren< UILabel >( gameObject );
		foreach ( UILabel l in update_labels )
		{
			if ( l.name == "String" ){
				mNickNameLabel = l;
			}
			else if( l.name == "String2" ){
				mErrorMessage = l;
				// The error label starts hidden.
				VersionUtility.SetActive( mErrorMessage.gameObject, false);
			}
		}
		
		// メールエリア.
		UIInput[] update_inputs =  VersionUtility.GetComponentsInChildren< UIInput >( gameObject );
		foreach ( UIInput i in update_inputs )
		{
			if ( i.name == "Input" ){
				mMailInput = i;
				break;
			}
		}
		mMailInput.onSubmit = OnSubmit;
	}

	// Use this for initialization
	void Start () 
	{
	
	}

	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnDestroy () 
	{
	
	}


    /// <summary>
    /// 入力エリアのスクリーンキーボードが閉じられた時に呼ばれる
    /// </summary>
    public void OnSubmit( string inputString )
    {
		// When the check fails, the error label is shown and the input is replaced by what
		// DeleteNGWordPositive returns, so MailEdit sends the edited text.
		bool result = NGWordCheck.CheckNGWordPositive(inputString);
		if( false == result ){

			ShowErrorMessage();

			// テキボックスの中を編集された文字列に置き換える
			if(mMailInput != null){
				mMailInput.text = NGWordCheck.DeleteNGWordPositive(inputString);
			}
		}else{
			HideErrorMessage();
		}
		return;
	}

	/// <summary>
	/// エラーメッセージの表示
	/// </summary>
	public void ShowErrorMessage()
	{
		if(mErrorMessage != null){
			VersionUtility.SetActive( mErrorMessage.gameObject, true);		
		}
	}

	/// <summary>
	/// エラーメッセージの非表示
	/// </summary>
	public void HideErrorMessage()
	{
		if(mErrorMessage != null){
			VersionUtility.SetActive( mErrorMessage.gameObject, false);		
		}
	}
}
