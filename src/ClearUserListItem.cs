/*
 * List row that displays one quest clear record. AwakeItem finds the labels and replaces the
 * avatar and monster placeholders with generated frames, and the ClearUserInfo setter writes a
 * record into them. ItemInfo binds the row to a list entry, takes it out of recycling and moves it
 * to the entry's position, or clears the record when unbound. AwakeItem must have run before a
 * record is assigned, because the setter writes straight into the widgets it found.
 */
using UnityEngine;
using System;


public class ClearUserListItem : ListViewItem
{
	UISprite baseSpr;
	AvatarFrame avatarFrame;
	MonsterFrame monsterFrame;
	UILabel playerName;
	UILabel rank;
	UILabel score;
	UILabel totalPowerLabel;

	//ランキング情報
	ClearUserData.Info qInfo;
	
	override protected void AwakeItem(){
		createDragObject();
		GUIManager guiMnt = Singleton<GUIManager>.GetInstance();
		Transform transAvatar;
		Transform transParent = this.gameObject.transform;

		UIPanel panel = this.gameObject.GetComponent<UIPanel>();
		if(panel != null){
			Destroy(panel);
		}

		baseSpr = findComponent<UISprite>("Background");
		playerName = findComponent<UILabel>("name");
		rank = findComponent<UILabel>("rank");

		score = findComponent<UILabel>("score");

		totalPowerLabel = findComponent<UILabel>("totalpower/totalpower");

		UILabel totalPowerTitle = findComponent<UILabel>("totalpower/string_total");
		if(totalPowerTitle != null)
		{
			totalPowerTitle.text = Localization.instance.Get("TotalPower"); // "総合力";
		}

		// Each placeholder is used as the template for a generated frame and then destroyed,
		// leaving only the frame.
		transAvatar = transParent.Find("avatar");
		avatarFrame = guiMnt.CreateAvatarFrame(transParent, transAvatar);
		avatarFrame.gameObject.AddComponent<UIDragPanelContents>();
		avatarFrame.ActiveButton = false;
		if(transAvatar != null){
			Destroy(transAvatar.gameObject);
		}
		
		transAvatar = transParent.Find("monster");
		// The leader frame is shown in helper mode with its button and collider off, so it does
		// not respond to taps of its own.
		monsterFrame = guiMnt.CreateMonsterFrame<MonsterFrame>(transParent, transAvatar);
		monsterFrame.FrameViewMode = MonsterFrame.ViewMode.helper_e;
		monsterFrame.gameObject.AddComponent<UIDragPanelContents>();
		monsterFrame.ActiveButton = false;
		
		BoxCollider collider = monsterFrame.gameObject.GetComponent<BoxCollider>();
		if (null != collider)
		{
			collider.enabled = false;
		}

		if(transAvatar != null){
			Destroy(transAvatar.gameObject);
		}

	}
	
	override protected void DestroyItem(){
	}
	
	public ClearUserData.Info ClearUserInfo
	{
		get{return qInfo;}
		
		set 
		{
			qInfo = value;
			// A null record is stored, but the labels keep showing whatever they showed before.
			if (qInfo == null)
			{
				return;
			}

			playerName.text = qInfo.nickname;
			rank.text = qInfo.level.ToString();

			TeamTotalPower.SetLabelTotalPower(totalPowerLabel, qInfo.totalPower);

			uint shour;

			//1日以上クリアに時間がかかるクエストもあるので、
			//表示では24時間以上の場合は23:59:59と表示する。
			int battleTime = (int)qInfo.battleTime;
			// Times of 24 hours or more are clamped to 86399 seconds so the display stops at
			// 23:59:59 instead of TimeSpan.Hours wrapping; 90000 becomes 86399, while 4000 shows
			// as 01:06:40.
			battleTime = (battleTime < (24 * 3600)) ? battleTime : (24 * 3600 - 1);
			TimeSpan ts = new TimeSpan(0, 0, battleTime);

			score.text = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
			
			shour = (uint)qInfo.avatarId;
			avatarFrame.AvatarId = shour;
			
			monsterFrame.Info = qInfo.leader;
		}
	}
	
	/* Virtual */
	public override UIWidget VisibleWidget {
		get {
			return this.baseSpr;
		}
	}
	public ClearUserListItemInfo ItemInfo {
		get { return itemInfo as ClearUserListItemInfo; }
		set {
			// The old entry is unhooked first, so an entry never keeps pointing at a row that has
			// been handed to another entry.
			if( null != itemInfo )
					itemInfo.ListItem = null;
			itemInfo = value;
			if( null != itemInfo ){
				itemInfo.ListItem = this;
				// A bound row is taken out of the pool that clearUserItemInfoUpdate picks free
				// rows from.
				this.CanBeRecycled = false;
				ClearUserListItemInfo fli = itemInfo as ClearUserListItemInfo;
				this.ClearUserInfo = ((null != fli) ? fli.ClearUserInfo : null );
				this.gameObject.transform.localPosition = itemInfo.LocalPosition;
			}
			else{
				this.ClearUserInfo = null;
			}
		}
	}

}
