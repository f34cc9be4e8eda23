/*
 * Is the abstract base for a single stamp sheet cell. It maps a reward type to an icon sprite name
 * and plays the stamp animation for acquired cells: the stamp fades in over 0.5 seconds, and a
 * newly acquired stamp also shrinks from double size, waits for its delay first and plays a sound
 * when it finishes. A cell is prepared with SetupStamp, which finds the nodes, resets them and
 * stores the delay. It is then marked with SetAcquired and/or SetNewAcquire and driven by
 * UpdateNode every frame.
 */
using UnityEngine;

public abstract class StampCellBase : ComponentBase
{
    #region Declaraion

    public enum CellType
    {
        /// <summary>
        /// The values 1..7 are numerically equal to the login bonus type codes, so a server type
        /// can be cast straight to CellType.
        /// </summary>
        none_e = 0,
        expand_e,       // 増築
        monster_e,      // モンスター
        gold_e,         // 金貨
        paidPt_e,       // クリスタル
        freePt_e,       // フレンドポイント
        medal_e,        // ガチャメダル
        ticket_e,       // ガチャチケット
    }

    protected struct StampSprite
    {
        public Transform transform;

        public UIWidget iconGet;

        /// <summary>
        /// proceed is the elapsed effect time, capped at STAMP_EFFECT_SEC. The speed values
        /// multiply its progress, so a speed of 2 completes that curve in half the time.
        /// </summary>
        public float proceed;
        public float alphaSpeed;
        public float scaleSpeed;
    }

    protected const float		STAMP_EFFECT_SEC = 0.5f;
    protected const float		START_STAMP_SCALE = 2f;
    protected const float		END_STAMP_SCALE = 1f;
    protected const float		START_STAMP_ALPHA = 0f;
    protected const float		END_STAMP_ALPHA = 1f;

    #endregion    // Declaraion
    #region Variable

    /**	ローカル変数	*/
    protected CellType	cellType;
    protected bool		isNew;
    protected bool		isAcquired;

    protected float	delayTimeSec;
    protected float	scaleDelaySec;

    /**	スプライト定義	*/
    protected StampSprite	stamp;
    
    #endregion    // Variable

    #region Cell Base Process

    /**	アイテムのセット	*/
    public abstract void SetCellInfo(CellType type, int id, int quantity);

    /** アイコンスプライトの検索
    */
    public static string GetIconSpriteName(int type, int id)
    {
        string iconSpriteName = string.Empty;

        // The range check covers all 8 members, 0..7. A type of 0 (none_e) passes the check and is
        // logged as unsupported in the overload, and anything outside the range returns an empty
        // name.
        if (0 <= type && type < System.Enum.GetValues(typeof(CellType)).Length) {
            iconSpriteName = GetIconSpriteName((CellType)type, id);
        }
        return iconSpriteName;
    }

    /** アイコンスプライトの検索
    */
    public static string GetIconSpriteName(CellType type, int id)
    {
        string iconSpriteName = string.Empty;

        switch (type) {
            case CellType.expand_e:
            case CellType.monster_e:
                break;

            case CellType.gold_e:
                iconSpriteName = "icon_gold";
                break;

            case CellType.freePt_e:
                iconSpriteName = "icon_adpoint";
                break;

            case CellType.paidPt_e:
                iconSpriteName = "icon_mino";
                break;

            case CellType.medal_e:
            {
                Gacha.Ticket ticket = GachaList.GetGachaTicket(id);
                // A medal ticket that GachaList cannot find falls back to the rarity 1 icon.
                iconSpriteName = Gacha.Ticket.GetMedalIconName((null == ticket) ? 1 : ticket.rarity);
                break;
            }

            case CellType.ticket_e:
                iconSpriteName = "icon_ticket";
                break;

            default:
                Debug.LogError("unsupported cell type:{0}", type.ToString());
                break;
        }

        return iconSpriteName;
    }

    // 演出開始
    protected virtual void stampStartCallback()
    {
    }

    // 演出が終わったとき
    protected virtual void stampEndCallback()
    {
    }

    public virtual bool IsAvailable()
    {
        return true;
    }

    public virtual bool IsStampComplete()
    {
        if (!isAcquired) {
            return true;
        }

        // A cell that has not been acquired is complete at once. An acquired cell counts as
        // complete when proceed reaches 0.5, the full STAMP_EFFECT_SEC.
        return (0.5f <= stamp.proceed);
    }

    /**	番号セット	*/
    public void SetNumber(int number)
    {
        UISprite _number = findObject<UISprite>(transform, "number");
        // Only numbers 0..24 change the sprite; the name is zero-padded, so 7 becomes "number07".
        if (null != _number && 0 <= number && number < 25) {
            _number.spriteName = string.Format("number{0:00}", number);
        }
    }

