/*
 * Shows a swipeable banner carousel on the home screen: five slots, the middle one centred,
 * display entries from a ring of banner infos, and the centred entry supplies the common ticker
 * text and the quest-mode link opened on tap. InitBannerInfo records the entries and asks the top
 * UI for their images through GetBannerList; SetBanner receives the results, shows each texture in
 * matching slots and caches it. Press, drag and release handlers on the main collider and two side
 * colliders fill inputInfo, which rotateProc turns each frame into slot offsets or a snap back.
 * UpdateBanner advances one banner every five seconds while idle, and InitBannerIndex reassigns
 * entries to slots whenever the centre changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ObneRix.DataStream.ServerData.Home;

/// <summary>
/// バナー表示Widget
/// スワイプ可能
/// </summary>
public class HomeWidget_Banner : HomeWidget
{
    /// <summary>
    /// Pairs a banner info with its position in the array given to InitBannerInfo; slots refer to
    /// entries by this index.
    /// </summary>
    class BannerData
    {
        public BannerInfo bInfo;
        public int index = -1;

        public BannerData(BannerInfo info, int id)
        {
            bInfo = info;
            index = id;
        }
    }
    // クラス
    class BannerComponent
    {
        public bool isDispBanner;
        public Transform component;
        public UITexture texture;
        public string ticker = string.Empty;
        public int bannerIndex = -1;
        /// <summary>
        /// Setting the transform also picks up its first child UITexture; setting null leaves the
        /// previous texture in place.
        /// </summary>
        public Transform Component
        {
            set
            {
                component = value;
                if (component != null)
                {
                    texture = component.gameObject.GetComponentInChildren<UITexture>();
                }
            }
        }
        public void Initialize()
        {
            ticker = string.Empty;
            isDispBanner = false;
            component = null;
            bannerIndex = -1;
            texture = null;
        }
    }

    // 定数
    private const float BANNER_WIDTH = 380f;
    /// <summary>
    /// Scaling zones in MoveBanner: within 150 of the centre a slot is full size, from 150 to 225
    /// (1.5 × BANNER_RANGE) it shrinks linearly, beyond that it is half size.
    /// </summary>
    private const float BANNER_LIMIT = 150f;
    private const float BANNER_RANGE = 150f;
    /// <summary>
    /// GetBannerScaleMagni fits textures into 460 by 135: wide ones (aspect at least 3.4) by width,
    /// others by height.
    /// </summary>
    private const float BANNER_ASPECT_RATIO = 3.4f;
    private const float BANNER_ASPECT_WIDTH = 460f;
    private const float BANNER_ASPECT_HEGHIT = 135f;
    private const int LEFT_AREA_X = -250;
    private const int RIGHT_AREA_X = 250;
    /// <summary>
    /// A release counts as a flick when held under 10000 ms and moved faster than 1 unit per
    /// millisecond.
    /// </summary>
    private const int FLICK_MAX_TIME = 10000;
    private const float FLICK_SPEED = 1f;
    private const int BANNER_DISP_NUM = 5;
    private const int CENTER_INDEX = 2;
    /// <summary>
    /// After release, rotateProc slides the slots in 80-unit steps until the remaining offset is
    /// within 80, then snaps.
    /// </summary>
    private const float AUTO_MOVE_DISTANCE = 80f;
    /// <summary>
    /// Upper bound on the accumulated drag distance.
    /// </summary>
    private const float MOVE_MAX_WIDTH = 640f;

    private readonly Vector3 INPUT_AREA_POS = new Vector3(0f, -266f, 5f);
    private readonly Vector3 INPUT_AREA_SIZE = new Vector3(500f, 160f, 1f);

    /// <summary>
    /// Resting x for each slot, one banner width (380) apart with slot 2 at 0.
    /// </summary>
    private readonly float[] BANNER_POSITION_X = new float[BANNER_DISP_NUM] { -760f, -380f, 0f, 380f, 760f };
    private readonly Vector3 INPUT_AREA_POS_L = new Vector3(-285f, 0f, 5f);
    private readonly Vector3 INPUT_AREA_POS_R = new Vector3(285f, 0f, 5f);
    private readonly Vector3 INPUT_AREA_SIZE_SIDE = new Vector3(70f, 160f, 1f);
    /// <summary>
    /// Seconds of idle time before UpdateBanner advances to the next banner.
    /// </summary>
    private const float ROTATE_TIME = 5f;



    /// <summary>
    /// isPress holds between press and release; distance is the horizontal offset applied to all
    /// slots.
    /// </summary>
    struct InputInfo
    {
        public bool isPress;
        public float distance;
    }

    // プロパティ
    private InputInfo inputInfo;
    private GameObject uiObject;
    /// <summary>
    /// Press time, used on release to compute drag speed.
    /// </summary>
    private DateTime pressedTime;
    private List<BannerData> bannerInfoList = new List<BannerData>();
    /// <summary>
    /// Texture cache keyed by name; destroyComponent destroys every texture in it.
    /// </summary>
    private Dictionary<string, Texture2D> bannerTextureList = new Dictionary<string, Texture2D>();
    private BannerComponent[] bannerComponentList = new BannerComponent[BANNER_DISP_NUM];
    private GameObject leftInput;
    private GameObject rightInput;
    /// <summary>
    /// Seconds since the last input or auto-advance; every input handler except drag resets it.
    /// </summary>
    private float inputWait;



    // 初期化
    protected override void initialize()
    {
        // Places the widget at INPUT_AREA_POS before the colliders are built relative to it.
        cachedTrs.localPosition = INPUT_AREA_POS;
        initInput();

        // 表示
        uiObject = loadHomeUI("WidgetBanner");
        if (uiObject != null)
        {
            // Slots exist only if the prefab loaded; children Banner1 to Banner5 map to slots 0 to
            // 4, and a missing child leaves that slot's component null, which MoveBanner and
            // InitBannerPosition skip.
            for (int i = 0; i < bannerComponentList.Length; i++)
            {
                bannerComponentList[i] = new BannerComponent();
                bannerComponentList[i].Component = uiObject.transform.FindChild("Banner" + (i + 1));
            }
        }
    }
    // ほぼ毎フレーム呼ばれる Update 関数の替わり
    public override void UpdateWidget()
    {
        // UpdateBanner may set a new offset, which rotateProc then slides back toward zero step by
        // step.
        UpdateBanner();
        rotateProc();
    }

    // コンポーネントの独自破棄
    protected override void destroyComponent()
    {
        if (null != uiObject)
        {
            Destroy(uiObject);
            uiObject = null;
        }
        if (null != leftInput)
        {
            Destroy(leftInput);
            leftInput = null;
        }
        if (null != rightInput)
        {
            Destroy(rightInput);
            rightInput = null;
        }

        // Cached textures are destroyed together with the widget, so textures passed to SetBanner
        // must not be used elsewhere afterwards.
        foreach (var item in bannerTextureList)
        {
            if (item.Value != null)
            {
                Destroy(item.Value);
            }
        }
        bannerTextureList.Clear();
    }

    // 画面解像度等に対応する為の関数
    protected override void setMultiAspect()
    {
        screenSetting.setMultiAspectBottom(cachedTrs.gameObject);
    }



    // [BannerInfo] バナー情報登録
    public void InitBannerInfo(BannerInfo[] bannerInfo)
    {
        // With no entries, the previous list is kept and the image request is sent again for it.
        if (bannerInfo == null || bannerInfo.Length <= 0)
        {
            GetBannerList();
            return;
        }

        bannerInfoList.Clear();
        bannerTextureList.Clear();

        // The index is the array position; InitBannerPosition(0) then centres the first entry.
        int index = 0;
        foreach (var item in bannerInfo)
        {
            bannerInfoList.Add(new BannerData(item, index));
            index++;
        }
        InitBannerPosition(0);
        SetTicker();
        GetBannerList();
    }

    // [GetBanner.Result] バナーリスト登録(Top recv)
    public void SetBanner(GetBanner.Result banner)
    {
        if (banner == null || banner.resultParamDic == null)
        {
            return;
        }

        foreach (var item in bannerInfoList)
        {
            // Entries without a result are skipped; for the others the texture goes to every slot
            // showing that entry.
            if (!banner.resultParamDic.ContainsKey(item.bInfo.bannerName))
            {
                continue;
            }
            var data = banner.resultParamDic[item.bInfo.bannerName];

            // 表示Texture登録
            SetTexture(data.texture, item.index);
            // Cache登録
            if (!bannerTextureList.ContainsKey(data.filename))
                bannerTextureList.Add(data.filename, data.texture);
        }
    }



    // バナー回転
    private void rotateProc()
    {
        // While pressed, the slots follow the drag offset directly.
        if (inputInfo.isPress)
        {
            MoveBanner(inputInfo.distance);
        }
        else if (inputInfo.distance != 0f)
        {
            // After release an offset above 80 moves the slots and shrinks by 80 toward zero, e.g.
            // 200 then 120 then 40; at 40 the next frame snaps through InitBannerPosition and
            // clears the offset.
            if ((bannerComponentList[CENTER_INDEX].component != null)
            && (Mathf.Abs(inputInfo.distance) > AUTO_MOVE_DISTANCE))
            {
                MoveBanner(inputInfo.distance);
                if (inputInfo.distance >= 0f)
                {
                    inputInfo.distance -= AUTO_MOVE_DISTANCE;
                }
                else
                {
                    inputInfo.distance += AUTO_MOVE_DISTANCE;
                }
            }
            else
            {
                InitBannerPosition(bannerComponentList[CENTER_INDEX].bannerIndex);
                inputInfo.distance = 0f;
            }
        }
    }

    // バナー移動
    private void MoveBanner(float delta)
    {
        for (int i = 0; i < bannerComponentList.Length; i++)
        {
            Transform trs = bannerComponentList[i].component;
            if (trs == null)
            {
                continue;
            }
            Vector3 pos = trs.localPosition;
            Vector3 size = trs.localScale;
            // Every slot's x is its resting position plus delta, so all five move together.
            pos.x = BANNER_POSITION_X[i] + delta;
            trs.localPosition = pos;

            Texture tex = bannerComponentList[i].texture.mainTexture;
            if (null == tex )
            {
                continue;
            }

            // Between 150 and 225 the rate is linear: x 180 gives (150 - 30) / 150 = 0.8, and at
            // 225 the rate reaches 0.5, matching the fixed half size beyond.
            if (Mathf.Abs(pos.x) < BANNER_LIMIT)
            {
                size.x = tex.width * GetBannerScaleMagni(tex);
                size.y = tex.height * GetBannerScaleMagni(tex);
                trs.localScale = size;
            }
            else if (Mathf.Abs(pos.x) >= BANNER_LIMIT && Mathf.Abs(pos.x) < BANNER_RANGE * 1.5f)
            {
                float rate = (BANNER_LIMIT - (Mathf.Abs(pos.x) - BANNER_LIMIT)) / BANNER_LIMIT;
                size.x = tex.width * rate * GetBannerScaleMagni(tex);
                size.y = tex.height * rate * GetBannerScaleMagni(tex);
                trs.localScale = size;
            }
            else
            {
                size.x = (tex.width * GetBannerScaleMagni(tex)) / 2f;
                size.y = (tex.height * GetBannerScaleMagni(tex)) / 2f;
                trs.localScale = size;
            }
        }
    }

    // バナーの更新
    private void UpdateBanner()
    {
        // Auto-advance runs only when not pressed and with at least two entries.
        if (inputInfo.isPress || bannerInfoList.Count <= 1)
        {
            return;
        }

        inputWait += Time.deltaTime;
        if (inputWait > ROTATE_TIME)
        {
            inputWait = 0;
            inputInfo.isPress = false;
            // Centres the right-hand neighbour (slot 3), then offsets all slots by the old centre
            // x plus 380, so the new centre starts one width to the right; e.g. from rest the
            // offset is 380, which rotateProc slides back in 80-unit steps.
            InitBannerIndex(bannerComponentList[3].bannerIndex);
            MoveBanner(bannerComponentList[2].component.localPosition.x + BANNER_POSITION_X[3]); // 速度出てる感を出すため１マス移動
            inputInfo.distance = bannerComponentList[2].component.localPosition.x;
            SetTicker();
        }
    }

    // バナーを並べる
    private void InitBannerPosition(int index)
    {
        // Assigns entries around index, puts every slot at its resting x, and rescales only the
        // centre to full size; side slots keep the scale SetTexture gave them.
        InitBannerIndex(index);
        for (int i = 0; i < bannerComponentList.Length; i++)
        {
            if (bannerComponentList[i].component != null)
            {
                Vector3 pos = bannerComponentList[i].component.localPosition;
                pos.x = BANNER_POSITION_X[i];
                bannerComponentList[i].component.localPosition = pos;
                if (i == CENTER_INDEX && bannerComponentList[i].texture.mainTexture != null)
                {
                    Texture temp = bannerComponentList[i].texture.mainTexture;
                    bannerComponentList[i].component.localScale = new Vector3(temp.width * GetBannerScaleMagni(temp), temp.height * GetBannerScaleMagni(temp), 1f);
                }
            }
        }
    }

    // バナーIndex初期化
    private void InitBannerIndex(int index)
    {
        foreach (var item in bannerComponentList)
        {
            if (item != null && item.texture != null)
            {
                item.bannerIndex = -1;
                item.texture.mainTexture = null;
                item.texture.transform.localScale = new Vector3(0f, 0f, 0f);
            }
        }

        if (bannerInfoList.Count <= 0) return;
        // With one entry only the centre slot is filled.
        if (bannerInfoList.Count == 1)
        {
            if (bannerComponentList[CENTER_INDEX] != null)
            {
                bannerComponentList[CENTER_INDEX].bannerIndex = bannerInfoList[0].index;
            }
        }
        else if (bannerInfoList.Count == 2)
        {
            int tempIndex;
            // Two entries alternate: with index 0 slots 0 to 4 get entries 0, 1, 0, 1, 0, so the
            // centre shows entry 0.
            for (int i = 0; i < bannerComponentList.Length; i++)
            {
                tempIndex = (index + i) % 2;
                if (tempIndex >= bannerInfoList.Count || tempIndex < 0)
                {
                    continue;
                }
                if (bannerComponentList[i] != null)
                {
                    bannerComponentList[i].bannerIndex = bannerInfoList[tempIndex].index;
                }
            }
        }
        else
        {
            for (int i = 0; i < bannerComponentList.Length; i++)
            {
                // Three or more wrap around the centre: with 4 entries and index 0, slots get 2,
                // 3, 0, 1, 2.
                int temp = index + i - 2; // 真ん中を中心に設定
                if (temp < 0)
                {
                    temp = bannerInfoList.Count + temp;
                }
                else if (temp >= bannerInfoList.Count)
                {
                    temp -= bannerInfoList.Count;
                }
                if (temp >= bannerInfoList.Count || temp < 0)
                {
                    continue;
                }
                if (bannerComponentList[i] != null)
                {
                    bannerComponentList[i].bannerIndex = bannerInfoList[temp].index;
                }
            }
        }

        // Caching済みならTexture設定
        foreach (var item in bannerInfoList)
        {
            if (item == null || item.bInfo == null || string.IsNullOrEmpty(item.bInfo.bannerName))
            {
                continue;
            }

            // Cached textures are reapplied because the clearing above removed them from the
            // slots.
            if (bannerTextureList.ContainsKey(item.bInfo.bannerName) && bannerTextureList[item.bInfo.bannerName] != null)
            {
                SetTexture(bannerTextureList[item.bInfo.bannerName], item.index);
            }
        }
    }

    // バナーのTextureをセットする
    private void SetTexture(Texture2D tex, int index)
    {
        for(int i = 0; i < bannerComponentList.Length; i++)
        {
            if (bannerComponentList[i] != null)
            {
                // The texture goes to every slot showing this entry, which with few entries can be
                // several.
                if (bannerComponentList[i].bannerIndex == index)
                {
                    if (bannerComponentList[i].texture != null && tex != null)
                    {
                        bannerComponentList[i].texture.mainTexture = tex;
                        // The inner texture is sized in pixels, while the slot transform carries
                        // the fit factor: full at the centre, half at the sides.
                        bannerComponentList[i].texture.transform.localScale = new UnityEngine.Vector3(tex.width, tex.height, 1f);
                        if (i == CENTER_INDEX)
                        {
                            bannerComponentList[i].component.localScale = new Vector3(tex.width * GetBannerScaleMagni(tex), tex.height * GetBannerScaleMagni(tex), 1f);
                        }
                        else
                        {
                            bannerComponentList[i].component.localScale = new Vector3(tex.width * GetBannerScaleMagni(tex) / 2, tex.height * GetBannerScaleMagni(tex) / 2, 1f);
                        }
                    }
                }
            }
        }
    }



    // 入力設定
    private void initInput()
    {
        BoxCollider collider;
        // An existing collider is used only if it is a BoxCollider; any other type ends setup here
        // with no input bound.
        if (null == base.collider)
        {
            collider = base.gameObject.AddComponent<BoxCollider>();
        }
        else
        {
            collider = base.collider as BoxCollider;
        }
        if (null == collider)
        {
            return;
        }

        collider.center = Vector3.zero;
        {
            var size = INPUT_AREA_SIZE;
            collider.size = size;
        }

        inputInfo.isPress = false;
        inputInfo.distance = 0;

        // The main area handles taps on the centre banner, while the left and right children sit
        // 285 to either side with 70-wide colliders and step one banner on tap; all three share
        // the drag, press and release handlers.
        bindInputEvent(base.gameObject, UIMessage.Event.OnClick, inputClickEventHandler);
        bindInputEvent(base.gameObject, UIMessage.Event.OnDrag, inputDragEventHandler);
        bindInputEvent(base.gameObject, UIMessage.Event.OnPress, inputPressEventHandler);
        bindInputEvent(base.gameObject, UIMessage.Event.OnRelease, inputReleaseEventHandler);
        {
            leftInput = new GameObject("left");
            leftInput.layer = base.gameObject.layer;
            leftInput.transform.parent = base.gameObject.transform;
            leftInput.transform.localPosition = Vector3.zero;
            leftInput.transform.localScale = Vector3.one;
            collider = leftInput.AddComponent<BoxCollider>();
            collider.center = INPUT_AREA_POS_L;
            var size = INPUT_AREA_SIZE_SIDE;
            collider.size = size;

            bindInputEvent(leftInput, UIMessage.Event.OnClick, inputLeftClickEventHandler);
            bindInputEvent(leftInput, UIMessage.Event.OnDrag, inputDragEventHandler);
            bindInputEvent(leftInput, UIMessage.Event.OnPress, inputPressEventHandler);
            bindInputEvent(leftInput, UIMessage.Event.OnRelease, inputReleaseEventHandler);
        }
        {
            rightInput = new GameObject("right");
            rightInput.layer = base.gameObject.layer;
            rightInput.transform.parent = base.gameObject.transform;
            rightInput.transform.localPosition = Vector3.zero;
            rightInput.transform.localScale = Vector3.one;
            collider = rightInput.AddComponent<BoxCollider>();
            collider.center = INPUT_AREA_POS_R;
            var size = INPUT_AREA_SIZE_SIDE;
            collider.size = size;

            bindInputEvent(rightInput, UIMessage.Event.OnClick, inputRightClickEventHandler);
            bindInputEvent(rightInput, UIMessage.Event.OnDrag, inputDragEventHandler);
            bindInputEvent(rightInput, UIMessage.Event.OnPress, inputPressEventHandler);
            bindInputEvent(rightInput, UIMessage.Event.OnRelease, inputReleaseEventHandler);
        }
        inputWait = 0;
    }

    private void GetBannerList()
    {
        List<string> list = new List<string>();
        foreach (var item in bannerInfoList)
        {
            // Every entry name is sent, including ones whose textures are already cached.
            list.Add(item.bInfo.bannerName);
        }
        iHomeTop.GetBanner(list.ToArray());
    }

    // バナーの画像サイズを調整
    private float GetBannerScaleMagni(Texture texture)
    {
        float ret = 1f;
        if (texture == null)
        {
            return ret;
        }
        if (texture.width == 0 || texture.height == 0)
        {
            return ret;
        }

        // E.g. 920×200 (aspect 4.6) scales by 460 / 920 = 0.5, and 600×270 (aspect about 2.2) by
        // 135 / 270 = 0.5; textures within the limits keep 1 and are never enlarged.
        float textureAspect = (float)texture.width / (float)texture.height;
        if (BANNER_ASPECT_RATIO <= textureAspect)
        {
            if (BANNER_ASPECT_WIDTH <= texture.width)
            {
                ret = BANNER_ASPECT_WIDTH / texture.width;
            }
        }
        else // 縦に長い場合
        {
            if (BANNER_ASPECT_HEGHIT <= texture.height)
            {
                ret = BANNER_ASPECT_HEGHIT / texture.height;
            }
        }

        return ret;
    }

    // お知らせの表示
    private void SetTicker()
    {
        // The ticker changes only while the widget is active and the centre slot holds an entry.
        if (!IsWidgetActive())
        {
            return;
        }
        if (bannerComponentList[CENTER_INDEX].bannerIndex < 0)
        {
            return;
        }
        var bannerData = bannerInfoList.Find(x => x.index == bannerComponentList[CENTER_INDEX].bannerIndex);
        if (bannerData == null || bannerData.bInfo == null)
        {
            return;
        }
        commonView.Ticker.setMessageWithoutKey(bannerData.bInfo.ticker);
    }

    // タップイベント
    private bool inputClickEventHandler(UIMessage instance, object param)
    {
        inputWait = 0f;
        inputInfo.isPress = false;
        // A tap resets the idle timer; with no centre entry or a linkType that yields no menu
        // parameter, no transition happens.
        if (bannerComponentList[CENTER_INDEX].bannerIndex < 0)
        {
            return false;
        }
        var bannerData = bannerInfoList.Find(x => x.index == bannerComponentList[CENTER_INDEX].bannerIndex);
        if (bannerData == null || bannerData.bInfo == null)
        {
            return false;
        }
        var arg = ModeQuest.GetChangeMenuParamFromString(bannerData.bInfo.linkType);
        if (arg == null)
        {
            return false;
        }

        return transitionModeQuest(arg.awakeMenu, arg.menuParam);
    }

    // ドラッグイベント
    private bool inputDragEventHandler(UIMessage instance, object param)
    {
        // Drags add their horizontal delta to the offset; with one or no entries the carousel
        // stays put.
        if (param == null || bannerInfoList.Count <= 1)
        {
            return false;
        }

        Vector2 delta = (Vector2)param;
        inputInfo.distance += delta.x;
        if (inputInfo.distance > MOVE_MAX_WIDTH)
        {
            inputInfo.distance = MOVE_MAX_WIDTH;
        }
        return false;
    }

    // 押下イベント
    private bool inputPressEventHandler(UIMessage instance, object param)
    {
        if (bannerInfoList.Count <= 1)
        {
            return false;
        }

        // Pressing stops auto-advance, clears the offset and records the time for the flick check
        // on release.
        inputWait = 0f;
        inputInfo.isPress = true;
        inputInfo.distance = 0;
        pressedTime = ObneRix.DateTime.AdjustUtcNow;
        return false;
    }

    // 離脱イベント
    private bool inputReleaseEventHandler(UIMessage instance, object param)
    {
        inputWait = 0f;
        inputInfo.isPress = false;

        int index = 0;
        int dragDistanceIndex = 0;
        TimeSpan ts = ObneRix.DateTime.AdjustUtcNow - pressedTime;
        double dragTime = ts.TotalMilliseconds;
        // Counts as a move when the offset exceeds 190, or when held between 0 and 10000 ms at
        // over 1 unit per ms; e.g. 120 units in 100 ms (1.2) moves, the same in 200 ms (0.6) snaps
        // back.
        if (Mathf.Abs(inputInfo.distance) > 190f || dragTime > 0 && dragTime < FLICK_MAX_TIME && Mathf.Abs(inputInfo.distance / (float)dragTime) > FLICK_SPEED)
        {
            // Dragging right brings the left neighbour (slot 1) to the centre; dragging left
            // brings slot 3.
            if (inputInfo.distance > 0f)
            {
                dragDistanceIndex = 1;
                index = bannerComponentList[dragDistanceIndex].bannerIndex;
            }
            else
            {
                dragDistanceIndex = CENTER_INDEX + 1;
                index = bannerComponentList[dragDistanceIndex].bannerIndex;
            }
        }
        else
        {
            dragDistanceIndex = CENTER_INDEX;
            index = bannerComponentList[dragDistanceIndex].bannerIndex;
        }
        InitBannerIndex(index);

        if (null == bannerComponentList[CENTER_INDEX].component)
        {
            return false;
        }
        // The slots are shifted one width so the new centre entry starts where it was on release;
        // e.g. the centre at x 100 gives an offset of 100 - 380 = -280, the old left slot's
        // position.
        if (dragDistanceIndex != CENTER_INDEX)
        {
            Vector3 pos = bannerComponentList[CENTER_INDEX].component.localPosition;
            if (pos.x > 0f)
            {
                MoveBanner(bannerComponentList[CENTER_INDEX].component.localPosition.x + BANNER_POSITION_X[CENTER_INDEX - 1]);
            }
            else
            {
                MoveBanner(bannerComponentList[CENTER_INDEX].component.localPosition.x + BANNER_POSITION_X[CENTER_INDEX + 1]);
            }
            SetTicker();
        }
        // The remaining offset is left for rotateProc to slide back to zero; with no change it is
        // simply the drag position.
        inputInfo.distance = bannerComponentList[CENTER_INDEX].component.localPosition.x;
        return false;
    }

    private bool inputLeftClickEventHandler(UIMessage instance, object param)
    {
        if (bannerInfoList.Count <= 1)
        {
            return false;
        }

        inputWait = 0f;
        inputInfo.isPress = false;
        // Centres the left neighbour and offsets by the centre's x minus 380, so from rest it
        // starts at -380, its old place, and slides in.
        InitBannerIndex(bannerComponentList[CENTER_INDEX - 1].bannerIndex);
        MoveBanner(bannerComponentList[CENTER_INDEX].component.localPosition.x + BANNER_POSITION_X[CENTER_INDEX - 1]); // 速度出てる感を出すため１マス移動
        inputInfo.distance = bannerComponentList[CENTER_INDEX].component.localPosition.x;
        SetTicker();
        return false;
    }

    private bool inputRightClickEventHandler(UIMessage instance, object param)
    {
        if (bannerInfoList.Count <= 1)
        {
            return false;
        }

        inputWait = 0f;
        inputInfo.isPress = false;
        // Mirror of the left tap: centres slot 3's entry and starts it at the centre's x plus 380.
        InitBannerIndex(bannerComponentList[CENTER_INDEX + 1].bannerIndex);
        MoveBanner(bannerComponentList[CENTER_INDEX].component.localPosition.x + BANNER_POSITION_X[CENTER_INDEX + 1]); // 速度出てる感を出すため１マス移動
        inputInfo.distance = bannerComponentList[CENTER_INDEX].component.localPosition.x;
        SetTicker();
        return false;
    }
}
