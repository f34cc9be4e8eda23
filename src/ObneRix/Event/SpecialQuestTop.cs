/*
 * Lists the special quests (category 2) the user may still play and returns the one picked.
 * startTransition and endSubSceneNotify enter the list through transitionSelectEvent, which calls
 * startSelectEvent. When UserQuestData needs an update, a GetUserData sub-scene runs and its end
 * calls transitionSelectEvent again. With current data the list is built, banner textures are
 * requested from a GetBanner sub-scene, and each texture is kept in materialDic as a material that
 * list items read through ISpecialQuestBanner. A pick is stored in selectQuest and exitEventTop
 * returns it; cleanupBanner frees the materials and textures on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ObneRix.Event
{
    public class SpecialQuestTop :
        EventTopBase,           // スペシャルクエストトップ処理メインクラス
        ISpecialQuestBanner     // スペシャルクエストバナー用インターフェイス
    {
        /// <summary>
        /// フォルダパスフォーマット
        /// </summary>
        private const string GUI_PATH_FORMAT        = "Event/Special/{0}";

        /// <summary>
        /// プレハブファイル名
        /// </summary>
        private const string PREFAB_LIST_ITEM       = "QuestListItem";

        /// <summary>
        /// ダミーバナー名
        /// </summary>
        private const string DUMMY_BANNER_PATH      = "Prefabs/UI/Event/Special/";
        /// <summary>
        /// The fallback banner texture is loaded from DUMMY_BANNER_PATH and this name, and drawn
        /// with the shader named on the next line.
        /// </summary>
        private const string DUMMY_BANNER_NAME      = "dummy_banner";
        private const string BANNER_SHADER_NAME     = "Mobile/solmelix/UI/Texture Transparent";

        /// <summary>
        /// タイトル名
        /// </summary>
        private const string TITLE_NAME             = "title_questlist";

        /// <summary>
        /// クエストカテゴリ：スペシャル
        /// </summary>
        private const int QUEST_CATEGORY_SPECIAL    = 2;

        /// <summary>
        /// スペシャルクエストトップ引数クラス
        /// </summary>
        public new class SpecialTopParam : EventTopBase.EventTopParam
        {
            /// <summary>
            /// Read in initializeEventTop: true eases the list in backward, false forward.
            /// </summary>
            public bool isBack;
        }

        /// <summary>
        /// スペシャルクエストトップ戻値クラス
        /// </summary>
        public class SpecialTopReturn : SceneBase.EndResult
        {
            public SpecialTopReturn(int code) : base(code) { }

            /// <summary>
            /// Null when the top closes without a pick.
            /// </summary>
            public QuestData.Info questInfo;
        }

        /// <summary>
        /// 選択フェーズ種別
        /// </summary>
        private enum SelectPhase
        {
            selectQuest_e = 0,          /// <summary>クエスト選択</summary>
            dispQuestInformation_e,     /// <summary>クエスト情報表示</summary>
        }

        /// <summary>選択しているフェーズ</summary>
        private SelectPhase             selPhase        = SelectPhase.selectQuest_e;

        /// <summary>選択したクエスト</summary>
        private QuestData.Info          selectQuest     = null                      ;

        /// <summary>
        /// Built from the dummy banner texture and used as the template copied for each downloaded
        /// banner. Stays null if that texture fails to load.
        /// </summary>
        private Material defaultBannerMat   = null;
        /// <summary>
        /// Keyed by banner name. Each material holds a downloaded texture, which handleBannerProc
        /// and cleanupBanner destroy along with the material.
        /// </summary>
        private Dictionary<string, Material> materialDic = new Dictionary<string,Material>();

        // override parent

        #region ISpecialQuestBanner

        /// <summary>
        /// デフォルトバナー画像を取得する
        /// </summary>
        /// <returns>バナー画像</returns>
        Material ISpecialQuestBanner.GetDefaultBanner()
        {
            return defaultBannerMat;
        }

        /// <summary>
        /// バナー画像を取得する
        /// </summary>
        /// <param name="bannerName">バナー名</param>
        /// <returns>バナー画像</returns>
        Material ISpecialQuestBanner.GetBanner(string bannerName)
        {
            // Null or empty names, and names with no downloaded texture, both give null.
            if (string.IsNullOrEmpty(bannerName)) { return null; }
            Material result = null;
            materialDic.TryGetValue(bannerName, out result);
            return result;
        }
        #endregion // ISpecialQuestBanner

        protected override bool IsInSession
        {
            get { return true; }
        }

        /// <summary>
        /// タイトルバー初期表示
        /// </summary>
        protected override void initTitleBar()
        {
            initTitleBar(TITLE_NAME, titleButtonDelegate, true);
        }

        /// <summary>
        /// イベントトップ初期化
        /// </summary>
        protected override void initializeEventTop()
        {
            SpecialTopParam param = getIO<SpecialTopParam>();

            // TitleBar 初期化
            pushTitleBar();

            // ListItemプレハブ取得
            listItemPrefab = loadEventPrefab(GetGUIPath(PREFAB_LIST_ITEM));
            // EventListItemロード
            elView = initListView<SpecialQuestListView>();

            // default banner
            Texture2D dummyTexture = SceneBase._resMng.LoadObject(DUMMY_BANNER_PATH, DUMMY_BANNER_NAME) as Texture2D;
            // Without the dummy texture no default material exists, so GetDefaultBanner returns
            // null.
            if (null != dummyTexture)
            {
                defaultBannerMat = new Material(Shader.Find(BANNER_SHADER_NAME));
                defaultBannerMat.mainTexture = dummyTexture;
            }

            // Without a param, easeDir is not touched here.
            if (param != null) { easeDir = (param.isBack ? EventBase.EaseDirection.backward_e : EventBase.EaseDirection.forward_e); }
        }

        /// <summary>
        /// 挨拶開始
        /// </summary>
        protected override void startEventTop()
        {
        }

        /// <summary>
        /// トップ終了時
        /// </summary>
        protected override void exitEventTop()
        {
            // Code 0 with the chosen quest; questInfo is null if nothing was picked.
            SpecialTopReturn returnParam = new SpecialTopReturn(0);
            returnParam.questInfo = selectQuest;

            menuExit(returnParam);
        }

        /// <summary>
        /// 遷移開始
        /// </summary>
        /// <param name="menuId">メニュー番号</param>
        protected override bool startTransition(EventTransitionParam.MenuId menuId)
        {
            // menuId is not used. Every transition goes to the list, backward only when easeDir is
            // already backward.
            transitionSelectEvent(EventBase.EaseDirection.backward_e == easeDir);
            return true;
        }

        /// <summary>
        /// イベント選択時更新
        /// </summary>
        protected override void processSelectEvent()
        {
            switch (selPhase)
            {
                case SelectPhase.selectQuest_e:
                    break;

                case SelectPhase.dispQuestInformation_e:
                    break;
            }
        }

        /// <summary>
        /// トップ破棄処理
        /// </summary>
        protected override void eventDestroyScene()
        {
            cleanupBanner();
        }

        /// <summary>
        /// サブシーン終了時
        /// </summary>
        /// <param name="endScene">終了したサブシーン</param>
        /// <param name="result">戻り値</param>
        protected override bool endSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            // True tells the caller this sub-scene was handled here. Other sub-scene types return
            // false.
            bool returnCode = false;
            // UserData取得
            if (endScene is GetUserData)
            {
                // The fetch started in startGetEventList has ended, so the list setup is retried
                // with the easeDir stored before the fetch.
                transitionSelectEvent(easeDir == EventBase.EaseDirection.backward_e);
                returnCode = true;
            }

            // Push banner
            else if (endScene is GetBanner)
            {
                // A result of another type becomes null through the cast and is ignored by
                // handleBannerProc.
                handleBannerProc(result as GetBanner.Result);
                returnCode = true;
            }

            return returnCode;
        }

        /// <summary>
        /// キャンバスイベントサイズの調整
        /// </summary>
        protected override void setMultiAspect()
        {
        }

        /// <summary>
        /// HomeUI生成
        /// </summary>
        protected override void createHomeUI()
        {
            // キャンバスの初期設定
            setMultiAspect();
        }

        /// <summary>
        /// イベントリスト取得を開始
        /// </summary>
        protected override void startGetEventList()
        {
            // Only user quest data is requested. The top stays in getEventList_e until GetUserData
            // ends.
            GetUserData.Param param = new GetUserData.Param();
            param.AddRequest(GetUserData.Request.UserQuestData_e);

            entrySubScene<GetUserData>(param);

            setPhase(EventTopBase.Phase.getEventList_e);
        }

        /// <summary>
        /// イベント情報表示を開始する
        /// </summary>
        /// <param name="isToRanking">ランキングシーンを出すか</param>
        override protected void startEventInformation(bool isToRanking)
        {
        }

        /// <summary>
        /// イベント項目選択開始
        /// </summary>
        protected override bool startSelectEvent(bool isBack)
        {
            // スペシャルクエストを取得
            if (UserQuestData.CheckUpdateTime())
            {
                // Returning false stops transitionSelectEvent. The list is built after the fetch
                // ends and transitionSelectEvent runs again.
                startGetEventList();
                return false;
            }

            // スペシャルクエスト情報を取得
            makeSpecialQuestList(elView, 0);

            // バナー情報を取得する
            getBannerList();

            // 情報をすべて取得できて無くても、リストは表示する
            easeInListView(elView);

            // The selection is cleared each time the list is shown, so an earlier pick is not
            // returned.
            selectQuest = null;
            selPhase = SelectPhase.selectQuest_e;
            return true;
        }

        /// <summary>
        /// イベント項目選択開始へ遷移
        /// </summary>
        protected override void transitionSelectEvent(bool isBack)
        {
            // easeDir is stored first, so a retry after a data fetch eases in the same direction.
            easeDir = (isBack ? EventBase.EaseDirection.backward_e : EventBase.EaseDirection.forward_e);

            // 一覧情報表示設定
            if (!startSelectEvent(isBack))
            {   return; }

            // Reached only when startSelectEvent built the list.
            allUIEnabled(true);
            ModeQuestMenu.titleBar.SetButtonEnable(true, false);
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.detail_e);

            setPhase(EventTopBase.Phase.selectMain_e);
        }



        //-----------------------------------------------------
        // Public method

        /// <summary>
        /// GUIパスを返す
        /// </summary>
        /// <param name="prefabName">プレハブファイル名</param>
        /// <returns>GUIパス</returns>
        public static string GetGUIPath(string prefabName)
        {
            // Example: QuestListItem gives Event/Special/QuestListItem.
            return string.Format(GUI_PATH_FORMAT, prefabName);
        }

        /// <summary>
        /// UI描画を待ってからUIを操作可能にする
        /// </summary>
        public void SetUIEnabled()
        {
            // Outside selectMain_e the call does nothing, so input is not enabled while another
            // phase is active.
            if (getPhase() == Phase.selectMain_e)
            {
                allUIEnabled(true);
                elView.EventEnabled = true;
            }
        }

        //-----------------------------------------------------
        // private method

        /// <summary>
        /// クエスト選択時処理
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool specialQuestSelectDelegate(UIMessage instance, ListViewItem item)
        {
            // An item of another type, or one without info, returns false and leaves the top open.
            // A valid pick eases forward out of the top.
            SpecialQuestListItem spcItem = item as SpecialQuestListItem;
            selectQuest = (null != spcItem) ? spcItem.Info : null;

            if (selectQuest == null)
            {   return false; }

            easeDir = EventBase.EaseDirection.forward_e;
            transitionExitTop();
            SoundManager.PlaySE(SoundManager.SEID.ok_e);

            return true;
        }
        /// <summary>
        /// スペシャルクエスト情報を取得してリストにセット
        /// </summary>
        /// <param name="listView">リストビュー</param>
        /// <param name="mode">モード</param>
        private void makeSpecialQuestList(EventListViewBase listView, int mode)
        {
            // With no quest array, the list is left as it was.
            QuestData.Info[] info = QuestData.getQuestList(QUEST_CATEGORY_SPECIAL);
            if (info == null)
            {   return; }

            // enableQuestJudgeDelegate filters the array. createSpecialQuestListItem is passed to
            // setListViewRange as the factory for item objects.
            makeListWithArray<SpecialQuestListItemInfo,QuestData.Info>(listView, info, enableQuestJudgeDelegate);
            listView.setListViewRange(createSpecialQuestListItem);
        }
        /// <summary>
        /// 参照クエスト表示判定
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool enableQuestJudgeDelegate(QuestData.Info info)
        {
            // The category is checked again per quest. IsQuestEnable then decides, from user quest
            // data, whether the quest stays in the list.
            if (info.category != QUEST_CATEGORY_SPECIAL)
            {   return false; }

            // 挑戦回数/期限チェック
            if (!UserQuestData.IsQuestEnable(info.questId))
            {   return false; }

            return true;
        }

        /// <summary>
        /// リストにSpecialQuestListItemを追加
        /// </summary>
        /// <param name="listView"></param>
        /// <returns></returns>
        private SpecialQuestListItem createSpecialQuestListItem(EventListViewBase listView)
        {
            // Items are named by the current ItemCount padded to three digits; for example,
            // ItemCount 7 gives "007". BannerInterface set to this lets the item read banner
            // materials from this top.
            SpecialQuestListItem listItem = listView.createItem<SpecialQuestListItem>(listView.ItemCount.ToString ("000"), listItemPrefab);
            listItem.ClickDelegate = specialQuestSelectDelegate;
            listItem.BannerInterface = this;
            return listItem;
        }

        /// <summary>
        /// バナー情報取得命令
        /// </summary>
        private void getBannerList()
        {
            // The array has one slot per item, but names are packed at the front. For example, 5
            // items with 2 lacking banners give count 3 and two null slots at the end. Names
            // shared by several items are sent once per item.
            string[] fileNameArr = new string[elView.ItemInfoCount];
            int count = 0;
            foreach (SpecialQuestListItemInfo info in elView)
	        {
                if (string.IsNullOrEmpty(info.BannerName)) { continue; }
                fileNameArr[count++] = info.BannerName;
	        }

            // No GetBanner sub-scene starts when no item has a banner.
            if (0 < count)
            {
                GetBanner.Param param = new GetBanner.Param();
                param.filenames = fileNameArr;
                entrySubScene<GetBanner>(param);
            }
        }

        /// <summary>
        /// バナー情報のハンドリング
        /// </summary>
        /// <param name="result">イベントのやりとり情報</param>
        private void handleBannerProc(GetBanner.Result result)
        {
            // A null or failed result (non-zero end code) leaves the current materials as they
            // are.
            if (result == null) { return; }
            if (result.EndCode != 0) { return; }

            Material bannerMat = null;
            Texture bannerTexture;
            foreach (KeyValuePair<string, GetBanner.ResultParam> item in result.resultParamDic)
            {
                // アセットデータ解放
                materialDic.TryGetValue(item.Key, out bannerMat);
                // TryGetValue resets bannerMat to null for a new key, so the previous entry's
                // material is never carried over. An existing material's old texture is destroyed
                // before it is replaced.
                if (null != bannerMat)
                {
                    bannerTexture = bannerMat.mainTexture;
                    if (null != bannerTexture) { Destroy(bannerTexture); }
                    bannerMat.mainTexture = null;
                }
                GetBanner.ResultParam bannerRet = item.Value;
                // Without a texture the entry is dropped and its material destroyed, so GetBanner
                // returns null for that name afterward.
                if(null == bannerRet || null == bannerRet.texture)
                {
                    if (null != bannerMat) { Destroy(bannerMat); }
                    materialDic.Remove(item.Key);
                    continue;
                }

                // New entries copy defaultBannerMat, taking its shader. Existing entries keep
                // their material and only swap the texture.
                if (null == bannerMat) { bannerMat = new Material(defaultBannerMat); }
                bannerMat.mainTexture = bannerRet.texture;
                materialDic[item.Key] = bannerMat;
            }
        }

        /// <summary>
        /// バナー情報のクリーンアップ
        /// </summary>
        private void cleanupBanner()
        {
            Texture texture;
            // Each stored material and its texture are destroyed, then the dictionary is emptied.
            foreach (Material item in materialDic.Values)
            {
                if (null == item) { continue; }
                texture = item.mainTexture;
                if (null != texture) { Destroy(texture); }
                Destroy(item);
            }
            materialDic.Clear();

            // The default material's texture came from the resource manager, so it is released
            // there rather than destroyed. It is read before the material itself is destroyed.
            texture = (null != defaultBannerMat) ? defaultBannerMat.mainTexture : null;
            if (null != defaultBannerMat) { Destroy(defaultBannerMat); }
            SceneBase._resMng.ReleaseObject(texture);
        }
    }       // SpecialQuestTop
}
