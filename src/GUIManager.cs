/*
 * Central UI service for a Unity NGUI scene: it builds a persistent "GUI Root" panel under the
 * UI_Root anchor, and parents every created widget, dialog, frame and button there unless a parent
 * is given. Two fades run side by side. One is a full-screen mesh plane whose alpha Update
 * interpolates after setFade. The other is a FadeMino prefab whose fade-out and fade-in toggle the
 * UI cameras and the loading screen. Dialogs are held in uiDlgList, where index 0 is the front one
 * that is open and receives Escape; later entries wait until those before them are destroyed.
 * Awake must run before any creation call, because it fills resMng, uiSysRoot, the fade resources
 * and the camera references that every other method reads.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Resource;


public partial class GUIManager : Singleton<GUIManager>, SingletonInterface
{
	/// <summary>
	/// Resource folder prefix handed to the resource manager for every UI prefab load, including
	/// dialogs, frames, FadeMino and Loading.
	/// </summary>
	private const string	UIRootPath   = "Prefabs/UI/";		//!< UIプレハブルートパス
	// Rootを使ってモーダルレスダイアログを実現したのでそちらの定数を用いるように修正
	private const string	UIRootName   = "UI_Root";			//!< UIルート
	/// <summary>
	/// Name given to the GameObject that CreateFade builds for the fade plane.
	/// </summary>
	private const string	UIFadeName   = "Fade";				//!< フェード名

	// 利用クラスのインスタンス参照
    private ResourceManager	resMng;						//!< リソースマネージャ

	//! コンストラクタ
	public GUIManager()
	{
	}

	/// <summary>
	/// Camera found at UI_Root/Camera in Awake; it is enabled on fade-in and disabled once a
	/// FadeMino fade-out finishes.
	/// </summary>
	private UnityEngine.Camera	uiCamera;					//!< UIカメラ
	private UnityEngine.Camera	uiBackCamera;				//!< UIカメラ手前
	/// <summary>
	/// Found at UI_Root/FrontCamera. Its clear flags switch between Nothing after fade-in and Color
	/// after fade-out; the Color case paints the black background set in Awake.
	/// </summary>
	private UnityEngine.Camera	uiFrontCamera;				//!< UIカメラ奥
	private UIRoot				uiRoot;						//!< UIルート
	private GameObject			uiAnchor;					//!< UI抑制
	/// <summary>
	/// Panel object created in Awake that is the default parent for CreateObject, InstantiateUI,
	/// SetParent and CreateButtonBase; NGUITop returns the same object.
	/// </summary>
	private GameObject			uiSysRoot;					//!< UIシステムルート
	private NGUIUtilScalableUIRoot	uiScalable;					//!< スケーラブル
	private FadeMino			fadeMino;					//!< フェード
	private	GameObject			loadingObject;				//!< ロード

	/// <summary>
	/// Dialog queue: only the entry at index 0 is opened directly, and null entries left by
	/// destroyed dialogs are pruned by dialogClean each frame.
	/// </summary>
	private List<DialogBoxBase> uiDlgList = new List<DialogBoxBase>();	//!< モーダルレスダイアログリスト
	private Configure _config;

	/**************/
	/*  定  数  */
	/**************/
	static readonly Vector3[]		_fadeVertex   = new Vector3[] {
			new Vector3(-1.0f, -1.0f, 0),
			new Vector3(-1.0f,  1.0f, 0),
			new Vector3( 1.0f,  1.0f, 0),
			new Vector3( 1.0f, -1.0f, 0)
		};
	/// <summary>
	/// Two triangles, (0,1,2) and (2,3,0), that split the quad formed by the four corners above
	/// into a full square from -1 to 1.
	/// </summary>
	static readonly int[]			_fadeIndex    = new int[] {
			0, 1, 2,
			2, 3, 0
		};

	/************************/
	/*  フェード構造体  */
	/************************/
	private Fader fader = new Fader();
	/// <summary>
	/// Animation state for the mesh fade plane; setFade writes it and Update advances it frame by
	/// frame.
	/// </summary>
	private class Fader
	{
		public	GameObject			plane;					//!< フェードプレーン
		public	Renderer			render;					//!< レンダラ
		public	Color				color;					//!< 色
		public	float				srcAlpha;				//!< 開始アルファ
		public	float				dstAlpha;				//!< 終了アルファ
		/// <summary>
		/// Ratio from 0 to 1 of procTime to fadeTime; a value of 1 means the fade is finished and
		/// Update stops touching the plane.
		/// </summary>
		public	float				progress;				//!< 進捗
		public	float				procTime;				//!< 処理時間
		/// <summary>
		/// Length in seconds. It is only used as a divisor while progress is below 1, which setFade
		/// allows only when fadetime is greater than 0.
		/// </summary>
		public	float				fadeTime;				//!< フェードタイム
	};

	/********************************/
	/*  フェードリソース構造体  */
	/********************************/
	private FadeResource	fadeRes = new FadeResource();
	/// <summary>
	/// Mesh and material shared by fade planes; createFadeResource fills them and Destruct destroys
	/// them.
	/// </summary>
	private struct FadeResource
	{
		public	Mesh			mesh;				//!< 平面メッシュ
		public	Material		material;			//!< マテリアル
	};

	//! ウィジェット有効化
	public static void SetWidgetEnabled<T>(GameObject ui, bool sw) where T : UIWidget
	{
		// A null root is ignored; otherwise every T component in the hierarchy below ui gets the
		// same enabled flag.
		if (ui == null) {
			return;
		}

		var widgets = VersionUtility.GetComponentsInChildren<T>(ui);
		if (widgets != null) {
			Array.ForEach(widgets, comp => comp.enabled = sw);
		}
	}

	//!< コライダー有効化
	public static void SetColliderEnabled<T>(GameObject ui, bool sw) where T : Collider
	{
		if (ui == null) {
			return;
		}

		// Same walk as SetWidgetEnabled, but it toggles colliders, which turns touch input on or
		// off for the whole subtree.
		var colliders = VersionUtility.GetComponentsInChildren<T>(ui);
		if (colliders != null) {
			Array.ForEach(colliders, comp => comp.enabled = sw);
		}
	}

	//! フェード
	public void setFade( float targetAlpha, float fadetime )
	{
		// The fade always starts from the plane's current alpha, so the three-argument overloads
		// write color.a first to pick a different start.
		fader.srcAlpha = fader.color.a;
		fader.dstAlpha = targetAlpha;
		// A zero or negative time marks the fade as already finished, so Update never divides by
		// fadeTime in that case.
		fader.progress = (fadetime > 0) ? 0.0f : 1.0f;
		fader.procTime = 0.0f;
		fader.fadeTime = fadetime;

		// The plane is switched on before any check, because Update only advances a fade while the
		// plane is active.
		VersionUtility.SetActive(fader.plane, true);

		if(fadetime <= 0){
			fader.progress = 1.0f;
			fader.color.a = targetAlpha;
			fader.render.material.color = fader.color;
			// For an instant fade the final alpha is applied at once; an alpha of 0 leaves the
			// plane inactive, since a fully transparent plane has nothing to draw.
			VersionUtility.SetActive(fader.plane, ( fader.color.a > 0.0f ) ? true : false );
		}
	}

	//! フェード開始終了
	public void setFade(float startAlpha, float endAlpha, float fadetime)
	{
		fader.color.a = startAlpha;
		// Only alpha is overridden here; the color keeps whatever RGB the last white or black fade
		// set.
		this.setFade(endAlpha, fadetime);
	}

	//! 白 開始終了アルファ設定
	public void setWhiteFade( float startAlpha, float endAlpha, float fadetime)
	{
		fader.color.a = startAlpha;
		// White fade: RGB is forced to 1 before delegating. For example, (0, 1, 0.5) animates
		// alpha from 0 to 1 over half a second.
		fader.color.r = fader.color.g = fader.color.b = 1.0f;
		this.setFade(endAlpha, fadetime);
	}

	//! 黒 開始終了アルファ設定
	public void setBlackFade( float startAlpha, float endAlpha, float fadetime)
	{
		fader.color.a = startAlpha;
		fader.color.r = fader.color.g = fader.color.b = 0.0f;
		this.setFade(endAlpha, fadetime);
	}

	//! フェードが終了しているか
	public bool isFadeEnd()
	{
		// True once progress reaches 1, either because Update finished the lerp or because setFade
		// or disableFade set it directly.
		return (fader.progress >= 1.0f) ? true : false;
	}
	public bool isActiveFade()
	{
		// Checks the active flag rather than renderer visibility, so the answer does not depend on
		// whether a camera currently sees the plane.
		return VersionUtility.IsActive(fader.plane); // swのtrue falseをチェックする vsibleはカメラの可視都合によってフェードのon offになってしまう。
	}

	//! フェード終了
	public void disableFade()
	{
		// Marks the fade finished and hides the plane right away, whatever alpha it has reached.
		fader.progress = 1.0f;
		fader.procTime = 0.0f;
		fader.fadeTime = 0.0f;
		VersionUtility.SetActive(fader.plane, false);
	}

	//! フェードオブジェクト作成
	public GameObject CreateFade(GameObject parent, Color color, Vector3 pos, Vector3 scale)
	{
		// The plane is created under parent (uiSysRoot when null) with the shared quad mesh, so
		// createFadeResource must already have run.
		GameObject go = CreateObject(UIFadeName, parent);
		MeshFilter mf = go.AddComponent<MeshFilter> ();
		MeshRenderer mr = go.AddComponent<MeshRenderer> ();
		mf.mesh = fadeRes.mesh;
		mr.material = fadeRes.material;
		// Reading renderer.material gives the renderer its own material instance, so the color set
		// here affects only this plane and not fadeRes.material.
		mr.material.color = color;
		mr.castShadows = false;
		mr.receiveShadows = false;
		go.transform.localPosition = pos;
		go.transform.localScale = scale;

		return go;
	}

	//! 親設定
	public void SetParent(GameObject parent, GameObject obj)
	{
		// A null parent means uiSysRoot. Local scale and position are saved and restored because
		// assigning Transform.parent keeps the world pose, which would change the local values.
		Transform pt = ( parent != null ) ? parent.transform : uiSysRoot.transform;
		Transform ot = obj.transform;
		Vector3 os = ot.localScale;
		Vector3 op = ot.localPosition;

		ot.parent = pt;
		ot.localScale = os;
		ot.localPosition = op;
	}

	/**********************/
	/*  フェード関連  */
	/**********************/
	enum FadeMode
	{
		/// <summary>
		/// Records which FadeMino action ran last; ReqFadeInMino and ReqFadeOutMino use it to skip
		/// repeat requests.
		/// </summary>
		None_e,
		FadeIn_e,
		FadeOut_e,
	};

	//! フェードの終了
	public bool isFadeMinoEnd()
	{
		// Reports FadeMino's IsFinished flag.
		return fadeMino.IsFinished;
	}

	//! 最後にフェードインでゲームを表示したか
	public bool isLastActionFadeIn()
	{
		// True when the last FadeMino request was a fade-in, whether or not it has finished.
		return ( _fadeMode == FadeMode.FadeIn_e ) ? true : false;
	}
	public bool isLastActionFadeOut()
	{
		return ( _fadeMode == FadeMode.FadeOut_e ) ? true : false;
	}

	/// <summary>
	/// Ok_e to FriendSend_e are numbered implicitly from 0 to 15, so the explicit values 16 to 18
	/// continue the sequence without a gap.
	/// </summary>
	public enum DialogType
	{
		Ok_e,
		OkCancel_e,
		Back_e,
		BackBuy_e,
		Summon_e,
		Monster_e,
		MonsterSell_e,
		MonsterFull_e,
		Gacha_e,
		GachaShort_e,
		Sort_e,
		Download_e,
		Network_e,
		Okiniiri_e,
		FriendCheck_e,
		FriendSend_e,

		// GUIManagerへ追加
		BootDialog = 16,	//!< 起動ダイアログ
		Download = 17,		//!< ダウンロードダイアログ
		Network = 18,		//!< ネットワーク接続中
	};
	
	/// <summary>
	/// Starts as None_e, so the first request of either direction always plays even if FadeMino
	/// reports finished.
	/// </summary>
	private FadeMode				_fadeMode      = FadeMode.None_e;

    public void ReqFadeOutMino(bool force = false)
	{
		// Unless forced, a fade-out is skipped when the previous request was also a fade-out and
		// it has already finished, which prevents replaying on an already black screen.
		if( (force == false) && isFadeMinoEnd() == true && _fadeMode == FadeMode.FadeOut_e )
		{
			return;
		}

		// The mode is recorded before playing, so isLastActionFadeOut is true while the fade-out
		// is still running.
		_fadeMode = FadeMode.FadeOut_e;
		fadeMino.FadeOutPlay( this.fadeOutFinishedDelegate );
	}
    public void ReqFadeInMino(bool force = false)
	{
		// Mirror of the fade-out guard: an unforced fade-in right after a completed fade-in does
		// nothing.
		if( (force == false) && isFadeMinoEnd() == true && _fadeMode == FadeMode.FadeIn_e )
		{
			return;
		}

		_fadeMode = FadeMode.FadeIn_e;

		// フェード開始時にローディング画面消去
		if(null != loadingObject) {
			// The loading screen that fadeOutFinishedDelegate may have shown is hidden as soon as
			// the fade-in starts.
			VersionUtility.SetActive( loadingObject, false );
		}

		fadeMino.FadeInPlay( this.fadeInFinishedDelegate );

		// フェード中でもNGUIを動かしたいからカメラとかを設定
		if(uiCamera)		uiCamera.enabled = true;
		if(uiBackCamera)	uiBackCamera.enabled = true;
		// Nothing lets the front camera draw over the others without clearing them; the fade-out
		// callback switches it back to clearing.
		if(uiFrontCamera)	uiFrontCamera.clearFlags = CameraClearFlags.Nothing;
	}
	
	/// <summary>
	/// Callback passed to FadeMino.FadeOutPlay for when the fade-out finishes.
	/// </summary>
	void fadeOutFinishedDelegate(GameObject gobj)
	{
		// フェード終了時前にローディング画面表示
		if(null != loadingObject) {
			// Whether the loading screen appears depends on the flag set by
			// SetEnableLoadingObject, which defaults to true.
			VersionUtility.SetActive( loadingObject, _enableLoadingObject );
		}

		// フェードアウトしたらカメラを消す
		if(uiCamera)		uiCamera.enabled = false;
		if(uiBackCamera)	uiBackCamera.enabled = false;
		// With the main and back cameras off, the front camera clearing to its black background
		// keeps the screen black until the next fade-in.
		if(uiFrontCamera)	uiFrontCamera.clearFlags = CameraClearFlags.Color;

	}
	/// <summary>
	/// Callback passed to FadeInPlay; it has no work to do, because the cameras were already
	/// switched on when the fade-in started.
	/// </summary>
	void fadeInFinishedDelegate(GameObject gobj)
	{
	}

	//--------------------------------------------------------------
    /// <summary>
    /// ダイアログ表示
    /// </summary>
	/// <param name="dialogKey"></param>
	/// <param name="method"></param>
	/// <param name="key"></param>
	/// <param name="optionText"></param>
	/// <returns>create dialog</returns>
	/// 
	/// NGUIに変更したのでDialogBoxの仕様を書き換えた
	//--------------------------------------------------------------
	public DialogBase CreateDialog( string dialogKey,
	                               DialogBoxBase.OnFinish method = null,
	                               string key = null,
	                               params string[] optionText )
	{
		// An unknown dialogKey yields a null setting, so the method returns null without loading
		// anything.
		DialogBase.DialogSetting dialogSetting = null;
		dialogSetting = DialogContainer.GetDialogPattern(dialogKey);

		if( dialogSetting != null )
		{
			string prefabName = null;

			switch( dialogSetting.baseType )
			{
			case DialogBase.BaseType.Big:		prefabName = "Dialoges/DialogBase";			break;
			case DialogBase.BaseType.Small:		prefabName = "Dialoges/DialogSmall";		break;
			case DialogBase.BaseType.Middle:	prefabName = "Dialoges/DialogMiddle";		break;
			case DialogBase.BaseType.UpSmall:	prefabName = "Dialoges/DialogUpSmall"; 		break;
			case DialogBase.BaseType.MailEdit:	prefabName = "Dialoges/MailEdit";			break;
			case DialogBase.BaseType.TextShadow:	prefabName = "Dialoges/DialogTextShadow";	break;
			case DialogBase.BaseType.Small_low:
			case DialogBase.BaseType.Skill_00:	//sスキル習得ダイアログもSmall_highを指定しているね。
			// Base types without their own case, including Small_low and Skill_00, take their
			// prefab name from the enum name, so Small_low loads "Dialoges/DialogSmall_low".
			default:							prefabName = "Dialoges/Dialog" + dialogSetting.baseType.ToString();	break;
			}

			GameObject dialogRes = Singleton<ResourceManager>.GetInstance().CreateObject(UIRootPath, prefabName);

			DialogBase db = dialogRes.GetComponent<DialogBase>();
			// Prefabs without a DialogBase component get one added, so the caller always receives
			// a usable component.
			if(!db)
			{
				db = dialogRes.AddComponent<DialogBase>();
			}

			// The object is renamed to the key so dialogs can be told apart in the hierarchy and
			// in log messages.
			dialogRes.name = dialogKey;

			// Parents under NGUITop (uiSysRoot) while keeping the prefab's own local position and
			// scale.
			this.SetParent( this.NGUITop, dialogRes );

			Vector3 pos = dialogRes.transform.localPosition;
			{
				// Shifts the dialog by zIndexDefault along negative local z; Awake places FadeMino
				// and Loading at smaller offsets from the same value.
				pos.z -= DialogContainer.zIndexDefault;
			}
			dialogRes.transform.localPosition = pos;

			//@ 口上を各ダイアログにサブルーチン内で更新を掛ける
			db.SetForm(dialogSetting, optionText);	//Overheadを鑑みてparamsで受け取る

			//@ コールバック登録
			db.SetFinishDelegate(method, key);
			
			if(Debug.isDebugBuild)
			{
				// Logs only in development builds.
				Debug.Log("Dialog create:{0}", dialogKey);
			}

			return db;
		}
		
		return null;
	}

	//--------------------------------------------------------------
	public DialogBase AddDialog( string dialogKey,
	                             DialogBoxBase.OnFinish method,
	                             string key,
	                             params string[] optionText )
	{
		// Creation failure is logged and returns null before the queue is touched.
		DialogBase dlg = this.CreateDialog( dialogKey, method, key, optionText );
		if( null == dlg )
		{
			Debug.LogError( "dialog {0} error", dialogKey );
			return null;
		}

		// Stale null entries are pruned first, so the index check below is not thrown off by
		// destroyed dialogs.
		this.dialogClean();

		this.uiDlgList.Add(dlg);

		// Only a dialog that lands at the front opens now; one queued behind others waits until
		// DestroyDialog removes the front entry and calls OpenTopDialog.
		if( this.GetDialogIndex(dlg) == 0 )
		{
	        dlg.Open(0.15f);
		}
		else
		{
			Debug.Log( "dialog {0} pending open", dialogKey );
		}

		return dlg;
	}
	
	//--------------------------------------------------------------
	public DialogBase InsertDialog( string dialogKey,
	                                DialogBoxBase.OnFinish method,
	                                string key,
	                                params string[] optionText )
	{
		// Unlike AddDialog, this version jumps the queue instead of waiting its turn.
		DialogBase dlg = this.CreateDialog( dialogKey, method, key, optionText );
		if( null == dlg )
		{
			Debug.LogError( "dialog {0} error", dialogKey );
			return null;
		}
		
		// Every dialog that is not finished is closed through CloseNoEnd before the new one goes
		// to index 0 and opens at once.
		this.CloseAllDialog(true);
		uiDlgList.Insert(0, dlg);

        dlg.Open(0.15f);
		return dlg;
	}

	//--------------------------------------------------------------
	public void DestroyDialog(DialogBoxBase dialog)
	{
		// Dialogs that are not queued here are logged and left alone, so they are not destroyed.
		if( !this.uiDlgList.Contains(dialog) )
		{
			Debug.LogError("Dialog not found : {0}", (dialog != null) ? dialog.name : "null");
			return;
		}

		// The index is read before removal, because it decides whether another dialog must be
		// opened afterwards.
		int idx = this.GetDialogIndex(dialog);
		
		this.uiDlgList.Remove(dialog);
		GameObject.Destroy(dialog.gameObject);

		// Removing a dialog from behind the front leaves the open one as it is.
		if( idx > 0 )
		{
			return;
		}

		// The front dialog was removed, so the next entry that is not finished is opened.
		this.OpenTopDialog();
	}

	//--------------------------------------------------------------
	public void DestroyAllDialog()
	{
		// Iterates a copy, so anything that removes entries from uiDlgList during Close does not
		// break the loop.
		DialogBoxBase[] uiDlgs = this.uiDlgList.ToArray();
		foreach( DialogBoxBase dlg in uiDlgs )
		{
			dlg.Close(true, 0.15f, false);
		}
	}

	//! ダイアログが一個も開かれていないときに
    //  モーダルレスダイアログを除いて最前面にあるダイアログを開く
    //  開くダイアログが無ければ何もしない
	//--------------------------------------------------------------
	public void OpenTopDialog()
	{
		// Nulls are pruned before searching, so Find never calls IsEnd on a destroyed object.
		this.dialogClean();

		// Takes the first entry in queue order whose IsEnd is false; when none qualifies, nothing
		// opens.
		DialogBoxBase dlg = this.uiDlgList.Find( (DialogBoxBase item)=>{ return !(item.IsEnd); } );
		
		if( dlg != null )
		{
            dlg.Open(0.15f);
		}
	}

	//--------------------------------------------------------------
	public void CloseAllDialog( bool noEnd )
	{
		this.uiDlgList.ForEach(
		delegate(DialogBoxBase dlg)
		{
			// Dialogs that are already finished are skipped; noEnd picks CloseNoEnd over a full
			// Close for the others.
			if( !dlg.IsEnd )
			{ 
				if( noEnd )
				{
					dlg.CloseNoEnd(false, 0.15f);
				}
				else
				{
					dlg.Close(false, 0.15f, false);
				}
			}
		});
	}

	//--------------------------------------------------------------
	public int GetDialogIndex(DialogBoxBase dialog)
	{
		// Returns -1 when the dialog is not queued; AddDialog and DestroyDialog treat 0 as the
		// front.
		return this.uiDlgList.IndexOf(dialog);
	}

	//!< 有効なダイアログの数
	//--------------------------------------------------------------
	public int GetDialogCount()
	{
		// Counts entries including any destroyed ones that dialogClean has not yet pruned.
		return this.uiDlgList.Count;
	}
	
	//--------------------------------------------------------------
	/// <param name="parent">Place where you want to put.</param>
	/// <param name="child">If exist, this gameObj pos same as parent's it. default=null</param>
	//--------------------------------------------------------------
	public AvatarFrame CreateAvatarFrame(Transform parent, Transform child = null)
	{
		// A missing prefab makes InstantiateUI return null, which these factory methods do not
		// check.
		GameObject sampleObj = InstantiateUI("AvatarFrame", parent);
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			// The optional child acts as a placeholder: the new frame takes its local position,
			// and its UIWidget is switched off further down so only the frame shows.
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		AvatarFrame af = sampleObj.AddComponent<AvatarFrame>();

		af.FrameViewMode = AvatarFrame.ViewMode.normal_e;

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}

		return af;
	}
	
	public T CreateMonsterFrame<T>(Transform parent, Transform child = null) where T : MonsterFrame
	{
		GameObject sampleObj = InstantiateUI("MonsterFrame", parent);
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		T mf = sampleObj.AddComponent<T>();
		// The component is added at runtime, so CallInitialize is run straight after AddComponent
		// and before FrameViewMode is set.
		mf.CallInitialize();
		
		mf.FrameViewMode = MonsterFrame.ViewMode.normal_e;

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}

		return mf;
	}
	
	public HelperFrame CreateHelperFrame(Transform parent, Transform child = null)
	{
		GameObject sampleObj = InstantiateUI("Helper", parent);
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		HelperFrame hf = sampleObj.AddComponent<HelperFrame>();
		// Same placeholder pattern as CreateAvatarFrame, with an explicit initialize call after
		// the component is attached.
		hf.CallInitialize();

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}

		return hf;
	}

	public SkillDetailWindow CreateSkillDetail(Transform parent, Transform child = null)
	{
		GameObject sampleObj = InstantiateUI("SkillDetail", parent);
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		SkillDetailWindow detail = sampleObj.AddComponent<SkillDetailWindow>();
		detail.CallInitialize();

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}
		
		return detail;
	}
	
	public RaidBossInfomation CreateRaidBossInfo(string prefabName, Transform parent, Transform child = null)
	{
		// The prefab name is supplied by the caller, so several layouts can share the
		// RaidBossInfomation component.
		GameObject sampleObj = InstantiateUI(prefabName, parent);
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}
		
		// スクリプトをアタッチ
		RaidBossInfomation raidBossInfo = sampleObj.AddComponent<RaidBossInfomation>();
		raidBossInfo.CallInitialize();
		
		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}
		
		return raidBossInfo;
	}

	//--------------------------------------------------------------
	/// <summary>
	///ダイアログ用のAvatarFrameを取得する
	/// </summary>
	/// <param name="parent">Place where you want to put.</param>
	/// <param name="child">If exist, this gameObj pos same as parent's it. default=null</param>
	//--------------------------------------------------------------
	public AvatarFrame CreateAvatarFrameForDialog(Transform parent, Transform child = null)
	{
		// Loads a dialog-specific prefab and renames the instance to drop the "(Clone)" suffix
		// Unity would add.
		GameObject sampleObj = InstantiateUI("Dialoges/AvatarFrame4Dialog", parent);
		sampleObj.name = "AvatarFrame4Dialog";
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		AvatarFrame af = sampleObj.AddComponent<AvatarFrame>();

		af.FrameViewMode = AvatarFrame.ViewMode.normal_e;

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}
		
		return af;
	}

	//--------------------------------------------------------------
	/// <summary>
	/// ダイアログ用のMonsterFrameを取得する
	/// </summary>
	/// <param name="parent">Place where you want to put.</param>
	/// <param name="child">If exist, this gameObj pos same as parent's it. default=null</param>
	//--------------------------------------------------------------
	public MonsterFrame CreateMonsterFrameForDialog(Transform parent, Transform child = null)
	{
		// Reuses the ordinary MonsterFrame prefab and only renames it for the dialog case; unlike
		// CreateMonsterFrame, CallInitialize is not run here.
		GameObject sampleObj = InstantiateUI("MonsterFrame", parent);
		sampleObj.name = "MonsterFrame4Dialog";
		sampleObj.transform.localScale = Vector3.one;
		if(child != null)
		{
			sampleObj.transform.localPosition = child.localPosition;
		}
		else
		{
			sampleObj.transform.localPosition = Vector3.zero;
		}

		// スクリプトをアタッチ
		MonsterFrame mf = sampleObj.AddComponent<MonsterFrame>();
		
		mf.FrameViewMode = MonsterFrame.ViewMode.normal_e;

		if( child != null )
		{
			UIWidget sprComp = child.gameObject.GetComponent<UIWidget>();
			if( sprComp )
			{
				sprComp.enabled = false;
			}
		}

		// レイヤーの再設定
		if( (null != parent) && (null != parent.gameObject) )
		{
			// 子供たちすべてのレイヤーを設定する
			Transform[] children = VersionUtility.GetComponentsInChildren<Transform>(parent.gameObject);
			// Every descendant of parent, the new frame included, takes parent's layer, which
			// Unity cameras use in their culling masks.
			foreach(Transform child2 in children) {
				if( (null != child2.gameObject) ) {
					child2.gameObject.layer = parent.gameObject.layer;
				}
			}
		}

		return mf;
	}
	
	//--------------------------------------------------------------
	public GameObject InstantiateUI(string resId, Transform parent = null)
	{
		// A failed load is logged and returns null.
		GameObject res = resMng.CreateObject(UIRootPath, resId);
		
		if (null == res)
		{
			Debug.LogError("prefab `{0}` not found", resId);
			return null;
		}
		
		// 情報を保持
		Vector3 localPos	= res.transform.localPosition;
		Vector3 localScale	= res.transform.localScale;

		// A null parent attaches the object under uiSysRoot; the saved local values are restored
		// because reparenting keeps world coordinates.
		res.transform.parent = (parent == null) ? uiSysRoot.transform : parent;
		
		// 情報を戻す
		res.transform.localPosition	= localPos;
		res.transform.localScale	= localScale;
		
		return res;
	}
	
	//--------------------------------------------------------------
	public UnityEngine.Object LoadUI(string resId)
	{
		// Loads the asset without instantiating it.
		return resMng.LoadObject(UIRootPath, resId);
	}
	
	//--------------------------------------------------------------
	public void DestroyUI(GameObject menu)
	{
		GameObject.Destroy(menu);
	}

	//--------------------------------------------------------------
	public GameObject CreateObject(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		
		// A null parent defaults to uiSysRoot, and the child takes the parent's layer so the same
		// camera renders it.
		if(parent == null) parent = uiSysRoot;
		
		// レイヤー設定
		go.layer = parent.layer;				
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		
		return go;
	}

	//--------------------------------------------------------------
	/// <summary>
	/// Create basic elements of UI with specific type e.g.UISprite, UILabel
	/// </summary>
	/// <returns>オブジェクトとコンポーネント</returns>
	//--------------------------------------------------------------
	public T CreateNewUI<T>(string name, GameObject parent, UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft) where T : UIWidget
	{
		// NGUIオブジェクトを軸足を指定して作る。
		GameObject go = CreateObject(name, parent);
		// Builds a bare GameObject through CreateObject, adds the widget type T and sets its
		// pivot.
		T newUI = go.AddComponent<T>();
		newUI.pivot = pivot;
		return newUI;
	}

	//--------------------------------------------------------------
	// 汎用スクリプト 到着地 返却場所
	// ダイアログ　スプライトの座標は左上
	public T CreateSprite<T>(string name, GameObject parent, UIAtlas atlas, string sprname, Vector3 pos, UIWidget.Pivot pivot) where T : UISprite
	{
		// NGUIオブジェクトを軸足を指定して作り、メインスプライトを作成する。呼び出し側でGetComponentを行う用にする。
		T newComponent = this.CreateNewUI<T>(name, parent, pivot);
		
		UnityEngine.Transform ntransform = newComponent.gameObject.transform;
		
		// アトラスを取得して形を設定する
		newComponent.atlas = atlas;
		newComponent.spriteName = sprname;
		ntransform.localPosition = pos;
		
		// With a sprite named in the atlas, the transform scale becomes the sprite's pixel size:
		// an outer rect of 64×32 gives a scale of (64, 32, 1). An empty name or a null atlas keeps
		// scale 1.
		if(atlas != null && sprname.Equals(string.Empty) == false)
		{
			var sprite = atlas.GetSprite(sprname);
			if (sprite != null)
			{
				ntransform.localScale = new Vector3(sprite.outer.width, sprite.outer.height, 1.0f);
			}
		}
		
		return newComponent;
	}
	
	// スプライトの表示サイズ指定
	public T CreateSprite<T>(string name, GameObject parent, UIAtlas atlas, string sprname, Vector3 pos, Vector3 scale) where T : UISprite
	{
		T sprt = this.CreateSprite<T>(name, parent, atlas, sprname, pos, UIWidget.Pivot.TopLeft);
		// Calls the pivot overload with TopLeft, then overwrites the size derived from the sprite
		// with the caller's scale.
		sprt.gameObject.transform.localScale = scale;
		
		return sprt;
	}
	
	public T CreateSpriteCenter<T>(string name, GameObject parent, Vector3 pos) where T : UISprite
	{
		// Creates a centre-pivot sprite with no atlas or sprite assigned.
		T panel = this.CreateNewUI<T>(name, parent, UIWidget.Pivot.Center);
		
		return panel;
	}
	
	//--------------------------------------------------------------
	public UIPanel CreatePanel(string name, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		UIPanel panel = go.AddComponent<UIPanel>();
		
		// Unlike CreateObject, a null parent here means NGUITop, which is the same uiSysRoot
		// object.
		if(parent == null) parent = NGUITop;
		
		// レイヤー設定
		go.layer = parent.layer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		
		return panel;
	}
	
	//--------------------------------------------------------------
	public UILabel CreateLabel(string name, GameObject parent, Vector3 pos, string initialStr, UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft)
	{
		// Created with TopLeft and then given the requested pivot once text and font are set.
		UILabel label = this.CreateNewUI<UILabel>(name, parent, UIWidget.Pivot.TopLeft);
		
		UnityEngine.Transform lbl_transform = label.gameObject.transform;
		// The scale comes from the Normal font's size, so the label's on-screen size follows the
		// font setting, not the parent.
		Resource.Font.Info info = resMng.GetFont(Resource.Font.Type.Normal_e);
		
		label.font = info.font;
		label.text = initialStr;
		label.pivot = pivot;
		label.effectStyle = UILabel.Effect.Outline;
		label.effectColor = new Color(0, 0, 0, 1);
		lbl_transform.localPosition = pos;
		lbl_transform.localScale = info.size;
		
		return label;
	}

	//--------------------------------------------------------------
	public UILabel CreateLabel(GameObject target, string initialStr, UIWidget.Pivot pivot)
	{
		// Turns an existing object into an outlined label; its position is left unchanged, while
		// its scale is replaced by the font size.
		UILabel label = target.AddComponent<UILabel>();
		
		UnityEngine.Transform lbl_transform = target.transform;
		Resource.Font.Info info = resMng.GetFont(Resource.Font.Type.Normal_e);
		
		label.font = info.font;
		label.text = initialStr;
		label.pivot = pivot;
		
		label.effectStyle = UILabel.Effect.Outline;
		label.effectColor = new Color(0, 0, 0, 1);
		lbl_transform.localScale = info.size;
		
		return label;
	}
	
	//--------------------------------------------------------------
	// ボタンは左上基調
	public GameObject CreateButton(string name, GameObject parent, GameObject target, string methodName, UIAtlas atlas, string normalSpr, string pressedSpr, string disableSpr="")
	{
		GameObject res = CreateButtonBase(name, parent, atlas, normalSpr, pressedSpr, disableSpr, UIWidget.Pivot.TopLeft);

		// Scriptをつけて持ち回せるようにする。
		UIButtonMessage uiButtonMessage = res.AddComponent<UIButtonMessage>();
		// UIButtonMessage sends methodName to target when the button fires.
		uiButtonMessage.target = target;					// 渡された目標
		uiButtonMessage.functionName = methodName;			// そのメソッドを呼び出す
		
		return res;
	}

	//--------------------------------------------------------------
	// ボタンのベース部分を作成する。
	public GameObject CreateButtonBase( string name, GameObject parent,
	                                    UIAtlas atlas, string normalSpr, string pressedSpr, string disableSpr,
	                                    UIWidget.Pivot pivot )
	{
		if(parent == null)
		{
			// A null parent means uiSysRoot.
			parent = uiSysRoot;
		}
		
		// 本体GameObjにCollider付きでButtonスクリプトを付ける。Button用便利スクリプト名ImageButton
		GameObject res = CreateObject(name, parent);
		
		// タッチ判定の設定
		BoxCollider bc = res.AddComponent<BoxCollider>();
		// ImageButton swaps the Background sprite between normal, pressed and disabled names.
		ImageButton butSc = res.AddComponent<ImageButton>();
		
		//----ここから先アイコンのセットアップ
		// 絵はSpriteなのでここでコンポーネント作成
		UISprite spr = this.CreateNewUI<UISprite>("Background", res);
		GameObject sprGo = spr.gameObject;
		spr.pivot = pivot;
		spr.atlas = atlas;
		spr.spriteName = normalSpr;
		
		// ボタンに描画面との参照を渡す
		butSc.target = spr;

		// 状態変化データのセットアップ
		// Releaseは通常状態のスプライト Pressコリーダーにタッチしたとき
		butSc.normalSprite = normalSpr;
		butSc.pressedSprite = pressedSpr;
		butSc.disableSprite = disableSpr;
		
		// 透過しているところもコリーダーをつける
		bc.isTrigger = true;
		
		UIAtlas.Sprite atlasSpr = atlas.GetSprite(normalSpr);
		
		// Spriteの大きさ回 座標はそれに合わせる
		if(atlasSpr != null)
		{
			Rect		rt   = atlasSpr.outer;

			// Z scale 0 flattens the sprite; the collider reuses the same size as its box.
			sprGo.transform.localScale = new Vector3( rt.width, rt.height, 0.0f );
			
			// Every pivot other than Center is treated as top-left: a 100×40 sprite gives center
			// (50, -20, 0), so the box spans right and down from the origin.
			bc.center = pivot != UIWidget.Pivot.Center ? new Vector3( rt.width / 2.0f, -rt.height / 2.0f, 0.0f ) : Vector3.zero;
			bc.size   = sprGo.transform.localScale;
		}
		
		return res;
	}

	//--------------------------------------------------------------
	// UITableのポップアップリストもどきを作る。
	public GameObject CreatePopup(	string	name,
	                              GameObject	parent,
	                              GameObject	target,
	                              UIAtlas	atlas,
	                              string	spriteName,
	                              string	backgroundSprName,
	                              string	highlightSprName )
	{
		// 自分
		GameObject res = CreateObject( name, parent );

		// 背景 これで箱は作れる。
		this.CreateSprite<UISprite>( "Background", res, atlas, spriteName, new Vector3( 0.0f, 0.0f, 1.0f ), UIWidget.Pivot.TopLeft );

		// テキスト
		UILabel text = CreateLabel( "Text", res, Vector3.zero, string.Empty, UIWidget.Pivot.TopLeft );

		// 背景のスプライトを見えるようにしつつ後ろへやる ここで板が出来上がる
		UIPopupList ls	= res.AddComponent<UIPopupList>();
		ls.atlas			= atlas;
		ls.font				= resMng.GetFont(Resource.Font.Type.Normal_e).font;
		ls.textLabel		= text;
		ls.backgroundSprite	= backgroundSprName;
		ls.highlightSprite	= highlightSprName;

		// The collider takes the size of the main sprite, and AddBoxCollider offsets it for a
		// top-left origin.
		UIAtlas.Sprite atlasSpr = atlas.GetSprite( spriteName );
		// タッチ判定の設定
		AddBoxCollider( res, atlasSpr.outer.width, atlasSpr.outer.height );

		return res;
	}

	//--------------------------------------------------------------
	/// <summary>
	///  四角いコライダーを付ける
	/// </summary>
	//--------------------------------------------------------------
	public BoxCollider AddBoxCollider(GameObject target)
	{
		// Uses width 0.5 and height -0.5, so the overload below gives center (0.25, 0.25, 0) and
		// size (0.5, -0.5, 0).
		return AddBoxCollider(target, 0.5f, -0.5f );
	}

	//--------------------------------------------------------------
	public BoxCollider AddBoxCollider(GameObject target, float width, float height)
	{
		// タッチ判定の設定
		var bc = target.AddComponent<BoxCollider>();
		bc.isTrigger = true;
		
		// ボタンと同じサイズになる。
		bc.center  = new Vector3( width / 2.0f, -height / 2.0f, 0.0f);
		// For a top-left origin with y pointing down: width 80 and height 30 give center (40, -15,
		// 0).
		bc.size    = new Vector3( width, height, 0.0f);
		
		return bc;
	}

	/**************************/
	/*  プロパティ  */
	/**************************/
	public UIRoot UiRoot
	{
		get { return this.uiRoot; }
	}
	public GameObject UiSysRoot
	{
		get { return this.uiSysRoot; }
	}
	public GameObject NGUITop
	{
		// Same object as UiSysRoot; both names reach the panel created in Awake.
		get { return this.uiSysRoot; }
	}

	// UIマネージャのMainCamraを返します。 SCENEBASE:StartSequenceから呼び出される
	//--------------------------------------------------------------
	public UnityEngine.Camera UiMainCamera
	{
		get { return this.uiCamera; }
	}

	/*************************/
	/*  オーバーライド関数  */
	/*************************/
	// 初期化
	public override void Awake()
	{
		// 利用クラスのインスタンスを参照しておく
		_config    = AccessInstance<Configure>.access();
		// Screen dimensions for the scalable root and the fade plane come from the ScreenSetting
		// on the Configure object.
		ScreenSetting ss = _config.GetComponent<ScreenSetting>();
		resMng     = ResourceManager.GetInstance();

		// オブジェクトの取得
		uiRoot     = GameObject.Find(UIRootName).GetComponent<UIRoot>();
		// Absolute path lookup; the uiAnchor object must exist under UI_Root/Camera.
		uiAnchor   = uiRoot.transform.Find( "/UI_Root/Camera/Anchor" ).gameObject;
		uiScalable = uiRoot.gameObject.AddComponent<NGUIUtilScalableUIRoot>();		// オレオレシステム
		uiScalable.ScreenSize = ss.ScreenSize;
		// UI_Root survives scene loads, and uiSysRoot below it with it, so dialogs and fades
		// persist across scenes.
		UnityEngine.Object.DontDestroyOnLoad(uiRoot);

		// カメラをどんなシーンの時にも引継ぎ
		// UI用の画面情報抑制エリアを作成
		uiSysRoot = new GameObject("GUI Root");
		
		// コンテナを作成
		uiSysRoot.AddComponent<UIPanel>();
		
		// レイヤー準備
		uiSysRoot.layer = 8;
		
		// 親にする
		uiSysRoot.transform.parent = uiAnchor.transform;
		// Places the system root 300 units along z under the anchor; dialog, FadeMino and Loading
		// offsets are measured from here.
		uiSysRoot.transform.localPosition = new Vector3(0,0,300.0f);
		uiSysRoot.transform.localScale = Vector3.one;
		
		// ダイアログ初期化
		DialogContainer.Initialize();
		// Dialog patterns must be registered before CreateDialog can resolve any key.
		PrefabWindowBase.Initialize( this );

		// フェードリソース作成
		createFadeResource();

		// フェード作成
		Vector3 fadeScale = new Vector3(ss.designWidth / 2.0f + ss.outsideWidth, ss.iPhone5Height / 2.0f, 0.0f);
		// The quad spans -1 to 1, so the scale is a half-extent: a designWidth of 640 with
		// outsideWidth 0 gives 320 and covers 640 units across.
		GameObject go = CreateFade(NGUITop, new Color(0, 0, 0, 1), Vector3.zero, fadeScale);
		fader.plane  = go;
		fader.render = go.GetComponent<Renderer>();
		// Copies the black, fully opaque color set by CreateFade, so the first setFade without an
		// explicit start fades from alpha 1.
		fader.color  = fader.render.material.color;
		fader.srcAlpha = 1.0f;
		fader.dstAlpha = 0.0f;
		// The fade starts out finished and hidden, so Update ignores it until setFade is called.
		fader.progress = 1.0f;
		fader.procTime = 0.0f;
		fader.fadeTime = 0.0f;
		VersionUtility.SetActive(fader.plane, false);

		// FadeMinoオブジェクト作成
		{
			const float offsetZ = 10.0f;
			Vector3 localPos = Vector3.zero;
			// With zIndexDefault at 100, FadeMino sits at local z -90 and Loading at -95, while
			// each dialog is moved 100 along negative z from its own prefab position.
			localPos.z = -(DialogContainer.zIndexDefault - offsetZ);
			go = resMng.CreateObject(UIRootPath, "FadeMino");
			go.transform.parent = NGUITop.transform;
			go.transform.localPosition = localPos;
			go.transform.localScale = Vector3.one;
			fadeMino = go.AddComponent<FadeMino>();
			// Kept inactive here; it is not switched on anywhere in this class.
			VersionUtility.SetActive(go, false);
		}

		// LoadingUIオブジェクト作成
		{
			const float	offsetZ = 5.0f;
			
			Vector3 localPos;
			localPos.x = localPos.y = 0.0f;
			localPos.z = -(DialogContainer.zIndexDefault - offsetZ);

			go = resMng.CreateObject(UIRootPath, "Loading");
			go.transform.parent = NGUITop.transform;
			go.transform.localPosition = localPos;
			go.transform.localScale = Vector3.one;
			VersionUtility.SetActive(go, false);
			// Kept hidden until a FadeMino fade-out finishes; fade-in hides it again.
			loadingObject = go;
		}

		// UIカメラ参照作成
		go = GameObject.Find("UI_Root/Camera");
		// Each camera is optional; the fade and event methods check for null before using these
		// references.
		if(go)
		{
			uiCamera = go.GetComponent<UnityEngine.Camera>();
		}
		
	    go = GameObject.Find("UI_Root/BackCamera");
		if(go)
		{
			uiBackCamera = go.GetComponent<UnityEngine.Camera>();
		}
		
		go = GameObject.Find("UI_Root/FrontCamera");
		if(go)
		{
			uiFrontCamera = go.GetComponent<UnityEngine.Camera>();
			if(uiFrontCamera)
			{
				uiFrontCamera.backgroundColor = Color.black; //! フェード初期色
				// Black is the clear color that fadeOutFinishedDelegate uses later; starting with
				// Nothing leaves the front camera from clearing the view until then.
				uiFrontCamera.clearFlags = CameraClearFlags.Nothing;
			}
		}


	}

	// 更新
	public override void Update()
	{
		// フェード更新
		if( VersionUtility.IsActive(fader.plane) && fader.progress < 1.0f )
		{
			// Example: fading alpha from 0 to 1 over 0.5 seconds, after 0.25 seconds progress is
			// 0.5 and alpha is 0.5. Progress is capped at 1, so the lerp lands exactly on
			// dstAlpha.
			fader.procTime += Time.deltaTime;
			fader.progress = Mathf.Min(fader.procTime / fader.fadeTime, 1.0f);
			fader.color.a = Mathf.Lerp(fader.srcAlpha, fader.dstAlpha, fader.progress);
			fader.render.material.color = fader.color;
			// The plane is deactivated as soon as alpha reaches 0, which also stops further
			// updates to this fade.
			VersionUtility.SetActive(fader.plane, ( fader.color.a > 0.0f ) );
		}
		
		// Pruned every frame, so checkCancel never indexes a destroyed front dialog.
		this.dialogClean();

		this.checkCancel();
	}
	/// <summary>
	/// Read by fadeOutFinishedDelegate to decide whether the loading screen appears once a fade-out
	/// finishes.
	/// </summary>
	private bool _enableLoadingObject = true;

	// キャンセルボタン処理
	private void checkCancel()
	{
		// Unity maps the Android back key to KeyCode.Escape, so this handles both.
		if( !UnityEngine.Input.GetKeyUp( KeyCode.Escape ) )
		{
			return;
		}

		// While the message manager blocks input, the key is ignored.
		if( !UIMessageManager.GetInstance().IsEnabledInput )
		{
			return;
		}

		bool result = false;
		if( uiDlgList.Count == 0 )
		{
			// With no dialogs queued, UIMessageManager gets the key first; only when it declines
			// does the current scene receive DefaultCancel.
			if( UIMessageManager.CallCancel() )
			{
				//お問い合わせのスクリーンで押されました
				result = true;
			}
			else
			{
				// Dialogが出ていない時はSceneController経由でScene記載のキャンセル処理を呼び出す
				SceneController sceneController = this._config.GetComponent<SceneController>();
				if( sceneController != null )
				{
					SceneBase curScene = sceneController.CurrentScene;
					if( curScene != null )
					{
						// 見えているSceneへキャンセルイベントをポストする。
						curScene.DefaultCancel();
						result = true;
					}
				}
			}
		}
		else
		{
			// モーダルレスダイヤログを除き一番手前のDialogに対してキャンセルを通知する
			DialogBoxBase topDialog = this.uiDlgList[0];
			// With dialogs queued, only the front one is notified; those waiting behind it do not
			// see the key.
			topDialog.CallCancel();
			result = true;
		}

		// A handled cancel sets the global disable timer, so one press is not processed twice.
		if(result) { UIMessageManager.setGlobalDisableTimer(true); }
	}

	//--------------------------------------------------------------
	// 終了
	public override void Destruct()
	{
		// リソース破棄
		UnityEngine.Object.Destroy(fadeRes.material);
		// Both fade resources are destroyed here along with the plane; the FadeMino and Loading
		// objects sit under uiSysRoot, so destroying it removes them too.
		UnityEngine.Object.Destroy(fadeRes.mesh);
		UnityEngine.Object.Destroy(fader.plane);
		UnityEngine.Object.Destroy(uiSysRoot);
		
		// 参照を解除する
		uiRoot = null;
		uiSysRoot = null;
	}

	//--------------------------------------------------------------
	// フェードリソース作成
	private void createFadeResource()
	{
		// 平面メッシュ
		Mesh mesh = new Mesh();
		// Corners run clockwise from bottom left in the x-y plane.
		mesh.vertices = _fadeVertex;
		mesh.triangles = _fadeIndex;
		fadeRes.mesh = mesh;

		// マテリアル　画面を覆うマテリアル
		fadeRes.material = new Material(Shader.Find("Mobile/solmelix/UI/Fade"));
		// Black is only a default; CreateFade and the fader override the color on their own
		// material instances.
		fadeRes.material.color = Color.black;
	}

	//--------------------------------------------------------------
	private void dialogClean()
	{
		int i = 0;
		int cnt = this.uiDlgList.Count;
		for(int j=0;j<cnt;j++)
		{
			// Unity reports destroyed objects as equal to null, so this drops dialogs destroyed
			// elsewhere. Example: [A, null, B] becomes [A, B]; i advances only past entries that
			// are kept, while j runs the original count.
			if( this.uiDlgList[i] == null )
			{
				Debug.LogWarning("dialog index {0} remove", i);
				this.uiDlgList.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
	}

	public void SetEnableLoadingObject( bool enable )
	{
		// Takes effect at the next finished fade-out; a loading screen already showing is not
		// changed.
		_enableLoadingObject = enable;
	}

	public void SetBackCameraEventReceive( bool isenabled )
	{
		// Backカメラの参照がないならば受け付けない。
		if( uiBackCamera != null )
		{
            // Only the back camera's NGUI UICamera is changed, and nothing happens when it is
            // missing.
            UICamera backUiCam = uiBackCamera.gameObject.GetComponent<UICamera>();

            if (backUiCam != null)
            {
                // Backカメラがbackgroundを有効にしているならば、タップなどのイベントを受け取らないようにする。
                backUiCam.eventReceiverMask = (isenabled == false) ? 0 : (1 << 10);
            }
		}
	}
}
