/*
 * Shared base for raid menu scenes: it loads raid UI prefabs, builds the boss, participant,
 * history and ranking list views, slides lists in and out sideways, and raises or lowers a banner
 * above them. Banners are cached in a static dictionary keyed by filename and live across scene
 * instances, along with the static activeLV and activeBanner, so one scene sees what the previous
 * scene left on screen. Each make*List call filters an array through a judge delegate in
 * makeListWithArray, then fills rows through a factory that wires the virtual select hooks
 * subclasses override. Banner height feeds adjustListViewRange, so the list's clip area shrinks by
 * that height. Exit asks sub-scenes first, then starts the slide-out, and Bye waits for that tween
 * to finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix.Event;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest
{
	public abstract class RaidBase : ModeQuestMenu
	{
		////////////////////////////////////////////////////////
		// Define
		#region enum
		protected enum EaseDirection
		{
			/// <summary>
			/// In forward_e a list eases in from x = +width to 0 and eases out to -width;
			/// backward_e mirrors both moves.
			/// </summary>
			forward_e		= 0,
			backward_e		,
		}

		/// <summary>
		/// Result of checkSelectRaidBoss; none_e means the boss can still be chosen, and
		/// showEndRaidDialog maps the other two values to message keys.
		/// </summary>
		protected enum EndCheckReason
		{
			none_e			= 0,
			timeout_e		,
			finished_e		,
		}
		#endregion
		#region class
		/// <summary>
		/// One cached banner: its GameObject, the UITexture drawing it, the source texture and its
		/// pixel size, which is also used as the object's scale.
		/// </summary>
		protected class Banner
		{
			public UnityEngine.GameObject	go		 = null;
			public Transform				transform= null;
			public UITexture				image	 = null;
			public Texture2D				texture	 = null;
			public Vector3					size	 = Vector3.zero;
			/// <summary>
			/// Keeps the texture and sets image to null, so a later getBanner call sees image ==
			/// null and rebuilds the object from the kept texture.
			/// </summary>
			public void Destroy()
			{
				if( null != go ) {
					GameObject.Destroy( go );
				}
				image = null;
				size = Vector3.zero;
			}
		}

		protected class Button
		{
			public UnityEngine.GameObject	go	 = null;
			public UILabel					label= null;
		}
		#endregion

		#region delegate
		/// <summary>
		/// Filter used by makeListWithArray: an element is added to the list only when this returns
		/// true.
		/// </summary>
		protected delegate bool JudgeDelegate< TInfo >( TInfo info );
		protected delegate void MakeDelegate< TItem, TInfo >( TItem item, TInfo info );
		#endregion



		////////////////////////////////////////////////////////
		// Constant
		protected const float LIST_POS_Z = 20f;
		/// <summary>
		/// Banners sit at z = -BANNER_POS_Z, list views at LIST_POS_Z.
		/// </summary>
		protected const float BANNER_POS_Z = 30f;
		protected const string BANNER_PATH = "/raid";

		////////////////////////////////////////////////////////
		// Variable
		protected EaseDirection		easeDir			= EaseDirection.forward_e;
		/// <summary>
		/// Prefab passed to createItem by each of the three row factories.
		/// </summary>
		protected UnityEngine.Object	listItemPrefab	= null;
		protected RaidListViewBase	sceneListView	= null;
		protected Banner			sceneBanner		= null;
		/// <summary>
		/// The list view currently on screen: set by easeInListView, cleared by easeOutListView and
		/// Bye, and kept through Exit so that Bye can poll its tween.
		/// </summary>
		protected static ListViewBase activeLV		= null;
		/// <summary>
		/// The banner currently raised, shared across scenes; showBanner and setBanner lower it
		/// when another banner takes its place.
		/// </summary>
		protected static Banner		activeBanner	= null;
		/// <summary>
		/// Banners keyed by filename; entries live until CleanupBanner clears them, even when their
		/// objects have been destroyed.
		/// </summary>
		static protected Dictionary< string, Banner > bannerDic = new Dictionary<string, Banner>();

		#region ListViewDelegate
		/// <summary>
		/// Default hooks return false; createRaidBossListItem, createParticipantListItem and
		/// createRankingListItem attach them to each row.
		/// </summary>
		virtual protected bool raidBossSelectDelegate( UIMessage instance, ListViewItem item )			{ return false; }
		virtual protected bool friendSelectAvatarDelegate( UIMessage instance, ListViewItem item )		{ return false; }
		virtual protected bool friendSelectMonsterDelegate( UIMessage instance, ListViewItem item )		{ return false; }
		#endregion



		////////////////////////////////////////////////////////
		// Template Method
		public override bool Exit()
		{
			// A ModeQuestMenu sub-scene whose Exit returns false makes this Exit return false
			// before any of this scene's own UI changes.
			foreach( SceneBase ss in _subScenes )
			{
				ModeQuestMenu menu = ss as ModeQuestMenu;
				if( menu != null && !menu.Exit() ) {
					return false;
				}
			}

			if( activeLV != null )
			{
				// backward_e makes easeOutListView send the list toward +width, and it stays set
				// for later eases by this instance.
				easeDir = EaseDirection.backward_e;
				ListViewBase leavingLV = activeLV;
				easeOutListView( leavingLV );
				// easeOutListView sets activeLV to null; putting the reference back lets Bye see
				// IsTweening and refuse until the slide-out ends.
				activeLV = leavingLV;
			}
			showBanner( false );
			allUIEnabled( false );
			return true;
		}

		/// <summary>
		/// Returns false while a ModeQuestMenu sub-scene refuses or the active list is still
		/// tweening; activeLV is cleared only once both checks pass.
		/// </summary>
		public override bool Bye()
		{
			foreach( SceneBase ss in _subScenes )
			{
				ModeQuestMenu menu = ss as ModeQuestMenu;
				if( menu != null && !menu.Bye() ) {
					return false;
				}
			}
			if( activeLV != null && activeLV.IsTweening ) {
				return false;
			}
			activeLV = null;
			return true;
		}



		////////////////////////////////////////////////////////
		// Method
		protected float RaidAreaTop
		{
			get {
				// The two steps reduce to bannerY - size.y, the banner's bottom edge when its
				// pivot is at the top: top 480, banner y 480, height 96 gives 384. With no banner
				// the game area top is returned unchanged.
				float areaTop = ModeQuestMenu.commonView.GameAreaTop;
				if( sceneBanner != null ) {
					float bannerPosY = sceneBanner.transform.localPosition.y;
					float offset = areaTop - bannerPosY;
					areaTop -= offset + sceneBanner.size.y;
				}
				return areaTop;
			}
		}

		protected float RaidAreaHeight
		{
			get {
				// Full game area height less the banner's height, for example 800 - 96 = 704.
				float areaHeight =  ModeQuestMenu.commonView.GameAreaSize.y;
				if( sceneBanner != null ) {
					areaHeight -= sceneBanner.size.y;
				}
				return areaHeight;
			}
		}

		protected GameObject loadRaidUI( string prefabName, GameObject parent = null )
		{
			// Loads from the "Raid/" prefab folder and renames the object to the bare prefab name.
			GameObject		go = loadUI( string.Format( "Raid/{0}", prefabName ) );
			if( go != null ) {
				go.name = prefabName;
			}
			if( parent != null ) {
				// Setting Transform.parent keeps the world transform, which changes local scale
				// and position; saving and restoring them keeps the prefab's local values under
				// the new parent.
				var tr_go		= go.transform;
				var sca_go		= tr_go.localScale;
				var pos_go		= tr_go.localPosition;
				tr_go.parent	= parent.transform;
				tr_go.localScale= sca_go;
				tr_go.localPosition= pos_go;
			}
			return go;
		}

		/// <summary>
		/// Bossの戦闘前情報表示ダイアログを作成します
		/// </summary>
		protected RaidMission_Information createBossPreBattleWindow( RaidBossInfo info, UIMessage.EventHandler onClickDelegate )
		{
			// The component is added at runtime and filled from info; the click handler is always
			// attached.
			GameObject go						= loadRaidUI( "RaidMission_Information" ) ;
			RaidMission_Information result		= go.AddComponent<RaidMission_Information>();
			result.SetBossInfo( info );
			setEventHandler( go, onClickDelegate );
			return result;
		}

		/// <summary>
		/// Bossの戦闘結果情報表示ダイアログを作成します
		/// </summary>
		protected RaidBoss_Result createBossBattleResultWindow( RaidBossInfo info, UIMessage.EventHandler onClickDelegate = null )
		{
			GameObject go					   	= loadRaidUI( "RaidBoss_Result" );
			RaidBoss_Result result				= go.AddComponent<RaidBoss_Result>();
			result.SetBossInfo( info );

			// With no delegate the result window gets no click handling.
			if( onClickDelegate != null ) {
				setEventHandler( go, onClickDelegate );
			}
			return result;
		}

		/// <summary>
		/// 履歴・ランキング表示ボタン
		/// </summary>
		protected Button createHistoryRankingButton( UIMessage.EventHandler onClickDelegate )
		{
			GameObject go				= loadRaidUI( "Raidbutton_record_ranking" );
			// The prefab needs a direct child named Label, whose UILabel is kept in the returned
			// Button.
			Transform label_tr			= go.transform.Find("Label");
			UILabel label				= label_tr.GetComponent<UILabel>();
			Button button = new Button();
			button.go					= go;
			button.label				= label;
			setEventHandler( go, onClickDelegate );
			return button;
		}

		/// <summary>
		/// 指定GameObjectにUIMessageのDelegateを登録する
		/// </summary>
		protected void setEventHandler( GameObject go, UIMessage.EventHandler onClickDelegate )
		{
			// A null object is skipped. Otherwise an ImageButton message is created, the click
			// handler registered and events enabled.
			if( go != null )
			{
				createButtonMessage<ImageButton>( go );
				setEventHandler( go, UIMessage.Event.OnClick, onClickDelegate );
				enabledEvent( go, true );
			}
		}

		/// <summary>
		/// 全てのUIを操作不能 / 不能を切り替える
		/// </summary>
		protected void allUIEnabled( bool sw )
		{
			// Title bar buttons are toggled only when visible, so hidden ones keep their enabled
			// state.
			foreach(UIMessageRoot messRoot in _messRoot.Values ) {
				messRoot.IsEnabled	= sw;
			}
			ModeQuestMenu.mainMenu.ButtonEnabled				= sw;
			ModeQuestMenu.userStatus.AvatarEnabled				= sw;
			if( ModeQuestMenu.titleBar.IsButtonVisible( MenuTitleBar.Button.left_e ) ) {
				ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, sw );
			}
			if( ModeQuestMenu.titleBar.IsButtonVisible( MenuTitleBar.Button.right_e ) ) {
				ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, sw );
			}
		}

		/// <summary>
		/// Raidが終了しているかどうか
		/// </summary>
		protected bool checkSelectRaidBoss( RaidBossInfo bossInfo, out EndCheckReason reason )
		{
			// A null boss is treated as having zero time left and so reports timeout_e.
			reason			= EndCheckReason.none_e;
			TimeSpan remain;
			uint hp;
			if( bossInfo != null )
			{
				remain	= bossInfo.RemainTime;
				hp		= bossInfo.restHp;
			}
			else {
				remain	= TimeSpan.Zero;
				hp		= 0;
			}
			// Time is tested before HP, so a boss with zero time and zero HP reports timeout_e,
			// not finished_e.
			if( TimeSpan.Zero >= remain ) {
				reason = EndCheckReason.timeout_e;
			}
			else if( hp == 0 ) {
				reason = EndCheckReason.finished_e;
			}
			// 選択できるBossかどうかのチェック結果を返す
			return EndCheckReason.none_e == reason;
		}

		/// <summary>
		/// Raid終了ダイアログの表示
		/// </summary>
		protected void showEndRaidDialog( EndCheckReason reason, DialogBoxBase.OnFinish finishDelegate )
		{
			// For none_e no key is chosen, so no dialog is shown and finishDelegate is never
			// invoked.
			string key = null;
			switch( reason )
			{
				case EndCheckReason.timeout_e:	key = "errMsgTimeoutEndBattle";	break;
				case EndCheckReason.finished_e:	key = "errBattleAlreadyFin";	break;
			}
			if( key != null ) {
				sceneDialogBox( key, finishDelegate );
			}
		}

		/// <summary>
		/// バナーのオブジェクトを破棄
		/// </summary>
		public static void CleanupBanner()
		{
			// Unlike DestroyBannerObject, this also destroys the textures and empties the cache,
			// so getBanner then misses every filename.
			foreach( Banner info in bannerDic.Values ){
				if( info.texture != null ) {
					Destroy( info.texture );
				}
				info.Destroy();
			}
			activeBanner = null;
			bannerDic.Clear();
		}

		/// <summary>
		/// バナーのオブジェクトを破棄（テクスチャは保持）
		/// </summary>
		static protected void DestroyBannerObject()
		{
			// Objects go but entries and textures stay, so getBanner rebuilds each banner on its
			// next request.
			foreach( Banner info in bannerDic.Values ) {
				info.Destroy();
			}
		}

		/// <summary>
		/// APIの引数からバナーを取得
		/// </summary>
		protected Banner getBannerHandler( SceneBase.EndResult result )
		{
			// Only a GetBanner.Result with EndCode 0 yields a banner, taken from the cache if
			// possible and otherwise registered from the result's texture; every other case
			// returns null.
			GetBanner.Result bannerInfo = result as GetBanner.Result;
			Banner info = null;
			if( bannerInfo != null && bannerInfo.EndCode == 0 ) {
				info = getBanner( bannerInfo.Filename );
				if( info == null ) {
					info = entryBanner( bannerInfo.Filename, bannerInfo.Texture);
				}
			}
			return info;
		}



		////////////////////////////////////////////////////////
		// Static Methodd
		static protected Banner entryBanner( string filename, Texture2D image )
		{
			// If the filename is already cached, the existing banner is returned and the new
			// texture is ignored; writing it back then changes nothing.
			Banner info;
			if( !bannerDic.TryGetValue( filename, out info ) ) {
				info = createBanner( filename, image );
			}
			bannerDic[filename] = info;
			return info;
		}

		static protected Banner createBanner( string bannerName, Texture2D image )
		{
			// The image must be non-null, since its width and height set the size and scale.
			GameObject go						= SceneBase._guiMng.CreateObject( bannerName, SceneBase._uiSysRoot );
			var uiTexture						= go.AddComponent<UITexture>();
			var info							= new Banner();
			var transform						= go.transform;
			go.layer							= 8;
			uiTexture.mainTexture				= image;
			uiTexture.pivot						= UIWidget.Pivot.Top;
			uiTexture.enabled					= true;
			info.go								= go;
			info.transform						= go.transform;
			info.texture						= image;
			info.image							= uiTexture;
			info.image.shader					= Shader.Find( "Unlit/Transparent Colored" );
			info.size.Set( image.width, image.height, 1f );
			// Starting y is GameAreaTop + height, the lowered position used by tweenBanner: top
			// 480, height 96 gives 576.
			transform.localPosition				= new Vector3( 0f, ModeQuestMenu.commonView.GameAreaTop + info.size.y, -BANNER_POS_Z );
			transform.localScale				= info.size;
			return info;
		}

		static protected Banner getBanner( string filename )
		{
			// A cached entry whose object or image is gone is rebuilt from its texture; if the
			// texture is gone too, the entry is dropped and null returned.
			if(string.IsNullOrEmpty(filename)) {
				return null;
			}
			Banner info;
			if(!bannerDic.TryGetValue( filename, out info)) {
				return null;
			}
			if( info.go == null || info.image == null ) {
				if( info.texture == null ) {
					bannerDic.Remove(filename);
					return null;
				}
				info = createBanner( filename, info.texture );
				bannerDic[filename] = info;
			}
			return info;
		}

		/// <summary>
		/// シーンにバナーを登録する
		/// </summary>
		protected void setBanner( Banner banner )
		{
			// Re-enables the image, which hideBanner may have turned off.
			if( banner != null && banner.image != null ) {
				banner.image.enabled = true;
			}
			// 設定しようとしているバナーがnullで
			// 現在表示しているバナーが有効の場合
			if( banner == null && activeBanner != null )
			{
				// バナーを落ちさせる
				tweenBanner( activeBanner, false );
				activeBanner = null;
			}
			sceneBanner = banner;
			// The list's clip area is resized to the new banner height, or to 0 for none.
			adjustListViewWithBanner( sceneListView, sceneBanner );
		}

		/// <summary>
		/// バナーの表示を切替える(トゥイーンもかかる)
		/// </summary>
		protected void showBanner( bool isShow )
		{
			if( isShow )
			{
				// 現在設定されているバナーが移動中
				// もしくはシーンが保持しているバナーのGameObjectがactive=falseの場合
				if( activeBanner != null && sceneBanner != activeBanner ) {
					// 表示されていたバナーを下げる
					tweenBanner( activeBanner, false );
				}
				// 渡されたバナーを上げる
				activeBanner = sceneBanner;
			}
			// シーンに設定されている表示バナーが表示対象の場合
			else if( sceneBanner == activeBanner ) {
				// 表示中バナー情報が無効にする
				activeBanner = null;
			}
			// Always tweens sceneBanner; a null banner is ignored by tweenBanner.
			tweenBanner( sceneBanner, isShow );
		}
		
		/// <summary>
		/// バナーを上下させる(トゥイーンがかかる)
		/// </summary>
		protected void tweenBanner( Banner banner, bool isShow )
		{
			// Shown target is (0, GameAreaTop, -30); hidden adds the height and 10 to z. Top 480
			// and height 96 give a hidden target of (0, 576, -20), reached in 0.25 seconds.
			Vector3 v = Vector3.zero;
			v.Set( 0f, ModeQuestMenu.commonView.GameAreaTop, -BANNER_POS_Z );
			if( banner != null && banner.image != null )
			{
				// 格納するときは逆方向に動かす
				if( !isShow ) {
					v.y += banner.size.y;
					v.z += 10f;
				}
				TweenPosition.Begin( banner.go, 0.25f, v );
			}
		}
		
		/// <summary>
		/// バナーの表示を切り替える
		/// </summary>
		protected void hideBanner( bool isHide )
		{
			// Acts on every cached banner, not just sceneBanner, and only toggles drawing;
			// positions are left alone.
			foreach( var info in bannerDic.Values  ) {
				if( info != null && info.image != null ) {
					info.image.enabled = !isHide;
				}
			}
		}

		/// <summary>
		/// ListView生成時に共通のリストを生成する
		/// </summary>
		protected T initListView<T>() where T : RaidListViewBase
		{
			// The new list becomes sceneListView and stays disabled with dragging off until
			// makeListWithArray fills it.
			T result				= createListView<T>( LIST_POS_Z );
			sceneListView			= result;
			// Scenarioでは最初は動かないので無効にしておく
			result.enabled			= false;
			result.DragPanel.enabled= false;	// ドラッグ操作無効化

			result.createMarginTop<MarginListItem>( "Top" );
			result.createMarginBottom<MarginListItem>( "Bottom" );
			var scroll_bar = result.ScrollBar;
			if( scroll_bar && scroll_bar.background ) {
				var sca = scroll_bar.background.transform.localScale;
				var pos = scroll_bar.transform.localPosition;
				// The scrollbar background shrinks by 128 and moves down by 64, half the shrink.
				sca.y	-= 128;
				pos.y	-=  64;
				scroll_bar.background.transform.localScale = sca;
				scroll_bar.transform.localPosition = pos;
			}

			return result;
		}

		/// <summary>
		/// ListViewをバナー情報を元に調整する
		/// </summary>
		protected void adjustListViewWithBanner( RaidListViewBase listView, Banner banner )
		{
			adjustListViewRange( listView, banner != null ? banner.size.y : 0f );
		}

		/// <summary>
		/// ListViewの描画領域を調整する
		/// </summary>
		protected void adjustListViewRange( RaidListViewBase listView, float offset )
		{
			if( listView != null ) {
				// offTop is how far the list base sits below the area top, and off is the shift
				// still needed. Top 480, base 480, banner 96 gives off 96: y drops by 96, clip
				// height 800 - 96 = 704, clip y (704 - 2) * -0.5 = -351, TweenOffset (0, -96, 0).
				// With off exactly zero nothing changes.
				float offTop= ModeQuestMenu.commonView.GameAreaTop - listView.BasePosition.y;
				float off	= offset - offTop;	// オフセット値とlistViewの論理座標の差
				if( Mathf.Abs(off) > 0f ) {
					float height	= ModeQuestMenu.commonView.GameAreaSize.y;
					var pos_list	= listView.Position;
					var clip_list	= listView.ClipRange;		// Vector4
					pos_list.y		-= off;						// リストの表示位置を(出現中から距離の)反対方向へずらして
					clip_list.w		= height - offset;			// 表示領域範囲を指定値分少なくして
					clip_list.y		= (clip_list.w - 2f) * -.5f;// 位置も調整
					listView.Position = pos_list;
					listView.ClipRange = clip_list;

					pos_list.Set( 0f, -offset, 0f );
					listView.TweenOffset = pos_list;			// 出現中単軸移動分を反映
				}
			}
		}

		/// <summary>
		/// ListView作成(Scenario(出現前)版)
		/// </summary>
		protected void makeRaidBossList( RaidBossListView listView, RaidEventList list, int mode )
		{
			if( list != null )
			{
				JudgeDelegate< RaidBossInfo > judge = delegate( RaidBossInfo info )
				{
					// Keeps bosses with time left and HP remaining. A null list leaves the view
					// untouched and shows no not-found dialog.
					return info.RemainTime > TimeSpan.Zero && info.restHp != 0;
				};
				makeListWithArray< RaidBossListItemInfo, RaidBossInfo >( listView, list.raidBossList, mode, judge );
				listView.setListViewRange( createRaidBossListItem );
			}
		}

		/// <summary>
		/// ListView作成(ParticipantList版)
		/// </summary>
		protected void makeParticipantList( RaidListViewBase listView, ParticipantList list, int mode )
		{
			if( list != null )
			{
				JudgeDelegate< ParticipantInfo > judge = delegate( ParticipantInfo info )
				{
					return true;
				};
				makeListWithArray< ParticipantListItemInfo, ParticipantInfo >( listView, list.participantList, mode, judge );
				listView.setListViewRange( createParticipantListItem );
			}
			// Short-circuit: with a null list ItemInfoCount is not read; otherwise an empty result
			// also shows the dialog.
			if( list == null  || listView.ItemInfoCount == 0 )
			{
				sceneDialogBox( "participantFriendNotFound" );
			}
		}

		/// <summary>
		/// ListView作成(履歴一覧)
		/// </summary>
		protected void makeHistoryList( RaidBossListView listView, RaidHistoryList list, int mode )
		{
			if( list != null )
			{
				JudgeDelegate<RaidBossInfo> judge = delegate( RaidBossInfo info )
				{
					// Keeps bosses whose time is exactly zero or whose HP is gone; a boss with
					// negative RemainTime and HP left falls in neither this list nor
					// makeRaidBossList's.
					return info.RemainTime == TimeSpan.Zero || info.restHp == 0;
				};
				makeListWithArray< RaidBossListItemInfo, RaidBossInfo >( listView, list.raidBossList, mode, judge );
				listView.setListViewRange( createRaidBossListItem );
			}
			if( list == null || listView.ItemInfoCount == 0 )
			{
				sceneDialogBox( "raidHistoryNotFound" );
			}
		}

		/// <summary>
		/// ListView作成(ランキング)
		/// </summary>
		protected void makeRankingList( RaidListViewBase listView, RankingList list, int mode )
		{
			if( list != null )
			{
				JudgeDelegate<RankingUser> judge = delegate( RankingUser info )
				{
					return true;
				};
				makeListWithArray< RankingListItemInfo, RankingUser >( listView, list.userRankingList, mode, judge );
				listView.setListViewRange( createRankingListItem );
			}
			if( list == null || listView.ItemInfoCount == 0 )
			{
				sceneDialogBox( "raidRankingNotFound" );
			}
		}

		/// <summary>
		/// マスターとなるInfoからListView用のInfoに変換する
		/// </summary>
		protected void makeListWithArray< TItem, TInfo >( RaidListViewBase listView, TInfo[] array, int mode, JudgeDelegate< TInfo > judge )
			where TItem : RaidListItemInfoBase, new()
			where TInfo : class
		{
			// Clearing first means each call replaces the rows. A null array leaves an empty list,
			// which is still sorted, repositioned and enabled with dragging on.
			listView.removeAll();

			if( array != null )	{
				foreach( var raidInfo in array ) {
					if( !judge( raidInfo ) ) {
						continue;
					}
					var listItemInfo	= listView.createItemInfo<TItem>( string.Empty );
					listItemInfo.ItemInfo = raidInfo;
				}
			}
			listView.execSort();
			listView.repositionItem();
			listView.enabled		= true;
			listView.DragPanel.enabled = true;	// ドラッグ操作有効化
		}

		/// <summary>
		/// LisViewItemを生成する(Boss出現前一覧 / 履歴一覧)
		/// </summary>
		private RaidListItemBase createRaidBossListItem( RaidListViewBase listView )
		{
			// Rows are named with ItemCount padded to three digits, so the eighth row is "007";
			// 1000 and above print with four digits.
			RaidListItemBase item	= listView.createItem<RaidBossListItem>( listView.ItemCount.ToString( "000" ), listItemPrefab );
			item.ClickDelegate		= raidBossSelectDelegate;
			return item;
		}

		private RaidListItemBase createParticipantListItem( RaidListViewBase listView )
		{
			RaidListItemBase item	= listView.createItem<ParticipantListItem>( listView.ItemCount.ToString( "000" ), listItemPrefab );
			// Participant rows get both avatar and monster hooks; ranking rows get only the
			// monster hook.
			item.SelectAvatar		= friendSelectAvatarDelegate;
			item.SelectMonster		= friendSelectMonsterDelegate;
			return item;
		}

		private RaidListItemBase createRankingListItem( RaidListViewBase listView )
		{
			RaidListItemBase item	= listView.createItem<RankingListItem>( listView.ItemCount.ToString( "000" ), listItemPrefab );
			item.SelectMonster		= friendSelectMonsterDelegate;
			return item;
		}

		/// <summary>
		/// 特定の座標まで移動するトゥイーンをかける
		/// </summary>
		protected void easeInListView( ListViewBase listView, float posY )
		{
			// The list slides horizontally at the given y; forward with width 640 goes from (640,
			// posY, 20) to (0, posY, 20). Duration is _easeTime scaled by FPS / 60, so at 30 FPS
			// it is halved.
			Vector2 v= (Vector2)ModeQuestMenu.commonView.GameAreaSize;
			listView.DragPanel.UpdateScrollbars( true );
			listView.DragPanel.RestrictWithinBounds( true );
			Vector3 from, to;
			if( easeDir == EaseDirection.forward_e ) {
				from	= new Vector3(  v.x, posY, LIST_POS_Z );	// 左から
				to		= from + new Vector3( -v.x, 0f, 0f );		// 右へ
			}
			else {
				from	= new Vector3( -v.x, posY, LIST_POS_Z );
				to		= from + new Vector3(  v.x, 0f, 0f );
			}
			// Turns back on the menu button and avatar that easeOutListView turned off.
			ModeQuestMenu.mainMenu.ButtonEnabled		= true;		// メニューボタンを有効にする
			ModeQuestMenu.userStatus.AvatarEnabled		= true;		// ユーザ情報のアバター表示を有効する
			listView.easeIn( from, to, _easeTime * ( SceneBase._config.FPS / 60f ) );	// イーズイン開始
			activeLV									= listView;

		}

		/// <summary>
		/// 特定の座標まで移動するトゥイーンをかける
		/// </summary>
		protected void easeInListView( ListViewBase listView )
		{
			// Same as the other overload but keeps the list's current y and first copies the
			// panel's clip range into ClipRange.
			Vector2 v= (Vector2)ModeQuestMenu.commonView.GameAreaSize;
			listView.DragPanel.UpdateScrollbars( true );
			listView.DragPanel.RestrictWithinBounds( true );
			Vector3 from, to;
			if( easeDir == EaseDirection.forward_e ) {
				from	= new Vector3(  v.x, listView.Position.y, LIST_POS_Z );	// 左から
				to		= from + new Vector3( -v.x, 0f, 0f );		// 右へ
			}
			else {
				from	= new Vector3( -v.x, listView.Position.y, LIST_POS_Z );
				to		= from + new Vector3(  v.x, 0f, 0f );
			}
			listView.ClipRange		= listView.Panel.clipRange;
			ModeQuestMenu.mainMenu.ButtonEnabled		= true;		// メニューボタンを有効にする
			ModeQuestMenu.userStatus.AvatarEnabled		= true;		// ユーザ情報のアバター表示を有効する
			listView.easeIn( from, to, _easeTime * ( SceneBase._config.FPS / 60f ) );	// イーズイン開始
			activeLV									= listView;

		}

		/// <summary>
		/// Easeアウト(画面外左右外)へ移動するEffectをかける
		/// </summary>
		protected void easeOutListView( ListViewBase listView )
		{
			// Keeps the current y and sends the list to -width when forward or +width when
			// backward; activeLV is cleared here, and Exit puts it back.
			Vector2 v= (Vector2)ModeQuestMenu.commonView.GameAreaSize;
			Vector3 curr = listView.listTransform.localPosition;	// 現在のローカル座標
			Vector3 tmpPos;
			if( easeDir == EaseDirection.forward_e ) {
				tmpPos	= new Vector3(  -v.x, curr.y, LIST_POS_Z );	// 右から
			}
			else {
				tmpPos	= new Vector3( v.x, curr.y, LIST_POS_Z );	// 左から
			}
			ModeQuestMenu.mainMenu.ButtonEnabled		= false;	// メニューボタンを無効にする
			ModeQuestMenu.userStatus.AvatarEnabled		= false;	// ユーザ情報のアバター表示を無効する
			listView.easeOut( tmpPos, _easeTime * ( SceneBase._config.FPS / 60f ) );	// イーズアウト開始
			activeLV									= null;
		}

		/// <summary>
		/// スクロールバーの調整をする
		/// </summary>
		protected void adjustListViewScrollBar( ListViewBase listView )
		{
			if( listView != null ) {
				UIScrollBar bar		= listView.ScrollBar;
				if( bar && bar.background ) {
					Vector3 pos			= bar.transform.localPosition;
					Vector3 sca			= bar.background.transform.localScale;
					float bannerHeight	= sceneBanner != null ? sceneBanner.size.y : 0f;
					// Top 480, banner 96, MarginTopPos 40 gives margin 72 and bar y 480 - 96 - 72
					// = 312; with ClipRange.w 704 the background height is 704 - 72 - 32 = 600.
					float margin		= listView.MarginTopPos + 32;
					pos.y				= ModeQuestMenu.commonView.GameAreaTop - bannerHeight - margin;
					sca.y				= listView.ClipRange.w - margin - 32;	// ListViewのClipRange.wはScenario_BossBattle以外では基本的に GameDefine.GAME_AREA_HEIGHT のはず
					bar.background.transform.localScale	= sca;
					bar.transform.localPosition			= pos;
				}
			}
		}
		
		/// <summary>
		/// チュートリアルダイアログの表示
		/// </summary>
		protected void showTutorialDialog( Tutorial tutorialType, params string[] optionText )
		{
			SystemData.TutorialInfo info = SystemData.Tutorial;
			Tutorial curr = (Tutorial)info.raid;
			// info.raid holds bit flags; if any requested bit is already set, nothing is shown.
			if( ( curr & tutorialType ) != 0 ) {
				return;
			}
			// Only the first set flag in order event, mission, lose is handled, and its bit is set
			// before the dialog opens, so it is shown once.
			if( ( tutorialType & Tutorial.event_e ) != 0 )
			{
				info.raid	|= (int)Tutorial.event_e;
				sceneDialogBox( "tutorialRaidStep1", null, null, optionText );
			}
			else if( ( tutorialType & Tutorial.mission_e ) != 0 )
			{
				info.raid	|= (int)Tutorial.mission_e;
				sceneDialogBox( "tutorialRaidStep2", null, null, optionText );
			}
			else if( ( tutorialType & Tutorial.lose_e ) != 0 )
			{
				info.raid	|= (int)Tutorial.lose_e;
				sceneDialogBox( "tutorialRaidStep3", null, null, optionText );
			}
			// Writes info back so the new bit persists in SystemData.Tutorial; with none of the
			// three flags nothing changes.
			SystemData.Tutorial = info;
		}
	}
}
