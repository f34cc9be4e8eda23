/*
 * Plays the intro scroll. The UI is built in AwakeScene, then UpdateScene waits for the fade-in,
 * plays the roll, waits for it to end, fades out and exits with Next. A full-screen transparent
 * button and the back key both skip from scrolling straight to the fade-out. Side-bar colliders
 * are disabled while the scene runs and re-enabled on destroy.
 */
using System;

/// <summary>
/// 導入.
/// </summary>
public class Prologue : ModeQuestMenu
{
	#region 定数定義
	private enum Phase{
		FadeIn_e = 0,	/// フェードイン
		Scroll_e,		/// スクロール
		FadeOut_e,		/// フェードアウト
	}
	#endregion
	
	#region SceneBase継承関数
	/// <summary>
	/// 初期化処理.
	/// </summary>
	protected override void AwakeScene(){
		CreateUI();
	}
	protected override void StartScene(){}
	
	/// <summary>
	/// 破棄処理.
	/// </summary>
	protected override void DestroyScene()
	{
		// Re-enables the colliders that CreateUI disabled.
		if( sideBar != null )
		{
			// サイドバー有効
			foreach( UnityEngine.BoxCollider box in VersionUtility.GetComponentsInChildren<UnityEngine.BoxCollider>( sideBar.gameObject ) )
			{
				box.enabled = true;
			}
		}
		
		// UIの破棄
		SceneBase._guiMng.DestroyUI( ui );
		
	}
	
	protected override void UpdateScene() {
		// phase is never assigned before the first update, so it starts at its default, FadeIn_e.
		switch( phase ){
			case Phase.FadeIn_e:
				// フェードイン中は何もしない
				if( sceneIsFadeEnd() == true ){
					// フェード終了でスクロール開始
					this.roll.Play();
					phase = Phase.Scroll_e;
				}
				break;
			case Phase.Scroll_e:
				// スクロール中は何もしない
				if( this.roll.IsEnd ){
					// スクロール終了
					sceneSetFadeOut( 1.0f );
					phase = Phase.FadeOut_e;
				}
				break;
			case Phase.FadeOut_e:
				// フェードアウト中は何もしない
				if( sceneIsFadeEnd() == true ){
					// フェード終了で終了
					this.menuExit( new SceneBase.EndResult(ModeQuestMenu.EndResult.Next) );
				}
				break;
		}
	}
	
	protected override void setMultiAspect(){
		if( this.roll != null ){
			// The vertical offset is twice the screen offsetY, so an offsetY of 20 shifts the roll
			// by 40.
			this.roll.SetOffsetY( SceneBase._screen.offsetY *2);
		}
	}
	#endregion

	private		Phase					phase;
	private		UnityEngine.GameObject	ui;
	private		TransButton				transBtn;
	/// <summary>
	/// CreateUI replaces this instance with the PrologueRolling component on the instantiated UI.
	/// </summary>
	private 	PrologueRolling			roll = new PrologueRolling();
	private		UnityEngine.Transform	sideBar;

	/// <summary>
	/// UI作成.
	/// </summary>
	private void CreateUI()
	{
		UnityEngine.GameObject go = null;

		ui = SceneBase._guiMng.InstantiateUI( "Tutorial_Background", SceneBase._uiSysRoot.transform );
		this.roll = ui.GetComponent<PrologueRolling>();
		
		// 透明ボタンを生成
		go = SceneBase._guiMng.CreateObject( "transBtn",ui );
		transBtn = go.AddComponent<TransButton>();
		// The button is sized 768 by 1136, and the next line moves it to z -20.
		transBtn.CreateBtn( 768, 1136 );
		transBtn.Delegate = this.TouchDelegate;
		go.transform.localPosition = new UnityEngine.Vector3( go.transform.localPosition.x, go.transform.localPosition.y, -20 );
		
		// サイドバー取得
		sideBar = SceneBase._uiSysRoot.transform.Find("Outside");
		// Colliders under Outside are disabled so that the side bar ignores touches during the
		// prologue.
		if( sideBar != null )
		{
			foreach( UnityEngine.BoxCollider box in VersionUtility.GetComponentsInChildren<UnityEngine.BoxCollider>( sideBar.gameObject ) )
			{
				box.enabled = false;
			}
		}
		
		this.setMultiAspect();

	}
	
	/// <summary>
	/// 透明ボタンのデリゲート.
	/// </summary>
	protected bool TouchDelegate( UIMessage instance, System.Object obj )
	{
		// Touches outside Scroll_e are ignored, so a fade already in progress is not restarted.
		if( this.phase == Phase.Scroll_e ){
			// スクロールを強制終了させて終わる
			sceneSetFadeOut( 1.0f );
			phase = Phase.FadeOut_e;
		}

		return false;
	}

	/// <summary>Android戻るキーが押された時.</summary>
	/// <returns>The cancel.</returns>
	public override	bool		DefaultCancel		()
	{
		// The back key acts like a screen touch and always reports that it was handled.
		this.TouchDelegate( null, null );
		return true;
	}
}
