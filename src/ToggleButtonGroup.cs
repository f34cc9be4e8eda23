/*
 * Keeps a set of ToggleButtons as a radio group, matched by GameObject name. Awake gives each
 * button a UIMessage; BindMessage or BindDragMessage then registers click or drag handlers on a
 * given object, and each assigns _messRoot, so the later call replaces the earlier root. A click
 * on an unpressed button asks ClickHandler whether to accept it and, if it is accepted or
 * ChangeCurrentFlag is set, ChangeCurrent presses that button and releases the rest.
 */
using System;
using ObneRix;
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("ObneRix/UI/ToggleButtonGroup")]
public class ToggleButtonGroup : MonoBehaviour
{
    private OnClick _clickDelegate;
    public ToggleButton[] group;
    private OnDrag _dragDelegate;
    private UIMessageRoot _messRoot;
    /** 変更されたグループ変更するかどうか */
    private bool changeCurrentFlag;

    private void Awake()
    {
        if (group != null)
        {
            int count = group.Length;
            GameObject btnGO = null;
            UIMessage tempMessage = null;
            for (int i = 0; i < count; i++)
            {
                // Every entry must be assigned, since its gameObject is read directly; a button
                // without a UIMessage gets one added and initialised.
                btnGO = group[i].gameObject;
                tempMessage = btnGO.GetComponent<UIMessage>();
                if (tempMessage == null)
                {
                    tempMessage = btnGO.AddComponent<UIMessage>();
                    tempMessage.CallInitialize();
                }

            }
        }
    }

    public void BindMessage(GameObject go)
    {
        if (go != null)
        {
            this._messRoot = UIMessageManager.BindButtonMessage<ToggleButton>(null, go, new UIMessage.EventHandler(this.onButtonClick), null, null, null);
        }
    }

    public void BindDragMessage(GameObject go)
    {
        if (go != null)
        {
            this._messRoot = UIMessageManager.BindButtonMessageSub<ToggleButton>(null, go, null, null, new UIMessage.EventHandler(this.onButtonDrag), null, null);
        }
    }

    private bool onButtonClick(UIMessage instance, object obj)
    {
        GameObject go = instance.gameObject;
        ToggleButton button = go.GetComponent<ToggleButton>();
        if ((this._clickDelegate == null) || (button == null))
        {
            return false;
        }
        // A click on the already selected button is ignored, so the handler is not called again.
        if (button.IsPressed)
        {
            return false;
        }
        bool flag = this._clickDelegate.Invoke(go.name);
        // ChangeCurrentFlag forces the selection to move even when the handler returns false; the
        // handler's result is still what is returned.
        if (!changeCurrentFlag && !flag)
        {
            return false;
        }
        this.ChangeCurrent(go.name);
        // The message root is re-enabled and the confirm sound played only when the selection
        // changes.
        this._messRoot.IsEnabled = true;
        SoundManager.PlaySE(SoundManager.SEID.ok_e, 1, 1, 0);
        return flag;
    }

    private bool onButtonDrag(UIMessage instance, object param)
    {
        GameObject go = instance.gameObject;
        ToggleButton button = go.GetComponent<ToggleButton>();
        if ((this._dragDelegate == null) || (button == null))
        {
            return false;
        }
        // A drag goes through only when the handler returns true, which also re-enables the
        // message root; pressed state is left untouched.
        if (!this._dragDelegate.Invoke(go.name, param))
        {
            return false;
        }
        this._messRoot.IsEnabled = true;
        return true;
    }

    public void ChangeCurrent(string name)
    {
        int count = group.Length;
        GameObject go = null;
        for (int i = 0; i < count; i++)
        {
            go = group[i].gameObject;
            // Matching is by name, so several buttons with the same name all end up pressed, and
            // an unmatched name releases every button.
            if (go.name != name)
            {
                group[i].IsPressed = false;
            }
            else
            {
                group[i].IsPressed = true;
            }
        }
    }

    public ToggleButton GetToggleButton(string name)
    {
        int count = group.Length;
        GameObject go = null;
        for (int i = 0; i < count; i++)
        {
            go = group[i].gameObject;
            // Returns the first button with that name, or null if none matches.
            if (go.name == name)
            {
                return group[i];
            }
        }

        return null;
    }

    public void SetActiveButton(string name, bool active)
    {
        int count = group.Length;
        GameObject go = null;
        for (int i = 0; i < count; i++)
        {
            go = group[i].gameObject;
            if (go.name != name)
            {
                continue;
            }
			// Only the first match is shown or hidden.
			VersionUtility.SetActive(go, active);
            break;
        }
    }

    /// <summary>
    /// ボタンの数を返します。
    /// </summary>
    public int GetButtonCount()
    {
        if (group == null)
        {
            return 0;
        }
        return group.Length;
    }

    public OnClick ClickHandler
    {
        get
        {
            return this._clickDelegate;
        }
        set
        {
            this._clickDelegate = value;
        }
    }
    public OnDrag DragHandler
    {
        get
        {
            return this._dragDelegate;
        }
        set
        {
            this._dragDelegate = value;
        }
    }
    public bool ChangeCurrentFlag
    {
        get
        {
            return this.changeCurrentFlag;
        }
        set
        {
            this.changeCurrentFlag = value;
        }
    }
    public bool isButtonEnabled
    {
        get
        {
            // Reads false until a Bind method has set the message root, and setting it before then
            // is ignored.
            return ((this._messRoot != null) && this._messRoot.IsEnabled);
        }
        set
        {
            if (this._messRoot != null)
            {
                this._messRoot.IsEnabled = value;
            }
        }
    }

    public delegate bool OnClick(string name);
    public delegate bool OnDrag(string name, object obj);
}
