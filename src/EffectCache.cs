/*
 * Keeps EffectPlayer instances grouped in lists keyed by each player's name, so effects of one
 * kind can be looked up or destroyed together. addEffectMap fills the map, and the find methods
 * only read it. The find methods return null, or an empty array, when the map is null, empty or
 * lacks the name. The release methods and UpdateAndReleaseDeadObject destroy the game objects of
 * the players they drop. releaseEffectMap sets the map to null, after which the methods that check
 * for null return early.
 */
using System.Collections.Generic;
using System;

//=============================================================================
/** キャッシュ
    種別毎に、リストで管理する.
*/
//=============================================================================
public class EffectCache
{
    /// <summary>
    /// The key is the player's name when it was added; renaming a player later does not move it to
    /// another list.
    /// </summary>
    Dictionary<string, List<EffectPlayer>> effectMap = new Dictionary<string, List<EffectPlayer>>();

    public EffectCache()
    {

    }

    /**
        全エフェクトに処理を適用.
    */
    public void forEach(Action<EffectPlayer> action)
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return;
        }

        foreach (List<EffectPlayer> list in effectMap.Values)
        {
            // Lists are visited in dictionary order, and players within a list in the order they
            // were added.
            list.ForEach(action);
        }
    }

    /**
        名前完全一致でマップ検索.
        @note   エフェクトキャンセル時等
    */
    public EffectPlayer find(string name, Predicate<EffectPlayer> match)
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return null;
        }

        if (false == effectMap.ContainsKey(name))
        {
            return null;
        }
        return effectMap[name].Find(match);
    }

    /**
        active=falseのオブジェクトを検索する.
    */
    public EffectPlayer findDisable(string name)
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return null;
        }

        if (false == effectMap.ContainsKey(name))
        {
            return null;
        }
        // Returns the first player, in the order added, whose enabled flag is off, or null if
        // every player under the name is enabled.
        return effectMap[name].Find( ep => ep.enabled==false );
    }

    /**
        名前完全一致でマップ検索.
        @note   検出全てを配列で返す
    */
    public EffectPlayer[] findArray(string name)
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return new EffectPlayer[0];
        }

        if (false == effectMap.ContainsKey(name))
        {
            return new EffectPlayer[0];
        }
        // Returns a copy of the list, so callers can change the array without altering the cache.
        return effectMap[name].ToArray();
    }

    /**
        リリース
        @note プール解放で使用.
    */
    public void releaseFromName(string name)
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return;
        }

        if (false == effectMap.ContainsKey(name))
        {
            return;
        }

        List<EffectPlayer> list = effectMap[name];
        foreach (EffectPlayer ep in list)
        {
            // Unity runs Destroy at the end of the frame, so the objects still exist at this
            // point; the cache drops its references at the Clear and Remove below.
            UnityEngine.Object.Destroy(ep.gameObject);
        }

        list.Clear();
        effectMap.Remove(name);
    }

    public void addEffectMap(EffectPlayer ep)
    {
        List<EffectPlayer> list;
        // Players with the same name share one list; the same instance is not checked for and
        // would be added twice.
        if (effectMap.ContainsKey(ep.name))
        {
            list = effectMap[ep.name];
        }
        else
        {
            list = new List<EffectPlayer>();
            effectMap.Add(ep.name, list);
        }
        list.Add(ep);
    }

    public void releaseEffectMap()
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return;
        }
        
        foreach (List<EffectPlayer> list in effectMap.Values)
        {
            foreach (EffectPlayer ep in list)
            {
                UnityEngine.Object.Destroy(ep.gameObject);
            }
        }

        effectMap.Clear();
        // Setting null makes later forEach, find and update calls stop at their null check.
        effectMap = null;
    }

    /**
        生存していないオブジェクトを抽出.
        @note   個別改変用.
    */
    public EffectPlayer findNegativeEffect(string name)
    {
        if (null == effectMap || 0 >= effectMap.Count)
        {
            return null;
        }

        if (false == effectMap.ContainsKey(name))
        {
            return null;
        }

        // IsAliveしていないもの.
        foreach (EffectPlayer ep in effectMap[name])
        {
            // Returns the first player, in the order added, that IsAlive reports as not alive.
            if (ep.IsAlive()) continue;
            return ep;
        }

        return null;
    }

    private bool UpdateAndDestroyNegativeTime(EffectPlayer ep)
    {
        // 処理時間に達していなければ何もしない.
        if (false == ep.UpdateNegativeTime())
        {
            // Returning false keeps the player in its list.
            return false;
        }

        UnityEngine.Object.Destroy(ep.gameObject);
        // RemoveAll treats true as the signal to drop this player from its list.
        return true;        // 消去フラグ on
    }

    /**
        死んでいるエフェクトを更新し、リリースしていく.
        @note   個別改変用.
    */
    public void UpdateAndReleaseDeadObject()
    {
        if (null == effectMap || 0 == effectMap.Count)
        {
            return;
        }

        // !!! 注意 : foreach の途中で Remove できないので対象keyを格納.
        List<string> removeKeys = new List<string>();

        // Only the lists change inside this loop, not the dictionary, so enumerating Keys stays
        // valid.
        foreach (string key in effectMap.Keys)
        {
            List<EffectPlayer> list = effectMap[key];

            // 容量が半端なくでかいの RemoveAll で処理する
            list.RemoveAll( ep => UpdateAndDestroyNegativeTime(ep) );

            // 空になってればキー自体切り捨てる
            if (0 >= list.Count)
            {
                // For example, if both players under a key reach their time in this call, the list
                // becomes empty and the key is queued for removal.
                removeKeys.Add(key);
            }
        }

        // 空になった要素をまとめて消去.
        removeKeys.ForEach( key => effectMap.Remove(key) );
    }
}
