/*
 * Data record holding the friend entry that a FriendListItem row displays.
 */
using UnityEngine;

//  フレンドリスト情報クラス
public class FriendListItemInfo : ListItemInfo
{
    private FriendData.Info fInfo;

    public FriendData.Info FriendInfo
    {
        get { return fInfo; }
        set { fInfo = value; }
    }
}
