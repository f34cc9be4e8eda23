/*
 * Abstract base class for gacha selection screens. It stores the callbacks the owning scene
 * assigns and the banner textures, and declares the start, stop and setup steps that subclasses
 * implement. allUIEnabled switches the shared menu controls (title bar, main menu, user avatar)
 * and then calls the subclass's SetSelectUIEnable, so one call covers both the shared and the
 * screen-specific input.
 */
using UnityEngine;
using System.Collections.Generic;

//==============================================================
// 各ガチャへのセレクト処理用シーン
//==============================================================
public abstract class SummonGachaSelect : ModeQuestMenu
{
	//--------------------------------------------------------------
	// デリゲート
	//--------------------------------------------------------------
	public delegate bool GachaSelectDelegate( GachaList.Info gachaInfo );
	public delegate bool BannerSelectDelegate(GachaList.Info gachaInfo);
	public delegate void IButtonSelectDelegate( uint id );
	public delegate void TabButtonSelectDelegate();
	
	/// <summary>
	/// Each callback stays null until the owner assigns it through the set-only properties below,
	/// so subclasses must check for null before invoking it.
	/// </summary>
	protected GachaSelectDelegate			gachaSelectDelegate		= null;
	protected BannerSelectDelegate			bannerSelectDelegate	= null;
	protected IButtonSelectDelegate			iButtonSelectDelegate	= null;
	protected TabButtonSelectDelegate		tabButtonSelectDelegate = null;
	protected bool							isSelectEnable			= false;
	
	//------------------------------
	// コールバックデリゲート設定
	
	public GachaSelectDelegate SelectDelegate
	{
		set{ gachaSelectDelegate = value; }
	}
	public BannerSelectDelegate SelectBannerDelegate
	{
		set{ bannerSelectDelegate = value; }
	}
	public IButtonSelectDelegate SelectIButtonDelegate
	{
		set{ iButtonSelectDelegate = value; }
	}
	public TabButtonSelectDelegate SelectTabButtonDelegate
	{
		set{ tabButtonSelectDelegate = value; }
	}
	
	
	protected Dictionary<string, Texture2D> bannerDic = new Dictionary<string, Texture2D>();

	//---------------------------------------------------------------------------------

	//----------------
	// バナーの設定
	public void SetBannerList( Dictionary<string, Texture2D> dic)
	{
		// Stores the caller's dictionary by reference, so later changes the caller makes to it are
		// visible here. Subclasses read it when they set up their views.
		bannerDic = dic;
	}
	
	//----------------
	// セレクト処理開始
	public abstract void SelectStart();
	// セレクト処理終了
	public abstract void SelectStop();
	
	//----------------
	// シリーズ一覧画面のセットアップ
	public abstract void InitGachaSelect();
	// ガチャ詳細画面のセットアップ
	public abstract void InitGachaDetailSelect( uint id );
	
	//----------------
	// 入力の可否設定
	public virtual void SetSelectUIEnable(bool isEnable)
	{
	}

	//
	// スクロールビューを外す
	//
	public virtual void UnsetScrollView()
	{
	}
	
	//----------------
	// 表示/非表示の設定
	public void setVisible( bool visible )
	{
		// Shows or hides the whole UI root in one step.
		VersionUtility.SetActive(_uiTop, visible );
	}
	
	
	//-----------------------------------------
	protected virtual void allUIEnabled( bool flg )
	{
		// Only title bar buttons that are currently visible are switched. A hidden left or right
		// button keeps its enabled state.
		if( titleBar != null )
		{
			if( titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)  ){
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			}
			if( titleBar.IsButtonVisible( MenuTitleBar.Button.right_e) ){
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
		
		if( mainMenu != null )
		{
			mainMenu.ButtonEnabled = flg;
		}
		if( userStatus != null )
		{
			userStatus.AvatarEnabled = flg;
		}
		// Called last so the subclass's own controls follow the same flag after the shared menu
		// controls.
		SetSelectUIEnable(flg);
	}
}
