using UnityEngine;
#if UNITY_NACL || UNITY_NACL_ARM
using ObneRix.PalLL;
#endif

using ObneRix.DataStream.ServerData.Shop;

/// <summary>
/// ゲームシーン上でのメインメニュー.
/// </summary>
public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// メニューボタンの番号.
    /// </summary>
    public enum Button
    {
        /// <summary>ホーム.</summary>
        button_home,

        /// <summary>クエスト.</summary>
        button_quest,

        /// <summary>モンスター.</summary>
        button_monster,

        /// <summary>ガチャ.</summary>
        button_gacha,

        /// <summary>購入.</summary>
        button_shop,

        /// <summary>フレンド.</summary>
        button_friend,

        /// <summary>システム.</summary>
        button_system
    }

    /// <summary>
    /// メニューボタンが押された時に呼ばれるデリゲート.
    /// </summary>
    public delegate bool MenuDelegate(MainMenu.Button button, GameObject item);

    /// <summary>
    /// デフォルトのメニューボタン情報を保持するクラス.
    /// </summary>
    /// <remarks>
    /// 一部の情報はInspector上でも設定可能で、その場合そちらの設定を優先する。
    /// 
    /// メニュー構成変更に対しては個々のゲームオブジェクトに対してやるしかないが、
    /// Prefab化してしまえばnew/oldでの運用方法を統一できて楽になる。
    /// </remarks>
    private class MenuButton
    {
        /// <summary>
        /// バッジ最大値.
        /// </summary>
        public const int MaxBadgeNum = 99;

        /// <summary>
        /// メニュー識別子.
        /// </summary>
        public MainMenu.Button id = Button.button_home;

        /// <summary>
        /// ボタンのゲームオブジェクト（有効無効チェック用）.
        /// </summary>
        public GameObject go = null;

        /// <summary>
        /// ボタン.
        /// </summary>
        public UIImageButton img = null;

        /// <summary>
        /// バッジ用のゲームオブジェクト（有効無効チェック用）.
        /// </summary>
        public GameObject badgeGO = null;

        /// <summary>
        /// バッジ用のラベル.
        /// </summary>
        public UILabel badgeLabel = null;

        /// <summary>
        /// NEW マーク.
        /// </summary>
        public Transform newBadge = null;

        /// <summary>
        /// SALE マーク.
        /// </summary>
        public Transform saleBadge;

        //-------------------------------

        /// <summary>
        /// バッジの値.
        /// </summary>
        public int badgeNum = 0;

        //-------------------------------

        /// <summary>
        /// 有効チェック.
        /// </summary>
        private bool _enabled = false;

        //-------------------------------

        /// <summary>
        /// 有効チェックの読み取り.
        /// </summary>
        public bool enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                _enabled = value;
                VersionUtility.SetActive(go, value);

                // 再度有効にされた時のリフレッシュ用.
                if (value)
                {
                    setBadgeNum(badgeNum);
                }
            }
        }

        /// <summary>
        /// バッジ表示.
        /// </summary>
        /// <param name='number'>県数値.</param>
        public void setBadgeNum(int number)
        {
            badgeNum = Mathf.Min(Mathf.Max(number, 0), MaxBadgeNum);
            bool active = (badgeNum > 0);
            badgeLabel.text = badgeNum.ToString();

            //バッジの出現状態に変更があれば、ゲームオブジェクト側に反映させる。
            if (active != VersionUtility.IsActive(badgeGO))
            {
                VersionUtility.SetActive(badgeGO, active);
            }
        }

        /// <summary>
        /// バッジ数の増減.
        /// </summary>
        public void addBadgeNum(int delta)
        {
            setBadgeNum(badgeNum + delta);
        }

        /// <summary>
        /// NEWバッジのセット.
        /// </summary>
        public void setNewEnabled(bool flg)
        {
            if (newBadge != null)
            {
                VersionUtility.SetActive(newBadge.gameObject, flg);
            }
        }

        /// <summary>
        /// SALEバッジのセット.
        /// </summary>
        public void setSaleEnabled(bool flg)
        {
            if (saleBadge != null)
            {
                VersionUtility.SetActive(saleBadge.gameObject, flg);
            }
        }
    } // MenuButton

    //-------------------------------------------------------------------------

    // メニューボタン用のメッセージハンドラ
    private UIMessageRoot _messRoot = null;

    // メニューボタンイベントのハンドラのデリゲート参照
    private MenuDelegate _delegate = null;

    // メニューボタン設定情報
    private MenuButton[] _button;

    // フェードで使うマスク
    private UISprite _mask = null;

    //-------------------------------

    /// <summary>
    /// メニューボタンイベントの処理デリゲート設定.
    /// </summary>
    public MenuDelegate Delegate
    {
        set
        {
            _delegate = value;
        }
    }

    /// <summary>
    /// 隠蔽状態の制御用プロパティ.
    /// </summary>
    /// <value><c>true</c> if hide; otherwise, <c>false</c>.</value>
    public bool Hide
    {
        get
        {
            return !VersionUtility.IsActiveSelf(this.gameObject);
        }

        set
        {
            VersionUtility.SetActiveSelf(this.gameObject, !value);
        }
    }

    /// <summary>
    /// ボタンの押下制御用プロパティ.
    /// </summary>
    public bool ButtonEnabled
    {
        get
        {
            return _messRoot.IsEnabled;
        }

        set
        {
            _messRoot.SetEnabled(value);
            if (null != _mask)
            {
                _mask.enabled = (value == false);
            }

            foreach (MenuButton button in _button)
            {
                button.img.enabled = value;
            }
        }
    }

    /// <summary>
    /// バッジ数値のリフレッシュ(モンスターとデバック機能用).
    /// </summary>
    public void updateBadgeNumber()
    {
        setBadgeNumber(Button.button_home, 0);

        // 新着モンスター
        setBadgeNumber(Button.button_monster, SystemData.State._newHaveMonsterNum);

        // ガチャチケット
        uint cost = GachaList.GetGachaCost(GachaList.CostType.freePoint_e);
        if (0< cost)
        {
            setBadgeNumber(Button.button_gacha, (int)(UserData.FreePoint / cost));
        }

        if (checkNewGacha() == true)
        {
            setBadgeNew(Button.button_gacha, true);
        }
        else
        {
            setBadgeNew(Button.button_gacha, false);
        }

        setBadgeNumber(Button.button_shop, 0);

        if(ShopSaleInfo.GetAvailableSaleList() != null)
        {
            setBadgeSale(Button.button_shop, true);
        }
        else
        {
            setBadgeSale(Button.button_shop, false);
        }

        // フレンド
        updateBadgeNumberFriend();

        setBadgeNumber(Button.button_system, 0);
    }

    /// <summary>
    /// バッジ数値のリフレッシュ(フレンドボタン用).
    /// </summary>
    public void updateBadgeNumberFriend()
    {
        // フレンド系通知の集計
        uint total = FriendData.GetRequestFriendsNum();
        total += FriendData.GetUnreadMailNum();

        setBadgeNumber(Button.button_friend, (int)total);
    }

    /// <summary>
    /// バッジ数値の設定.
    /// </summary>
    public void setBadgeNumber(Button button, int number)
    {
        MenuButton btn = _button[(int)button];
        btn.setBadgeNum(number);
    }

    /// <summary>
    /// NEWバッジの設定.
    /// </summary>
    public void setBadgeNew(Button button, bool flg)
    {
        MenuButton btn = _button[(int)button];
        btn.setNewEnabled(flg);
    }

    /// <summary>
    /// SALEバッジの設定.
    /// </summary>
    public void setBadgeSale(Button button, bool flg)
    {
        MenuButton btn = _button[(int)button];
        btn.setSaleEnabled(flg);
    }

    /// <summary>
    /// バッジ数値の増減.
    /// </summary>
    public void addBadgeNumber(Button button, int delta)
    {
        MenuButton btn = _button[(int)button];
        btn.addBadgeNum(delta);
    }

    /// <summary>
    /// 新規ガチャがあるか否かのチェック.
    /// </summary>
    public bool checkNewGacha()
    {
        bool isNew = false;

        GachaList.Info[] gachaInfo = GachaList.GetGachaList();
        if (gachaInfo == null)
        {
            return isNew;
        }

        SystemData.StateInfo state = SystemData.State;

        if (state._cashCachaIdList == null)
        {
            state._cashCachaIdList = new System.Collections.Generic.List<uint>();
        }

        for (int i = 0; i < gachaInfo.Length; i++)
        {
            if (!state._cashCachaIdList.Contains(gachaInfo[i].gachaId))
            {
                isNew = true;
            }
        }
        SystemData.State = state;

        return isNew;
    }

    /// <summary>
    /// メニュー配下のファミコン風オブジェクトに対するコンポーネント設定.
    /// </summary>
    private void setMenuRoot(GameObject obj)
    {
        MenuButton mbtn;
        Transform tr = obj.transform;

        Transform ltr;

        // メニューボタン設定
        foreach (MainMenu.Button buttonID in System.Enum.GetValues(typeof(MainMenu.Button)))
        {
            ltr = tr.Find(buttonID.ToString());
            if (ltr == null)
            {
                continue;
            }

            mbtn = initButton(ltr);
            mbtn.id = buttonID;
            _button[(int)buttonID] = mbtn;
        }

        // メッセージルートの生成
        _messRoot = UIMessageManager.BindButtonMessage<UIImageButton>(
            null,
            obj,
            new UIMessage.EventHandler(onMenuClick),
            null,
            null,
            null,
            0);

        // マスク用スプライト取得
        ltr = tr.Find("mask/BackGround");
        if (null != ltr)
        {
            _mask = ltr.gameObject.GetComponent<UISprite>();
        }
    }

    /// <summary>
    /// ファミコン風メニューボタンの初期化.
    /// </summary>
    private MenuButton initButton(Transform parts)
    {
        MenuButton mbtn = new MenuButton();
        mbtn.go = parts.gameObject;
        mbtn.img = parts.GetComponent<UIImageButton>();

        Transform wk;
        wk = parts.Find("Badge");
        mbtn.badgeGO = wk.gameObject;
        mbtn.badgeLabel = wk.Find("Label").GetComponent<UILabel>();
        mbtn.newBadge = parts.Find("Badge_New");
        mbtn.saleBadge = parts.Find("Badge_Sale");

        if (VersionUtility.IsActive(parts.gameObject))
        {
            mbtn.enabled = true;
        }
        return mbtn;
    }

    /// <summary>
    /// メニュー内ボタンのクリック.
    /// </summary>
    private bool onMenuClick(UIMessage instance, object obj)
    {
        GameObject go = instance.gameObject;

        // ボタンで分岐
        foreach (MenuButton btn in _button)
        {
            if (btn.go != go)
            {
                continue;
            }

            // メニューボタンが押された時のイベントのハンドラが登録されていたら実行して、その結果を返す。
            if (_delegate != null)
            {
                return _delegate(btn.id, go);
            }
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("不明なメニュークリックを検出しました( " + go.name + " )。changeMenu メニューが呼ばれないので対応してください。");
            Debug.Break();
        }

        return false;
    }

    /// <summary>
    /// MonoBehaviour.Awake override.
    /// </summary>
    private void Awake()
    {
        _button = new MenuButton[System.Enum.GetValues(typeof(Button)).Length];
        setMenuRoot(gameObject);
    }

}