    /**	取得済みに設定	*/
    public void SetAcquired()
    {
        isAcquired = true;
        stamp.proceed = 0;
        // An alpha speed of 2 makes an already acquired stamp fully opaque after 0.25 seconds,
        // half of the effect time.
        stamp.alphaSpeed = 2f;
        stamp.scaleSpeed = 1f;
    }

    /**	新規に設定	*/
    public void SetNewAcquire()
    {
        // This does not set isAcquired, so UpdateNode only animates the cell if SetAcquired was
        // also called. Both methods reset proceed and the speeds, so whichever runs last sets the
        // alpha speed.
        isNew = true;
        stamp.proceed = 0;
        stamp.alphaSpeed = 1f;
        stamp.scaleSpeed = 1f;
    }

    /**	スタンプの初期設定	*/
    public void SetupStamp(float delay)
    {
        // The "stamp" and "icon_get" nodes are optional; when they are missing, the stamp is
        // simply not drawn. ResetStamp leaves the stamp hidden until UpdateNode runs.
        stamp.transform = findObject<Transform>(transform, "stamp");
        if (null != stamp.transform) {
            stamp.iconGet = findObject<UIWidget>(stamp.transform, "icon_get");
        }
        ResetStamp();
        scaleDelaySec = delay;
    }

    /**	スタンプリセット	*/
    public void ResetStamp()
    {
        setStampEnabled(false);
        delayTimeSec = 0f;
        stamp.proceed = 0;
        stamp.alphaSpeed = 1f;
        stamp.scaleSpeed = 1f;
    }

    /**	スタンプ演出の更新	*/
    public void UpdateNode(float dt)
    {
        if (!isAcquired)
            return;

        // スタンプの演出が始まるまで待機させる
        if (isNew && delayTimeSec < scaleDelaySec) {
            // A new stamp waits until the accumulated time reaches scaleDelaySec, and
            // stampStartCallback runs once, on the frame that crosses it. A delay of 0 skips this
            // block, so the start callback never runs.
            delayTimeSec += dt;
            if (delayTimeSec < scaleDelaySec) {
                return;
            }
            stampStartCallback();
        }

        // The effect time is capped at 0.5 seconds, so stampEndCallback and the sound for new
        // stamps trigger once, on the frame that reaches the cap.
        if (stamp.proceed < STAMP_EFFECT_SEC) {
            stamp.proceed = Mathf.Min(stamp.proceed + dt, STAMP_EFFECT_SEC);
            if (STAMP_EFFECT_SEC <= stamp.proceed) {
                stampEndCallback();
                if (isNew) {
                    // スタンプサウンド再生
                    SoundManager.PlaySE(SoundManager.SEID.stock_open_S_e, 1f, 1f, 0);
                }
            }
        }
        if (null != stamp.transform) {
            // Mathf.Lerp clamps its t to 0..1. With an alpha speed of 2, at proceed 0.125
            // alphaTime is 0.25 * 2 = 0.5, giving an alpha of 0.5.
            float alphaTime = Mathf.Lerp(0f, 1f, (stamp.proceed / STAMP_EFFECT_SEC) * stamp.alphaSpeed);
            float scaleTime = Mathf.Lerp(0f, 1f, (stamp.proceed / STAMP_EFFECT_SEC) * stamp.scaleSpeed);

            float alpha = Mathf.Lerp(START_STAMP_ALPHA, END_STAMP_ALPHA, alphaTime);
            // Only new stamps animate their scale: at proceed 0.25, scaleTime is 0.5 and the scale
            // is 1.5. Stamps acquired earlier appear directly at scale 1.
            float scale = (!isNew) ? END_STAMP_SCALE : Mathf.Lerp(START_STAMP_SCALE, END_STAMP_SCALE, scaleTime);

            setStampEnabled(true);
            setStampAlpha(alpha);
            stamp.transform.localScale = Vector3.one * scale;
        }
    }

    /** スタンプの有効/無効を設定
    */
    protected void setStampEnabled(bool isEnable)
    {
        // The enabled flag is written only when it actually changes, so calling this every frame
        // from UpdateNode does not re-set the widget's state.
        if (null != stamp.iconGet && isEnable != stamp.iconGet.enabled) {
            stamp.iconGet.enabled = isEnable;
        }
    }

    /** スタンプのαを設定
    */
    protected void setStampAlpha(float alpha)
    {
        if (null != stamp.iconGet) {
            stamp.iconGet.alpha = alpha;
        }
    }

    #endregion     // Cell Base Process
}
