/*
 * Provides the shared base for home-screen widgets. InitHomeWidgetSystem fills static references
 * (common view, screen setting, GUI manager) that every widget shares, and must run before any
 * widget loads UI or adjusts its aspect; ExitHomeWidgetSystem clears them again. InitWidget stores
 * the top-level UI reference and the transforms, ensures a UIMessageRoot exists, then calls the
 * subclass hooks initialize and setMultiAspect in that order. Subclasses load prefabs from under
 * the Home path, route input through bindInputEvent to the message root, and ask the top UI for
 * screen transitions.
 */
using System;

using UnityEngine;

public abstract class HomeWidget : ComponentBase
{
    ///////////////////////////
    // abstract
    protected virtual void initialize() { }
    protected virtual void setMultiAspect() { }
    public virtual void UpdateWidget() { }

    // [Home] TopレベルのUiに対して遷移要求
    protected bool transitionModeQuest(ModeQuest.MenuId toMenuId, object toParam)
    {
        // Delegates to the top UI stored by InitWidget, so this only works after InitWidget has
        // run.
        return iHomeTop.TransitionModeQuest(toMenuId, toParam);
    }
    protected bool transitionAchievement(object toParam)
    {
        return iHomeTop.TransitionAchievement(toParam);
    }

    public virtual void ShowWidget(bool isShow)
    {
        VersionUtility.SetActive(gameObject, isShow);
    }

    public virtual bool IsWidgetActive()
    {
        return VersionUtility.IsActive(gameObject);
    }

    protected GameObject loadHomeUI(string prefabName, Transform parent = null)
    {
        string path = GetGUIPath(prefabName);
        // With no parent given, the UI goes under this widget's cached transform, which InitWidget
        // sets; guiMng must already be set by InitHomeWidgetSystem.
        var ret = guiMng.InstantiateUI(path, parent ?? cachedTrs);
        if (null == ret)
        {
            Debug.LogError("loadHomePrefab:{0} is not found", path);
        }

        return ret;
    }

    protected static string GetGUIPath(string prefabName)
    {
        // For example, prefab WidgetBanner becomes Home/WidgetBanner.
        return string.Format("{0}/{1}", HOME_PREFAB_PATH, prefabName);
    }


    public virtual void SetPosition(Vector3 pos)
    {
        // Moves only the first BoxCollider found on this object or its children, not the widget
        // root; does nothing when there is none.
        var boxCol = gameObject.GetComponentInChildren<BoxCollider>();
        if (null != boxCol)
        {
            boxCol.gameObject.transform.localPosition = pos;
        }
    }

    protected void bindInputEvent(GameObject targetObj, UIMessage.Event kind, UIMessage.EventHandler method)
    {
        // A null target or handler is ignored silently.
        if (null == targetObj || null == method) {
            return;
        }

        if (null == messRoot) {
            createMessageRoot();
        }

        // An existing UIMessage is detached from the root before being re-added with the new
        // handler; otherwise one is added to the first BoxCollider's object, and with neither the
        // binding is dropped.
        var uiMessage = targetObj.GetComponentInChildren<UIMessage>();
        if (null != uiMessage) {
            messRoot.DeleteMessage(uiMessage);
        }
        else
        {
            var collider = targetObj.GetComponentInChildren<BoxCollider>();
            if (null != collider)
            {
                uiMessage = collider.gameObject.AddComponent<UIMessage>();
            }
        }

        if (null != uiMessage)
        {
            uiMessage.SetEventHandler(kind, method);
            messRoot.AddMessage(uiMessage);
        }
    }

    public void SetInputEnabled(bool sw)
    {
        // Before a message root exists this is a no-op.
        if(null == messRoot){
            return;
        }
        messRoot.IsEnabled = sw;
    }


    private void createMessageRoot()
    {
        if (null != messRoot) {
            return;
        }

        // Reuses a UIMessageRoot already on the object; CallInitialize runs only on a newly added
        // one.
        messRoot = gameObject.GetComponent<UIMessageRoot>();
        if (null == messRoot) {
            messRoot = gameObject.AddComponent<UIMessageRoot>();
            messRoot.CallInitialize();
        }
    }

    // 初期化
    public void InitWidget(IHomeTop home)
    {
        iHomeTop = home;
        // These fields and the message root are ready before initialize runs, because subclasses
        // load UI and bind input inside it.
        cachedTrs = transform;
        widgetRoot = cachedTrs.parent;
        createMessageRoot();
        initialize();
        setMultiAspect();
    }
    // Widget System 初期化
    public static void InitHomeWidgetSystem(CommonView cv)
    {
        Configure conf = AccessInstance<Configure>.access();
        commonView = cv;
        screenSetting = conf.GetComponent<ScreenSetting>();
        guiMng = Singleton<GUIManager>.GetInstance();
    }
    // Widget System 終了
    public static void ExitHomeWidgetSystem()
    {
        commonView = null;
        screenSetting = null;
        guiMng = null;
    }
    // Widget の破棄
    public void DestructWidget()
    {
        GameObject.Destroy(gameObject);
    }


    protected IHomeTop iHomeTop;    // Top Uiへの参照
    protected Transform widgetRoot;
    protected Transform cachedTrs;
    protected UIMessageRoot messRoot;

    protected static CommonView commonView;
    protected static ScreenSetting screenSetting;
    protected static GUIManager guiMng;

    private const string HOME_PREFAB_PATH = "Home";
}
