/*
 * Gives MonsterModel the world positions used to place effects and the model, plus the encounter
 * motion and a death-state check. Bone-based points fall back to the model's own position when
 * that bone was not found at load. Offsets are multiplied by the model's rotation, so they are
 * measured along the model's own axes rather than world axes.
 */
using UnityEngine;

/// <summary>
/// MonsterModelの配置・位置の取得と、登場・死亡モーション.
/// </summary>
public partial class MonsterModel
{
    /// <summary>PlayAnimationに渡す戦闘モーションの番号</summary>
    public enum AnimeID
    {
        /// <summary>登場(見せ場のモーション)</summary>
        Intro = (int)Motion_b.ACCENT,
    }

    /// <summary>配置先(親)の上に置き直す: 位置はdefaltPos、回転はなし</summary>
    public void ResetTransform()
    {
        // Puts the model back at defaltPos relative to its parent, with no rotation.
        LocalPos = defaltPos;
        LocalRot = Quaternion.identity;
    }

    /// <summary>モデルの位置(ワールド)</summary>
    public Vector3 GetPosition()
    {
        return transform.position;
    }

    /// <summary>モデルの向き(ワールド)</summary>
    public Vector3 GetForward()
    {
        return transform.forward;
    }

    /// <summary>ルートの位置(ワールド). ルートのボーンがなければモデルの位置</summary>
    public Vector3 GetRootPosition()
    {
        return (null != rootTrn) ? rootTrn.position : transform.position;
    }

    /// <summary>ルートからモデルの向きでoffsetだけずらした位置(ワールド)</summary>
    public Vector3 GetRootTranslatePoint(Vector3 offset)
    {
        // For example, an offset of (0, 0, 1) gives a point one unit in front of the root, in the
        // direction the model faces.
        return GetRootPosition() + transform.rotation * offset;
    }

    /// <summary>頭上からモデルの向きでoffsetだけずらした位置(ワールド)</summary>
    public Vector3 GetTopTranslatePoint(Vector3 offset)
    {
        return GetTopPosition() + transform.rotation * offset;
    }

    /// <summary>エフェクトの表示位置タイプの位置(ワールド). World(ワールド原点)と不明なタイプは原点</summary>
    public Vector3 GetPositionByType(EffectPlayer.Type type)
    {
        switch (type)
        {
        case EffectPlayer.Type.Root_e:
            return GetRootPosition();
        case EffectPlayer.Type.Center_e:
            // The center is measured from the transform position, not the root, raised by half of
            // Height.
            return GetPosition() + Vector3.up * (Height * 0.5f);
        case EffectPlayer.Type.Hip_e:
            return GetHipPosition();
        case EffectPlayer.Type.Breast_e:
            return GetBreastPosition();
        case EffectPlayer.Type.Hand_R_e:
            return (null != handRTrn) ? handRTrn.position : GetPosition();
        default:
            // Any type not listed returns the world origin, not a point on the model.
            return Vector3.zero;
        }
    }

    /// <summary>エフェクトの表示位置タイプの位置の1軸(EffectPlayer.TARGET_X/Y/Z)</summary>
    public float GetPositionByType(EffectPlayer.Type type, int axis)
    {
        // axis indexes the Vector3, so it must be 0, 1 or 2; any other value makes Unity's indexer
        // throw.
        return GetPositionByType(type)[axis];
    }

    /// <summary>レイドボス登場: 登場モーションの後に待機へ</summary>
    public void PlayRaidEncount()
    {
        // Without an Animation component or the intro clip, the monster goes straight to idle.
        if (null == anims || !BattleAnimationExits((int)AnimeID.Intro))
        {
            PlayIdle();
            return;
        }
        PlayAnimation((int)AnimeID.Intro);
        // The idle is queued, so it fades in only after the intro finishes.
        CrossFadeQueuedIdle();
    }

    /// <summary>死亡の演出中か(倒れるモーション・消える演出の途中)</summary>
    public bool IsPlayDeath()
    {
        // True only for the four dying and fading states listed here.
        switch (state)
        {
        case State.DieBefore_e:
        case State.FadeOutDieBefore_e:
        case State.DieReduction_e:
        case State.FadeOutDie_e:
            return true;
        default:
            return false;
        }
    }
}
