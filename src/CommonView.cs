/*
 * Lays out a scene's shared header, menu and ticker. Awake finds the child objects named status,
 * menu, title and ticker, attaches their components through overridable factory methods, caches
 * the two hit-test mask transforms and then computes the game area. The game area is the strip
 * between the title bar's marker and the ticker's marker, stored as bounds in this object's local
 * space and read through the GameArea properties. SetOffsetY spreads the upper and lower elements
 * apart and recomputes the area, so the properties follow the layout.
 */
using UnityEngine;

/// <summary>
/// 各シーンの上段・中段・下段の表示を管理するスクリプト
/// </summary>
public class CommonView : MonoBehaviour
{
    public const int MIN_GAME_AREA_HEIGHT = 614;

    public UserStatus userStatus;
    public MenuTitleBar titleBar;
    public MainMenu mainMenu;
    public TickerMessage ticker;

    /// <summary>
    /// Zero-sized until Awake runs calcGameArea, so reading the GameArea properties before that
    /// yields zeros.
    /// </summary>
    private Bounds gameAreaBounds = new Bounds(Vector3.zero, Vector3.zero);

	private Transform hitTop;
	private Transform hitBottom;

    public UserStatus Status { get { return userStatus; } }
    public MenuTitleBar TitleBar { get { return titleBar; } }
    public MainMenu Menu { get { return mainMenu; } }
    public TickerMessage Ticker { get { return ticker; } }

    public Vector3 GameAreaCenter { get { return gameAreaBounds.center; } }
    public Vector3 GameAreaSize { get { return gameAreaBounds.size; } }
    public Vector3 GameAreaExtents { get { return gameAreaBounds.extents; } }
    public Bounds GameAreaBounds { get { return gameAreaBounds; } }

    /// <summary>
    /// ゲーム領域の上辺を取得します
    /// </summary>
    public float GameAreaTop { get { return gameAreaBounds.center.y + gameAreaBounds.extents.y; } }
    /// <summary>
    /// ゲーム領域の下辺を取得します
    /// </summary>
    public float GameAreaBottom { get { return gameAreaBounds.center.y - gameAreaBounds.extents.y; } }

    /// <summary>
    /// Overridable so a subclass can attach a derived component; returns null when no object is
    /// given. The other three factories below follow the same pattern.
    /// </summary>
    protected virtual UserStatus addComponentUserStatus(GameObject go)
    {
        return (null != go) ? go.AddComponent<UserStatus>() : null;
    }

    protected virtual MainMenu addComponentMainMenu(GameObject go)
    {
        return (null != go) ? go.AddComponent<MainMenu>() : null;
    }

    protected virtual MenuTitleBar addComponentTitleBar(GameObject go)
    {
        return (null != go) ? go.AddComponent<MenuTitleBar>() : null;
    }

    protected virtual TickerMessage addComponentTicker(GameObject go)
    {
        return (null != go) ? go.AddComponent<TickerMessage>() : null;
    }

	/// <summary>
	/// チュートリアルで遷移出来ないタブを押された時に
	/// 遷移できるならOn出来ないならOffしてください。
	/// </summary>
	public void SetHitTopMaskEnable(bool isEnable) {
		// Returns without effect when the top mask child or its collider is missing.
		if(null == hitTop) {return;}
		if(null == hitTop.collider) {return;}
		hitTop.collider.enabled = isEnable;
	}

    protected void Awake()
    {
        Transform trs;
        trs = transform.Find("status");
        if (null != trs)
        {
            userStatus = this.addComponentUserStatus(trs.gameObject);
        }

        trs = transform.Find("menu");
        if (null != trs)
        {
            mainMenu = this.addComponentMainMenu(trs.gameObject);
        }

        trs = transform.Find("title");
        if (null != trs)
        {
            titleBar = this.addComponentTitleBar(trs.gameObject);
        }

        trs = transform.Find("ticker");
        if (null != trs)
        {
            // Unlike the other three children, an existing TickerMessage is reused, and a new one
            // is added only when none is found.
            ticker = trs.gameObject.GetComponent<TickerMessage>();
            if (!ticker)
            {
                ticker = this.addComponentTicker(trs.gameObject);
            }
        }

		hitTop = transform.Find("hitTestMaskTop");
		hitBottom = transform.Find("hitTestMaskBottom");

        // Runs last because it reads the markers of the title bar and ticker found above.
        this.calcGameArea();
    }


    /// <summary>
    /// 指定した距離でY軸方向にオフセットする
    /// </summary>
    public void SetOffsetY(float offsetY)
    {
        // Status, title bar and top mask move by +offsetY, while menu, ticker and bottom mask move
        // by -offsetY. Each move is relative to the current local position, so offsets accumulate:
        // two calls with 10 move each element by 20.
        Transform trs;
        if (null != userStatus)
        {
            trs = userStatus.transform;
            if (null != trs)
            {
                trs.localPosition = new Vector3(trs.localPosition.x, trs.localPosition.y + offsetY, trs.localPosition.z);
            }
        }

        if (null != titleBar)
        {
            trs = titleBar.transform;
            if (null != trs)
            {
                trs.localPosition = new Vector3(trs.localPosition.x, trs.localPosition.y + offsetY, trs.localPosition.z);
            }
        }

		if (null != hitTop)
		{
			hitTop.localPosition = new Vector3(hitTop.localPosition.x, hitTop.localPosition.y + offsetY, hitTop.localPosition.z);
		}

        if (null != mainMenu)
        {
            trs = mainMenu.transform;
            if (null != trs)
            {
                trs.localPosition = new Vector3(trs.localPosition.x, trs.localPosition.y - offsetY, trs.localPosition.z);
            }
        }

        if (null != ticker)
        {
            trs = ticker.transform;
            if (null != trs)
            {
                trs.localPosition = new Vector3(trs.localPosition.x, trs.localPosition.y - offsetY, trs.localPosition.z);
            }
        }

		if (null != hitBottom)
		{
			hitBottom.localPosition = new Vector3(hitBottom.localPosition.x, hitBottom.localPosition.y - offsetY, hitBottom.localPosition.z);
		}

        this.calcGameArea();
    }

    /// <summary>
    /// ゲーム領域の座標と大きさを計算する
    /// </summary>
    private void calcGameArea()
    {
        // Both marker positions are multiplied by this transform's world-to-local matrix, so the
        // bounds are in local space. titleBar and ticker are dereferenced without checks, so the
        // title and ticker children must exist before this runs.
        Matrix4x4 toLocal = this.transform.worldToLocalMatrix;
        Vector3 center = Vector3.zero;
        Vector3 size = Vector3.zero;

		Vector4 area_top = toLocal * (Vector4)titleBar.Marker.position;
        float top = area_top.y;
        float bottom = (toLocal * (Vector4)ticker.Marker.position).y;
        // Example: top 300 and bottom -400 give height 700 and center y 300 - 350 = -50. Width is
        // fixed at 640 and depth at 0.
        float height = top - bottom;
        float width = 640f;
        center.Set(0, top - height * 0.5f, 0);
        size.Set(width, height, 0);

        gameAreaBounds.center = center;
        gameAreaBounds.size = size;
    }
}
