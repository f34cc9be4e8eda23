/*
 * Serves as a list view for debug text rows and also fetches the friend list from the server.
 * loadFriendListReq posts "GetFriendList" and sets the status to waiting. responcePacket later
 * moves the status to complete or error, and on success stores the decoded list. getFriendList
 * reads the stored list.
 */
using UnityEngine;
using System.Collections.Generic;

/**
	リストビュー本体
 */
public class DebugTextListView : ListViewBase
{
    /// <summary>
    /// Row pitch used by repositionItem; with offset_y at 0, each item sits 103 units from the
    /// next.
    /// </summary>
    static readonly int cellHeight = 103;
    private FriendData.List friendList;			// フレンドリストデータ

    //--------------------------------------------------------------------------
    // フレンドリスト取得
    //--------------------------------------------------------------------------
    public void loadFriendListReq()
    {
        InitPacket();
        post("GetFriendList");
        status = Status.waiting_e;
    }

    public FriendData.Info[] getFriendList()
    {
        // friendList stays null until a success response arrives, so this should be read only
        // after that.
        return friendList.friendList;
    }

    //--------------------------------------------------------------------------
    //リストを綺麗に並び変える。
    //--------------------------------------------------------------------------
    public void repositionItem()
    {
        int offset_y = 0;
        repositionItem( cellHeight + offset_y );
    }

    //--------------------------------------------------------------------------

    protected override void listHandleAwake()
    {
        base.listView.name = "DebugTextListView";
    }
    protected override void listHandleUpdate()
    {
    }
    protected override void listHandleDestroy()
    {
	}

    //--------------------------------------------------------------------------
    // パケット受信レスポンス
    //--------------------------------------------------------------------------
    protected override void responcePacket( Result resultCode, string result_data )
    {
        switch( resultCode )
        {
            case Result.success_e:
                {
                    // The decoded list is kept here and also handed to FriendData.SetFriendData.
                    friendList = Server.JsonDecode<FriendData.List>( result_data );

                    FriendData.SetFriendData( friendList );

                    status = Status.complete_e;
                }
                break;
            // Completes without decoding, so friendList keeps whatever it held before.
            case Result.same_version_e:
                // バージョンが同じだった。
                status = Status.complete_e;
                break;
            // The status is left unchanged here, so it remains waiting.
            case Result.network_error_e:
                // リトライ
                break;
            case Result.unknown_error_e:
                // リトライしても駄目だった
                status = Status.error_e;
                break;
        }
    }
}
