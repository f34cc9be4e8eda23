/*
 * Wraps the search dialog's "Input" field: it reports the field's text and length, shows the
 * player's own formatted id, shows the "search" object only while the field has text, and strips
 * non-digits when input is submitted.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

//----------------------------------------------------------------------------
/*!
	@brief	フレンド検索ウィンドウ
*/
//----------------------------------------------------------------------------
public class FriendSearchWindow : PrefabWindowBase
{
	//-------------------------------------------------------------------------------
	public int InputLength
	{
		get{ return findObject<UIInput>("Input").text.Length; }
	}
	public string InputText
	{
		get{ return findObject<UIInput>("Input").text; }
		// A null value is ignored and leaves the field unchanged.
		set{	if(value != null) {findObject<UIInput>("Input").text = value; } }
	}
	/*!
		@brief	ウィンドウ生成
	*/
	protected override void awakeWindow()
	{
		string pid = UserData.info.getFormatViewUserUid();
		getWidget<UILabel>("String3").text = pid;
		// Hidden at start. updateWindow shows it on each frame the field has text.
		VersionUtility.SetActive(findObject<Transform>("search").gameObject, false);

		findObject<UIInput>("Input").onSubmit = OnSubmit;
	}
	/*!
		@brief	ウィンドウ開始
	*/
	protected override void startWindow()
	{
	}
	/*!
		@brief	ウィンドウ更新
	*/
	protected override void updateWindow()
	{
		//セルが　空白の時、検索ボタンを押せないようにする
		if(0 < InputLength) {
			VersionUtility.SetActive(findObject<Transform>("search").gameObject, true);
		}
		else {
			VersionUtility.SetActive(findObject<Transform>("search").gameObject, false);
		}
	}
	//-------------------------------------------------------------------------------
	/*!
		@brief	ウィンドウ破棄
	*/
	protected override void destroyWindow()
	{
	}
	//-------------------------------------------------------------------------------
	/* 入力された文字が数値以外なら除去する */
	public void OnSubmit(string inputString){
		// For example, submitting "12-3a4" leaves "1234".
		findObject<UIInput>("Input").text = Regex.Replace(findObject<UIInput>("Input").text, @"[^0-9]", "");
	}
}
