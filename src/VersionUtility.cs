/*
 * Thin wrappers around Unity GameObject, Transform, Component and WWW calls. Most methods log an
 * error on a null object and return a neutral value instead of calling through: nothing, false,
 * zero or an empty array. The GameObject overloads of GetComponentsInChildren handle an object
 * that is inactive in the hierarchy. They temporarily detach and activate it so its components can
 * be collected, then put its parent and active flag back.
 */
using System;
using UnityEngine;

/// <summary>
/// Version管理クラス
/// </summary>
public static class VersionUtility
{
    //---------------------------------------------------------
    // GameObject
    //---------------------------------------------------------
    /// <summary>
    /// activeの変更
    /// </summary>
    public static void SetActive(GameObject gameObject, bool active)
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return;
        }

        // Sets the object's own active flag; SetActiveSelf below makes the same call.
        gameObject.SetActive(active);
    }

    /// <summary>
    /// activeの取得
    /// </summary>
    public static bool IsActive(GameObject gameObject)
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return false;
        }

        // False when the object or any parent is inactive, unlike IsActiveSelf, which reads only
        // the object's own flag.
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// activeの変更
    /// </summary>
    public static void SetActiveSelf(GameObject gameObject, bool active)
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return;
        }

        gameObject.SetActive(active);
    }

    /// <summary>
    /// activeの取得
    /// </summary>
    public static bool IsActiveSelf(GameObject gameObject)
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return false;
        }

        return gameObject.activeSelf;
    }
    //---------------------------------------------------------
    // Object
    //---------------------------------------------------------
    /// <summary>
    /// シーン上のオブジェクト検索
    /// </summary>
    public static UnityEngine.Object[] FindSceneObjectsOfType(Type type)
    {
        // Unity's FindObjectsOfType, which leaves out inactive objects.
        return UnityEngine.Object.FindObjectsOfType(type);
    }

    //---------------------------------------------------------
    // Transform
    //---------------------------------------------------------

    /// <summary>
    /// 回転
    /// </summary>
    public static void Rotate(Transform transform, Vector3 axis, float angle)
    {
        if (null == transform)
        {
            Debug.LogError("Error Transform is Null");
            return;
        }

        // The angle is taken in radians and converted to degrees before Transform.Rotate; an angle
        // of pi/2 turns by 90 degrees.
        transform.Rotate(axis, angle * Mathf.Rad2Deg);
    }

    /// <summary>
    /// 子オブジェクト数
    /// </summary>
    public static int GetChildCount(Transform transform)
    {
        if (null == transform)
        {
            Debug.LogError("Error Transform is Null");
            return 0;
        }

        return transform.childCount;
    }

    //---------------------------------------------------------
    // Component
    //---------------------------------------------------------

    /// <summary>
    /// 子供に存在する指定のコンポーネントの取得
    /// </summary>
    public static T[] GetComponentsInChildren<T>(Component component) where T : Component
    {
        if( null == component )
        {
            Debug.LogError( "Error Component is Null" );
            // An empty array rather than null, so callers can loop over the result without
            // checking.
            return new T[0];
        }

        return component.GetComponentsInChildren<T>();
    }

    /// <summary>
    /// 子供に存在する指定のコンポーネントの取得
    /// </summary>
    public static T[] GetComponentsInChildren<T>(Component component, bool includeInactive) where T : Component
    {
        if (null == component)
        {
            Debug.LogError("Error Component is Null");
            return new T[0];
        }

        return component.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>
    /// 子供に存在する指定のコンポーネントの取得
    /// </summary>
    public static T[] GetComponentsInChildren<T>(GameObject gameObject) where T : Component
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return new T[0];
        }

        // Active objects are queried directly; Unity's parameterless overload skips inactive
        // children.
        if (gameObject.activeInHierarchy)
            return gameObject.GetComponentsInChildren<T>();

        var parent = gameObject.transform.parent;
        // Detaching first means an inactive ancestor cannot keep the object inactive in the
        // hierarchy while it is switched on.
        gameObject.transform.parent = null;
        bool prev = gameObject.activeSelf;
        // Making it active can run its components' enable callbacks, and restoring the flag can
        // run their disable callbacks.
        gameObject.SetActive(true);
        var components = gameObject.GetComponentsInChildren<T>();
        gameObject.SetActive(prev);
        // Parent and active flag are restored in reverse order of change; assigning
        // transform.parent keeps the world position.
        gameObject.transform.parent = parent;
        return components;
    }

    /// <summary>
    /// 子供に存在する指定のコンポーネントの取得
    /// </summary>
    public static T[] GetComponentsInChildren<T>(GameObject gameObject, bool includeInactive) where T : Component
    {
        if (null == gameObject)
        {
            Debug.LogError("Error GameObject is Null");
            return new T[0];
        }

        if (gameObject.activeInHierarchy)
            return gameObject.GetComponentsInChildren<T>(includeInactive);

        var parent = gameObject.transform.parent;
        gameObject.transform.parent = null;
        bool prev = gameObject.activeSelf;
        gameObject.SetActive(true);
        // Same detach and activate sequence as the overload above, with includeInactive passed
        // through.
        var components =  gameObject.GetComponentsInChildren<T>( includeInactive );
        gameObject.SetActive(prev);
        gameObject.transform.parent = parent;
        return components;
    }

    //---------------------------------------------------------
    // World Wide Web
    //---------------------------------------------------------

    /// <summary>
    /// WWW 再利用
    /// </summary>
    public static bool WWWDispose( WWW www )
    {
        if( null == www )
            return false;

        // Returns true only after disposing a non-null object; null gives false with no log.
        www.Dispose();
        return true;
    }
}
