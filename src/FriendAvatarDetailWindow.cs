/*
 * Shows a friend's nickname and level in labels and places an avatar frame over a placeholder
 * child named "frame", giving that frame the same friend info. awakeWindow builds the frame, so it
 * must run before Info is assigned.
 */
using UnityEngine;

public class FriendAvatarDetailWindow : PrefabWindowBase
{

    private FriendData.Info mInfo;
    public FriendData.Info Info
    {
        get { return mInfo; }
        // The setter uses iconFrame, which awakeWindow creates, so it relies on awakeWindow having
        // run first.
        set
        {
            mInfo = value;
				
            //ユーザ名
            this.getWidget<UILabel> ("name").text = mInfo.nickname;
            //ランク
            this.getWidget<UILabel> ("rank").text = mInfo.level.ToString ();

            iconFrame.Info = mInfo;
        }
    }

	//サブアバター
    AvatarFrame iconFrame;

    protected override void awakeWindow ()
    {
        Transform frame = _windowRoot.Find ("frame");
        GUIManager.SetWidgetEnabled<UIWidget>(frame.gameObject, false);


        // The placeholder only supplies the position. Its widgets are disabled and it is hidden
        // once the new frame is placed there, with the frame's scale reset to one.
        GameObject obj = Singleton<GUIManager>.GetInstance ().InstantiateUI ("AvatarFrame", _windowRoot);
        //フレームがあったらそのトランスフォームを取って、自分に適用
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = frame.localPosition;

        iconFrame = obj.AddComponent<AvatarFrame> ();
        iconFrame.FrameViewMode = AvatarFrame.ViewMode.normal_e;
        iconFrame.ActiveButton = false;

        VersionUtility.SetActive (frame.gameObject, false);
    }

    protected override void startWindow ()
    {
    }

    protected override void updateWindow ()
    {
    }

    protected override void destroyWindow ()
    {
    }
}
