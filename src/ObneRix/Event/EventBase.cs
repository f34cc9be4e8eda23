/*
 * Base class for event menu scenes, built on ModeQuestMenu. It forwards the sealed scene lifecycle
 * to overridable hooks and loads event, Raid and PvP UI prefabs. It slides list views in and out
 * and keeps a static cache of banner textures keyed by filename. It also saves and restores the
 * shared title bar through a static stack. Static fields (activeLV, activeBanner, bannerDic,
 * titleStack) are shared by every EventBase scene, so one scene's exit and the next one's entry
 * work on the same list view, banner and title state. Exit starts the slide-out and Bye holds the
 * scene until it ends; DestroyScene then pops the title bar this scene pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObneRix.Event
{
	public abstract class EventBase : ModeQuestMenu
	{
		/// <summary>
		/// Default depth returned by ListViewOffsetZ; list views are placed and eased at this z.
		/// </summary>
		protected const float LIST_POS_Z = 20f;
		protected const float BANNER_POS_Z = 30f;


		protected EventBase()
		{
		}

		/// <summary>
		/// Chooses the sign of the horizontal slide in easeInListView and easeOutListView; Exit
		/// switches to backward_e before sliding the list out.
		/// </summary>
		protected enum EaseDirection
		{
			forward_e,
			backward_e,
		};

		protected UnityEngine.Object listItemPrefab;

		protected EaseDirection easeDir;

		protected EventListViewBase sceneListView;

		protected Banner sceneBanner;

		/// <summary>
		/// List view currently on screen, shared across event scenes; easeInListView sets it and
		/// easeOutListView clears it.
		/// </summary>
		protected static ListViewBase activeLV = null;

		/// <summary>
		/// Banner currently shown, shared across scenes, so a new scene can slide the previous
		/// scene's banner away in showBanner.
		/// </summary>
		protected static Banner activeBanner = null;

		/// <summary>
		/// Banner cache keyed by filename; it outlives scenes, and DestroyBannerObject keeps the
		/// textures so getBanner can rebuild the objects later.
		/// </summary>
		protected static Dictionary<string, Banner> bannerDic = new Dictionary<string, Banner>();

		
		/// <summary>
		/// Saved title bar states, shared by all event scenes; each instance pushes at most one
		/// entry and pops it in DestroyScene.
		/// </summary>
		private static Stack<TitleStackInfo> titleStack = new Stack<TitleStackInfo>();

		/// <summary>
		/// Guards the one push per instance: pushTitleBar does nothing while it is true and
		/// popTitleBar does nothing while it is false.
		/// </summary>
		private bool isTitleBarPushed;

		// シーン挙動
		// - 基本的に継承先が一通り実装することを想定しているため、定義のみのbase関数はすべてprotected sealed宣言しない)
		protected virtual void eventEntryScene() {}
		/// <summary>
		/// EntryScene, StartScene, UpdateScene and DestroyScene are sealed below and forward to
		/// these hooks, so derived scenes work only through them.
		/// </summary>
		protected virtual void eventStartScene() {}
		protected virtual void eventUpdateScene() {}
		protected virtual void eventDestroyScene() {}

		/// <summary>
		/// サブシーンに対し、入場演出を与えて開始したい場合は、このデリゲートをオーバーライドする
		/// </summary>
		/// <param name='endScene'>
		/// 終了したサブ画面へのポインタ Null許容
		/// </param>
		/// <param name='result'>
		/// サブシーンから渡された終了結果パラメータ Null許容
		/// </param>
		/// <returns>
		/// クリアステートにしたい場合はtrueを、その他はfalseを返す
		/// </returns>
		protected virtual bool eventEndSubSceneNotify(SceneBase endScene, EndResult result) { return false; }

		// タイトルボタンの処理
		protected virtual bool titleButtonLeft()
		{
			return false;
		}

		protected virtual bool titleButtonRight()
		{
			return false;
		}

		protected virtual float ListViewOffsetZ
		{
			get { return LIST_POS_Z; }
		}

		// アプリ挙動
		public override bool Exit()
		{
			// Every ModeQuestMenu sub scene must agree to exit first; the first one returning
			// false stops the exit before any list or banner is touched.
			foreach (var scene in _subScenes)
			{
				var eqMenu = scene as ModeQuestMenu;
				if (eqMenu != null)
				{
					if (eqMenu.Exit() == false) return false;
				}
			}

			if (activeLV != null)
			{
				easeDir = EaseDirection.backward_e;
				var exitingLV = activeLV;
				easeOutListView(exitingLV);
				activeLV = exitingLV;
			}

			// Hides this scene's banner and disables all input, so nothing can be tapped while the
			// list slides away.
			showBanner(false);

			allUIEnabled(false);

			return true;
		}

		public override bool Bye()
		{
			foreach (var scene in _subScenes)
			{
				var eqMenu = scene as ModeQuestMenu;
				if (eqMenu != null)
				{
					if (eqMenu.Bye() == false) return false;
				}
			}

			// Holds the scene while the list restored by Exit is still sliding out.
			if (activeLV != null && activeLV.IsTweening) return false;

			return true;
		}

		protected sealed override void EntryScene()
		{
			eventEntryScene();
		}

		protected sealed override void StartScene()
		{
			eventStartScene();
		}

		protected sealed override void UpdateScene()
		{
			eventUpdateScene();
		}

		protected sealed override void DestroyScene()
		{
			eventDestroyScene();

			// Restores the title bar state that enterTitleBar saved, after the derived hook has
			// run.
			popTitleBar();

			listItemPrefab = null;
		}

		/// <summary>
		/// 画面の表示域の上端を返す
		/// </summary>
		/// <value>
		/// The top.
		/// </value>
		protected float EventAreaTop
		{
			get
			{
				// Returns the banner's y minus its height when there is a banner: top=480, banner
				// at y=450, height 100 gives offset 30 and top = 480 - 130 = 350.
				var top = commonView.GameAreaTop;
				if (sceneBanner != null)
				{
					var ly = sceneBanner.transform.localPosition.y;
					var offset = top - ly;
					top -= offset + sceneBanner.size.y;
				}

				return top;
			}
		}

		/// <summary>
		/// 画面の表示域の高さを返す
		/// </summary>
		/// <value>
		/// The height.
		/// </value>
		protected float EventAreaHeight
		{
			get
			{
				var height = commonView.GameAreaSize.y;
				if (sceneBanner != null)
				{
					height -= sceneBanner.size.y;
				}
				return height;
			}
		}
		/// <summary>
		/// シーンごとのタイトルバーを一行で登録設定する
		/// </summary>
		/// <param name="titleSprite"></param>
		/// <param name="isLeftVisible"></param>
		/// <param name="isRightVisible"></param>
		/// <param name="clickDelegate"></param>
		protected void enterTitleBar(string titleSprite, bool isLeftVisible, bool isRightVisible, MenuTitleBar.OnClick clickDelegate = null)
		{
			// pushTitleBar saves the current title bar before initTitleBar overwrites it; without
			// the push DestroyScene would have nothing to pop.
			pushTitleBar();
			isTitleBarPushed = true;
			if (clickDelegate == null)
			{
				// With no delegate given, clicks go to titleButtonDelegate, which calls
				// titleButtonLeft or titleButtonRight.
				clickDelegate = titleButtonDelegate;
			}
			initTitleBar(titleSprite, clickDelegate, isLeftVisible, isRightVisible);
		}

		/// <summary>
		/// pathのprefabを読み込む
		/// </summary>
		/// <param name='path'>
		/// パス.
		/// </param>
		protected UnityEngine.Object loadEventPrefab(string path)
		{
			var prefab = _guiMng.LoadUI(path);
			if (null == prefab)
			{
				Debug.LogError("loadEventPrefab:{0} is not found", path);
			}
			return prefab;
		}

		/// <summary>
		/// pathのprefabを読み込み、UIRootの下にアタッチする
		/// </summary>
		/// <returns>
		/// The event UI.
		/// </returns>
		/// <param name='path'>
		/// パス
		/// </param>
		/// <param name="parent"></param>
		protected UnityEngine.GameObject loadEventUI(string path, UnityEngine.GameObject parent = null)
		{
			var uio = loadUI(path);
			if (null == uio)
			{
				Debug.LogError("loadEventUI:{0} is not found", path);
			}
			else
			{
				if (!string.IsNullOrEmpty(path))
				{
					// The object is named after the last path segment, e.g. "a/b/Header" becomes
					// "Header"; setTweenController later looks up tweens by this name.
					var items = path.Split('/');
					if (items != null && 0 < items.Length)
					{
						uio.name = items[items.Length - 1];
					}
				}

				if (parent != null)
				{
					var trans = uio.transform;
					// Setting transform.parent keeps the world transform in Unity, so local scale
					// and position are saved first and written back to keep the prefab's own
					// values under the new parent.
					var scale = trans.localScale;
					var pos = trans.localPosition;
					trans.parent = parent.transform;
					trans.localScale = scale;
					trans.localPosition = pos;
				}
			}
			return uio;
		}

		/// <summary>
		/// Raid用のprefabを読み込む
		/// </summary>
		/// <returns>
		/// The prefab.
		/// </returns>
		/// <param name="prefabName"></param>
		protected UnityEngine.Object loadRaidPrefab(string prefabName)
		{
			return loadEventPrefab(Raid.GetGUIPath(prefabName));
		}

		/// <summary>
		/// pathのprefabを読み込み、UIRootの下にアタッチする
		/// </summary>
		/// <returns>
		/// The event UI.
		/// </returns>
		/// <param name="prefabName"></param>
		/// <param name="parent"></param>
		protected GameObject loadRaidUI(string prefabName, GameObject parent = null)
		{
			return loadEventUI(Raid.GetGUIPath(prefabName), parent);
		}

		/// <summary>
		/// PvP用のprefabを読み込む
		/// </summary>
		/// <returns>
		/// The prefab.
		/// </returns>
		/// <param name="prefabName"></param>
		protected UnityEngine.Object loadPvPPrefab(string prefabName)
		{
			return loadEventPrefab(PvP.GetGUIPath(prefabName));
		}

		/// <summary>
		/// pathのprefabを読み込み、UIRootの下にアタッチする
		/// </summary>
		/// <returns>
		/// The event UI.
		/// </returns>
		/// <param name="prefabName"></param>
		/// <param name="parent"></param>
		protected GameObject loadPvPUI(string prefabName, GameObject parent = null)
		{
			return loadEventUI(PvP.GetGUIPath(prefabName), parent);
		}

		
		/// <summary>
		/// 履歴ボタンを作成する
		/// </summary>
		/// <returns>
		/// The history button.
		/// </returns>
		protected Button createHistoryButton(UIMessage.EventHandler onClickDelegate)
		{
			var path = EventPrefab.GetHistoryButton();
			// The prefab must have a child named "Label"; its UILabel is returned with the object
			// so callers can change the text.
			GameObject go = loadEventUI(path);
			var tn = go.transform.Find("Label");
			var label = tn.GetComponent<UILabel>();

			var button = new Button();
			button.go = go;
			button.label = label;

			setEventHandler(go, onClickDelegate);

			return button;
		}

		protected void setEventHandler(GameObject go, UIMessage.EventHandler onClickDelegate)
		{
			if (go != null)
			{
				// Adds the ImageButton message component before registering the click handler and
				// enabling events; a null object is ignored.
				createButtonMessage<ImageButton>(go);
				setEventHandler(go, UIMessage.Event.OnClick, onClickDelegate);
				enabledEvent(go);
			}
		}

		protected void allUIEnabled(bool sw)
		{
			// Each input root in _messRoot is toggled, including list view roots added by
			// initListView.
			foreach (var val in _messRoot.Values)
			{
				val.IsEnabled = sw;
			}

			mainMenu.ButtonEnabled = sw;
			userStatus.AvatarEnabled = sw;
			// Only visible title bar buttons are toggled, so hidden ones are not given an enabled
			// state.
			if (titleBar.IsButtonVisible(MenuTitleBar.Button.left_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
			}
			if (titleBar.IsButtonVisible(MenuTitleBar.Button.right_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, sw);
			}
		}

		/// <summary>
		/// サブシーン用ユーティリティ
		/// </summary>
		/// <returns>
		/// The friend data info.
		/// </returns>
		/// <param name="leader">
		/// Leader.
		/// </param>
		/// <param name="nickname">
		/// ニックネーム
		/// </param>
		/// <param name="avatarId">
		/// アバタID
		/// </param>
		/// <param name="level">
		/// レベル
		/// </param>
		protected FriendData.Info createFriendDataInfo(UserMonsterData.Info leader, string nickname, int avatarId, int level)
		{
			FriendData.Info info = new FriendData.Info();
			FriendData.MonsterInfo mi = new FriendData.MonsterInfo();
			UserMonsterData.Info li = leader;
			// Copies the leader's fields with casts to the types FriendData.MonsterInfo uses, then
			// passes the result to UserMonsterData.InitMonsterInfo before it is attached.
			mi.monsterId = (int)li.monsterId;
			mi.level = (uint)li.level;
			mi.exp = (uint)li.exp;
			mi.skillIdLeader = li.skillIdLeader;
			mi.skillIdUse = li.SkillUseID;
			mi.skillLvUse = (int)li.skillLvUse;
			UserMonsterData.InitMonsterInfo(mi);
			info.nickname = nickname;
			info.avatarId = avatarId;
			info.level = (uint)level;
			info.leader = mi;

			return info;
		}

		protected void showEndEventDialog(EndCheckReason reason, DialogBoxBase.OnFinish finishDelegate)
		{
			string key = null;
			// Only timeout_e and finished_e map to a message key; any other reason leaves key null
			// and shows no dialog.
			switch (reason)
			{
			case EndCheckReason.timeout_e:
				key = "errMsgTimeoutEndBattle";
				break;
			case EndCheckReason.finished_e:
				key = "errBattleAlreadyFin";
				break;
			}

			if (key != null)
			{
				sceneDialogBox(key, finishDelegate);
			}
		}

		protected GameObject showFriendInformation(FriendData.Info finfo, Vector3 toPos)
		{
			GameObject go = createFriendInformation(finfo);
			if (null == go)
			{
				return null;
			}

			TweenController tc = go.GetComponent<TweenController>();
			if (null != tc)
			{
				// Only the tween named "FriendDetail" gets the target position; the tween is
				// started whether or not it was found.
				var tp = tc.GetTweener<TweenPosition>("FriendDetail");
				if (tp != null)
				{
					tp.to = toPos;
				}
				tc.StartTween(0);
			}
			return go;
		}

		protected void setTweenController(GameObject go, Vector3 fromPos, Vector3 toPos, bool forward, UITweener.OnFinished onFinished = null)
		{
			if (null == go)
			{
				return;
			}

			TweenController tc = go.GetComponent<TweenController>();
			if (null != tc)
			{
				// The tween is looked up by the object's own name, so it must match the name given
				// in loadEventUI.
				var tp = tc.GetTweener<TweenPosition>(go.name);
				if (tp != null)
				{
					tp.onFinished = onFinished;
					tp.from = fromPos;
					tp.to = toPos;
					tp.Play(forward);
				}
			}
		}

		protected GameObject createFriendInformation(FriendData.Info finfo)
		{
			// Builds the friend panel from the "FriendDetail" prefab, which needs children
			// "avatar", "monster_detail", "left_button" and "right_button"; the optional "detail"
			// child under monster_detail is hidden.
			GameObject go = loadUI("FriendDetail");
			var child = go.transform;

			child = go.transform.Find("avatar");
			FriendAvatarDetailWindow favatar = child.gameObject.AddComponent<FriendAvatarDetailWindow>();
			favatar.Info = finfo;

			{
				FriendMonsterDetailWindow fmonster;
				child = go.transform.Find("monster_detail");
				fmonster = child.gameObject.AddComponent<FriendMonsterDetailWindow>();
				fmonster.Info = finfo;
				fmonster.IsIconActiveButton = false;
				var contents = child.Find("detail");
				if (contents)
				{
					VersionUtility.SetActive(contents.gameObject, false);
				}
			}

			{
				child = go.transform.Find("left_button");
				VersionUtility.SetActive(child.gameObject, false);

				child = go.transform.Find("right_button");
				VersionUtility.SetActive(child.gameObject, false);
			}

			// Adds the TweenController that showFriendInformation looks up to slide the panel in.
			go.AddComponent<TweenController>();

			return go;
		}

		public static void CleanupBanner()
		{
			// Destroys textures as well as objects and empties the cache, so every banner must be
			// fetched again afterwards.
			foreach (var info in bannerDic.Values)
			{
				if (info.texture != null)
				{
					Texture2D.Destroy(info.texture);
				}
				info.Destroy();
			}

			activeBanner = null;

			bannerDic.Clear();
		}

		/// <summary>
		/// バナーオブジェクトだけ破棄する
		/// </summary>
		protected static void DestroyBannerObject()
		{
			// Only the GameObjects are destroyed; Banner.Destroy keeps the texture, so getBanner
			// can rebuild the banner from the cache.
			foreach (var info in bannerDic.Values)
			{
				info.Destroy();
			}
		}

		protected Banner getBannerHandler(EndResult result)
		{
			var req = result as GetBanner.Result;
			Banner banner = null;

			// Only a GetBanner.Result with EndCode 0 yields a banner; a cached entry is preferred
			// over building one from the new texture.
			if (req != null && req.EndCode == 0)
			{
				banner = getBanner(req.Filename);
				if (banner == null)
				{
					banner = entryBanner(req.Filename, req.Texture);
				}
			}
			return banner;
		}
		
		protected static Banner entryBanner(string filename, Texture2D image)
		{
			Banner info;
			// An existing entry for the filename is returned as it is; the new image is used only
			// when the name is not cached.
			if (!bannerDic.TryGetValue(filename, out info))
			{
				info = createBanner(filename, image);
			}
			bannerDic[filename] = info;

			return info;
		}

		protected static Banner createBanner(string bannerName, Texture2D image)
		{
			var go = _guiMng.CreateObject(bannerName, _uiSysRoot);

			var w = go.AddComponent<UITexture>();

			Banner info = new Banner();
			var trans = go.transform;
			
			// The layer number is fixed here; the object also gets the top pivot and the
			// transparent unlit shader so it hangs down from its position.
			go.layer = 8;
			w.mainTexture = image;
			w.pivot = UIWidget.Pivot.Top;
			w.enabled = true;

			info.go = go;
			info.transform = go.transform;
			info.texture = image;
			info.image = w;
			info.image.shader = Shader.Find("Unlit/Transparent Colored");
			// The texture's pixel size becomes the transform scale, so a 640x100 texture is scaled
			// to (640, 100, 1).
			info.size.Set(image.width, image.height, 1);
			// Starts one banner height above the visible top, the same y tweenBanner uses for
			// hiding, so the first showBanner slides it down into view.
			trans.localPosition = new Vector3(0f, commonView.GameAreaTop + info.size.y, -30);
			trans.localScale = info.size;

			return info;
		}

		protected static Banner getBanner(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return null;
			}

			Banner info;
			if (!bannerDic.TryGetValue(filename, out info))
			{
				return null;
			}

			// シーン遷移によりオブジェクトだけ破棄されている場合
			if (info.go == null || info.image == null)
			{
				if (info.texture == null)
				{
					bannerDic.Remove(filename);
					return null;
				}

				info = createBanner(filename, info.texture);
				bannerDic[filename] = info;
			}

			return info;
		}

		protected void setBanner(Banner banner)
		{
			if (banner != null && banner.image != null)
			{
				banner.image.enabled = true;
			}

			// Passing null slides the previous banner away and clears activeBanner; either way the
			// list view is resized to fit the new banner or its absence.
			if (banner == null)
			{
				// 無い場合は非表示にする
				tweenBanner(activeBanner, false);

				activeBanner = null;
			}

			sceneBanner = banner;
			adjustListViewWithBanner(sceneListView, sceneBanner);
		}

		protected void showBanner(bool isShow)
		{
			// 空の場合も、一つ前のバナーを隠して新しいバナーを出す演出を行う
			if (isShow)
			{
				// When a different banner was active, it is slid away before this scene's banner
				// takes its place.
				if (activeBanner != null && sceneBanner != activeBanner)
				{
					tweenBanner(activeBanner, false);
				}
				activeBanner = sceneBanner;
			}
			else
			{
				// Hiding clears activeBanner only when it is this scene's banner, so another
				// scene's active banner is left as it is.
				if (sceneBanner == activeBanner)
				{
					activeBanner = null;
				}
			}

			tweenBanner(sceneBanner, isShow);
		}

		protected void tweenBanner(Banner banner, bool isShow)
		{
			Vector3 pos = Vector3.zero;
			// Shown position is the game area top at z -30; hiding adds the banner height to y and
			// 10 to z, e.g. height 100 with top 480 tweens to (0, 580, -20) over 0.25 seconds.
			pos.Set(0f, commonView.GameAreaTop, -30f);
			if (banner != null && banner.image != null)
			{
				if (!isShow)
				{
					pos.y += banner.size.y;
					pos.z += 10f;
				}
				TweenPosition.Begin(banner.go, 0.25f, pos);
			}
		}

		protected void hideBanner(bool isHide)
		{
			// Toggles visibility of every cached banner, not just this scene's, without moving
			// them.
			foreach (var banner in bannerDic.Values)
			{
				if (banner != null && banner.image != null)
				{
					banner.image.enabled = !isHide;
				}
			}
		}

		protected class Button
		{
			public GameObject go;
			public UILabel label;
		}

		protected class Banner
		{
			public GameObject go;
			public Transform transform;
			public UITexture image;
			public Texture2D texture;
			public Vector3 size = Vector3.zero;

			/// <summary>
			/// Keeps texture so the banner can be rebuilt; resets size to zero and clears image,
			/// which getBanner checks for.
			/// </summary>
			public void Destroy()
			{
				if (null != go)
				{
					UnityEngine.Object.Destroy(go);
				}
				image = null;
				size = Vector3.zero;
			}
		}
		protected delegate bool JudgeDelegate<TInfo>(TInfo info);

		protected delegate void MakeDelegate<TItem, TInfo>(TItem item, TInfo info);

		protected T initListView<T>() where T : EventListViewBase
		{
			// The list is created disabled, with dragging off, until makeListWithArray fills it
			// and turns both on.
			T listView = createListView<T>(ListViewOffsetZ);
			sceneListView = listView;
			listView.enabled = false;
			listView.DragPanel.enabled = false;
			listView.createMarginTop<MarginListItem>("Top");
			listView.createMarginBottom<MarginListItem>("Bottom");
			// The list's input root joins the scene's roots, so allUIEnabled turns it on again after a handled tap.
			_messRoot.Add(listView.listTransform.name, listView.EventRoot);
		
			// デフォルトのGameObjectはスクロールバーが初期化されていないので調整する
			UIScrollBar sb = listView.ScrollBar;
			if (sb && sb.background)
			{
				var scale = sb.background.transform.localScale;
				var pos = sb.transform.localPosition;
				// The scrollbar background is shortened by 128 and the bar moved down by half
				// that, 64.
				scale.y -= 128f;
				pos.y -= 64f;
				sb.background.transform.localScale = scale;
				sb.transform.localPosition = pos;
			}
			
			return listView;
		}

		protected void adjustListViewWithBanner(EventListViewBase listView, Banner banner)
		{
			// A missing banner counts as zero height, so the list gets the full game area.
			adjustListViewRange(listView, (banner == null) ? 0 : banner.size.y);
		}

		protected void adjustListViewRange(EventListViewBase listView, float offset)
		{
			if (listView != null)
			{
				var top = commonView.GameAreaTop;
				// The current offset is measured from BasePosition, so calling again with the same
				// offset changes nothing.
				var oldOffset = top - listView.BasePosition.y;
				var diff = offset - oldOffset;
				if (Mathf.Abs(diff) > 0f)
				{
					var areaHeight = commonView.GameAreaSize.y;

					var pos = listView.Position;
					var clip = listView.ClipRange;
					// Example: area top 400, BasePosition.y 400, a banner of height 100 with area
					// height 800 gives diff 100; the list moves down 100, clip height becomes 700,
					// clip y is (700-2)*-0.5 = -349 and TweenOffset is (0,-100,0).
					pos.y -= diff;
					clip.w = areaHeight - offset;
					clip.y = (clip.w - 2f) * -0.5f;
					listView.Position = pos;
					listView.ClipRange = clip;

					pos.Set(0f, -offset, 0f);
					listView.TweenOffset = pos;
				}
			}
		}
		
		protected void makeListWithArray<TItem, TInfo>(EventListViewBase listView, TInfo [] array, JudgeDelegate<TInfo> judge)
			where TItem : EventListItemInfoBase<TInfo>, new()
			where TInfo : class, new()
		{
			listView.removeAll();

			if (array != null)
			{
				foreach (TInfo info in array)
				{
					// judge filters each element; it is only called when the array is not null.
					if (judge(info) == false) continue;
					
					var item = listView.createItemInfo<TItem>(string.Empty);
					item.ItemInfo = info;
				}
			}
			listView.execSort();
			listView.repositionItem();

			listView.enabled = true;
			listView.DragPanel.enabled = true;
		}

		protected void easeInListView(ListViewBase listView, float posY)
		{
			Vector2 viewSize = (Vector2)commonView.GameAreaSize;

			listView.DragPanel.UpdateScrollbars(true);
			listView.DragPanel.RestrictWithinBounds(true);

			Vector3 to;
			Vector3 offset;
			if (easeDir == EaseDirection.forward_e)
			{
				to = new Vector3(viewSize.x, posY, ListViewOffsetZ);
				// In both directions the start point is x 0 at the same y and z, while the end
				// point is one view width to the right (forward) or left (backward).
				offset = to + new Vector3(-viewSize.x, 0, 0);
			}
			else
			{
				to = new Vector3(-viewSize.x, posY, ListViewOffsetZ);
				offset = to + new Vector3(viewSize.x, 0, 0);
			}
			mainMenu.ButtonEnabled = true;
			userStatus.AvatarEnabled = true;
			// Ease time is scaled by FPS/60, e.g. _easeTime 10 at 30 FPS gives 5.
			listView.easeIn(to, offset, _easeTime * (_config.FPS / 60.0f));

			activeLV = listView;
		}

		protected void easeInListView(ListViewBase listView)
		{
			Vector2 viewSize = (Vector2)commonView.GameAreaSize;

			listView.DragPanel.UpdateScrollbars(true);
			listView.DragPanel.RestrictWithinBounds(true);

			Vector3 to;
			Vector3 offset;
			if (easeDir == EaseDirection.forward_e)
			{
				to = new Vector3(viewSize.x, listView.Position.y, ListViewOffsetZ);
				offset = to + new Vector3(-viewSize.x, 0, 0);
			}
			else
			{
				to = new Vector3(-viewSize.x, listView.Position.y, ListViewOffsetZ);
				offset = to + new Vector3(viewSize.x, 0, 0);
			}

			// This overload keeps the list's current y and takes the clip range from its panel
			// before easing.
			listView.ClipRange = listView.Panel.clipRange;

			mainMenu.ButtonEnabled = true;
			userStatus.AvatarEnabled = true;
			listView.easeIn(to, offset, _easeTime * (_config.FPS / 60.0f));

			activeLV = listView;
		}

		protected void easeOutListView(ListViewBase listView)
		{
			if (null == listView || null == listView.listTransform)
			{
				return;
			}

			Vector2 viewSize = (Vector2)commonView.GameAreaSize;
			Vector3 from = listView.listTransform.localPosition;
			Vector3 goal;
			if (easeDir == EaseDirection.forward_e)
			{
				// Forward sends the list one view width to the left, backward one width to the
				// right, keeping its current y.
				goal = new Vector3(-viewSize.x, from.y, ListViewOffsetZ);
			}
			else
			{
				goal = new Vector3(viewSize.x, from.y, ListViewOffsetZ);
			}

			// Menu buttons and avatar stay disabled until the next easeInListView turns them back
			// on.
			mainMenu.ButtonEnabled = false;
			userStatus.AvatarEnabled = false;
			listView.easeOut(goal, _easeTime * (_config.FPS / 60.0f));
			// activeLV is cleared right away; Exit sets it back, so Bye waits for the slide-out.
			activeLV = null;
		}

		protected void adjustListViewScrollBar(ListViewBase listView, float scaleY = 1.0f)
		{
			if (listView != null)
			{
				UIScrollBar sb = listView.ScrollBar;
				if (sb && sb.background)
				{
					Vector3 sp = sb.transform.localPosition;
					Vector3 ss = sb.background.transform.localScale;

					var addY = (sceneBanner == null) ? 0 : sceneBanner.size.y;
					// Example: MarginTopPos 10 gives marginTop 42; with banner height 100, list y
					// 300 and clip height 700 the bar sits at 158 and its background height is
					// (700-42-32)*scaleY = 626*scaleY.
					var marginTop = listView.MarginTopPos + 64f/2f;
					
					sp.y = listView.Position.y - addY - marginTop;
					ss.y = (listView.ClipRange.w - marginTop - 32f) * scaleY;
					sb.background.transform.localScale = ss;
					sb.transform.localPosition = sp;
				}
			}
		}

		protected virtual bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
		{
			var isHandled = false;

			// Button values other than left_e and right_e are not handled and return false.
			switch (buttonSide)
			{
			case MenuTitleBar.Button.left_e:
				isHandled = titleButtonLeft();
				break;
			case MenuTitleBar.Button.right_e:
				isHandled = titleButtonRight();
				break;
			}

			return isHandled;
		}

		protected void pushTitleBar()
		{
			TitleStackInfo titleInfo = new TitleStackInfo();

			// Returns without saving when there is no title bar or this instance already pushed,
			// so one instance never stacks two entries.
			if (null == titleBar || isTitleBarPushed)
			{
				return;
			}

			titleInfo.titleName = titleBar.Title;
			titleInfo.isAnimated = titleBar.ButtonAnimationEnabled;

			TitleButtonInfo buttonInfo = new TitleButtonInfo();

			buttonInfo.kind = titleBar.GetButtonStringKind(MenuTitleBar.Button.left_e);
			buttonInfo.isVisible = titleBar.IsButtonVisible(MenuTitleBar.Button.left_e);
			buttonInfo.isEnabled = titleBar.IsButtonEnable(MenuTitleBar.Button.left_e);
			titleInfo.leftButton = buttonInfo;

			buttonInfo = new TitleButtonInfo();
			buttonInfo.kind = titleBar.GetButtonStringKind(MenuTitleBar.Button.right_e);
			buttonInfo.isVisible = titleBar.IsButtonVisible(MenuTitleBar.Button.right_e);
			buttonInfo.isEnabled = titleBar.IsButtonEnable(MenuTitleBar.Button.right_e);
			titleInfo.rightButton = buttonInfo;

			titleInfo.clickHandler = titleBar.OnClickHandler;

			// Saves title, both buttons' kind, visibility and enabled state, the click handler and
			// animation flag, so popTitleBar can restore each of them.
			titleStack.Push(titleInfo);

			isTitleBarPushed = true;
		}

		protected void popTitleBar()
		{
			// Only the instance that pushed pops, and only when the stack is not empty, so a scene
			// cannot remove another scene's saved state.
			if (null == titleBar || 0 >= titleStack.Count || !isTitleBarPushed)
			{
				return;
			}

			TitleStackInfo titleInfo = titleStack.Pop();

			isTitleBarPushed = false;

			titleBar.Title = titleInfo.titleName;
			TitleButtonInfo buttonInfo = titleInfo.leftButton;
			titleBar.SetButtonString(MenuTitleBar.Button.left_e, buttonInfo.kind);
			titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, buttonInfo.isVisible);
			titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, buttonInfo.isEnabled);

			buttonInfo = titleInfo.rightButton;
			titleBar.SetButtonString(MenuTitleBar.Button.right_e, buttonInfo.kind);
			titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, buttonInfo.isVisible);
			titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, buttonInfo.isEnabled);

			titleBar.OnClickHandler = titleInfo.clickHandler;

			titleBar.ButtonAnimationEnabled = titleInfo.isAnimated;
		}

		private class TitleStackInfo
		{
			public string			titleName;
			public bool				isAnimated;
			public TitleButtonInfo	leftButton;
			public TitleButtonInfo	rightButton;
			public MenuTitleBar.OnClick	clickHandler;
		}

		private class TitleButtonInfo
		{
			public MenuTitleBar.Kind kind;
			public bool isVisible;
			public bool isEnabled;
		}
	}
}
