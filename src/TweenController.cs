/*
 * Plays groups of UITweeners found under this object, where a group is the tweener's tweenGroup
 * number. Awake collects them, sorts them by delay plus duration from longest to shortest and
 * disables them all. StartTween relies on that order to attach the finish callback to the tween
 * that ends last.
 */
using System.Collections.Generic;
using UnityEngine;

public class TweenController : MonoBehaviour
{
    protected List<UITweener> _listTween;

    /// <summary>
    /// 標準のTweenグループ番号
    /// </summary>
    public enum TweenIndex
    {
        OPEN = 0,       // 開く
        CLOSE = 2,      // 閉じる
    }

    /// <summary>
    /// グループ番号のTweenを最初から再生する. 終了通知はグループで一番最後に終わるTweenに付ける.
    /// stopOthersなら他のグループ(0～2)のTweenを止める.
    /// </summary>
    /// <returns>再生したTweenがあればtrue</returns>
    public bool StartTween(int groupNo, UITweener.OnFinished onFinished = null, bool stopOthers = true)
    {
        bool started = false;
        _listTween.ForEach((obj) =>
        {
            if (obj.tweenGroup == groupNo)
            {
                // Awakeで長い順に並べてあるので最初に見つかったものが最後に終わる
                if (!started)
                {
                    // Only the first match gets onFinished. Example: with tweens ending at 0.6 s
                    // and 0.3 s in one group, the 0.6 s one comes first after sorting and receives
                    // the callback.
                    obj.onFinished = onFinished;
                }
                obj.Reset();
                obj.enabled = true;
                started = true;
            }
            else if (stopOthers && 0 <= obj.tweenGroup && obj.tweenGroup <= 2)
            {
                // Only groups 0 to 2 are stopped; tweens with other group numbers keep running.
                obj.enabled = false;
            }
        });
        return started;
    }

    /// <summary>
    /// 進行中のTweenを強制停止する
    /// </summary>
    public void StopTween()
    {
        
        _listTween.ForEach((obj) =>
        {
            obj.enabled = false;
        });
    }

    /// <summary>
    /// Tweenを取得する
    /// </summary>
    public T GetTweener<T>(string objName) where T : UITweener
    {
        T tweenObject = _listTween.Find((obj) =>
        {
            if (obj is T && obj.name == objName)
            {
                return true;
            }
            return false;
        }) as T;

        return tweenObject;
    }

    private void Awake()
    {
        _listTween = new List<UITweener>();
        _listTween.AddRange(VersionUtility.GetComponentsInChildren<UITweener>(gameObject));
        // Descending order, so a tween that ends later sorts first.
        _listTween.Sort((a, b)=>{
            if (a.delay + a.duration < b.delay + b.duration)
			{
				return 1;
			}
			else if (a.delay + a.duration > b.delay + b.duration)
			{
				return -1;
			}
			else
			{
				return 0;
			}
        });
        _listTween.ForEach((obj)=>{
            obj.enabled = false;
        });
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
    
    /// <summary>
    /// 進行中のTweenのがあればtrueを返す
    /// </summary>
    public bool CheckStartedTween(int groupNo)
    {
        // Checks only the first tween of the group in sorted order, which is the longest one.
        UITweener tween = _listTween.Find((obj) => obj.tweenGroup == groupNo);
        if (null == tween)
        {
            return false;
        }
        return tween.enabled;
    }

    /// <summary>
    /// 進行中のTweenがあればtrueを返す
    /// </summary>
    public bool CheckStartedTween()
    {
        UITweener tween = _listTween.Find((obj) => obj.enabled);
        return (null != tween);
    }
}
