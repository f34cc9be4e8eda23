/*
 * Fills a login bonus stamp panel with header and footer text, a vertical stack of up to three
 * rows for stamp cells just obtained, and one row previewing the next bonus. SetStampBonus counts
 * the run of new cells from the given index. setNewGetBonus clones the "node_bonus" row once per
 * counted cell and spaces the rows around the row's original height. setBonusNode then fills each
 * row's label and icon according to the bonus type. guiMng is fetched in initComponent and is
 * needed whenever a row shows a monster.
 */
using UnityEngine;

public class AdditionalBonusStamp : ComponentBase
{
	/// <summary>
	/// Upper bound on rows built for newly obtained bonuses; new cells beyond it get no row of
	/// their own.
	/// </summary>
	protected const int MAX_BONUS_NODE = 3;
	/// <summary>
	/// Vertical distance between stacked bonus rows, in local units.
	/// </summary>
	protected const float LINE_SPAN = 116f;

	protected GUIManager guiMng;

	public AdditionalBonusStamp(){}

	public void SetStampBonus(int newGetIndex, StampSheet.CellInfo[] ci)
	{
		Transform thisTr = base.transform;
		Transform tr;
		int setCount = 0;
		int count = (ci == null) ? 0 : ci.Length;

		//ヘッダー、フッター
		setLabel(thisTr, "string_header", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusStampHeader"));
		setLabel(thisTr, "string_footer", TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusStampFooter"));

		// 取れるボーナス
		tr = findObject<Transform>(thisTr, "node_bonus" );
		if(null == tr){ return; }

		// An empty array or an out-of-range index hides the obtained-bonus row and returns before
		// the next-bonus row is filled.
		if(0 == count || newGetIndex < 0 || count <= newGetIndex)
		{
			VersionUtility.SetActive(tr.gameObject, false);
			return;
		}
		else
		{
			// Counts the consecutive isNew cells starting at newGetIndex; the first cell that is
			// not new ends the run.
			for(int i=newGetIndex;i<count;i++)
			{
				if(false == ci[i].isNew){ break; }
				++setCount;
			}
			// With no new cells the row is hidden, and setNewGetBonus then returns at once because
			// its count is zero.
			if(0==setCount)
			{
				VersionUtility.SetActive(tr.gameObject, false);
			}

			if( MAX_BONUS_NODE < setCount ){

				setCount = MAX_BONUS_NODE;
			}

			float offsetY = setNewGetBonus(tr, newGetIndex, setCount, ci);
		}
		
		// 取れないボーナス
		tr = findObject<Transform>(thisTr, "node_bonus_next");
		if(null == tr){ return; }

		// The preview shows the cell right after the counted ones and wraps to the first cell past
		// the end. Example: with 7 cells, index 5 and two new cells, 5+2=7 reaches the end, so
		// ci[0] is shown.
		if(count <= (newGetIndex+setCount))
		{
			setBonusNode(tr, ref ci[0]);
		}
		else
		{
			setBonusNode(tr, ref ci[newGetIndex+setCount]);
		}
	}

	protected float setNewGetBonus(Transform org, int startIdx, int count, StampSheet.CellInfo[] ci)
	{
		if( null == org || 0 >= count || null == ci || 0 == ci.Length){ return 0f; }

		Transform root = base.transform;

		count = Mathf.Min(count, MAX_BONUS_NODE);

		Transform tr;

		Vector3 localPos = org.localPosition;
		// This is the top row's y, which centers the rows on the template's original y. Example:
		// with y 0 and count 3, offsetY is 116 and the rows sit at 116, 0 and -116.
		float offsetY  = localPos.y + LINE_SPAN*(count-1)*0.5f;

		Transform[] nodes = new Transform[count];
		for( int i=0; i<count; ++i )
		{
			// The template itself is reused as the first row; the other rows are clones, renamed
			// and reparented to this object below.
			nodes[i] = (0==i)?org:GameObject.Instantiate(org) as Transform;
		}

		for( int i=0; i<count; ++i )
		{
			localPos.y     = offsetY-LINE_SPAN*i;
			tr             = nodes[i];
			tr.name        = org.name;
			tr.parent      = root;
			tr.localPosition = localPos;
			tr.localScale = Vector3.one;

			setBonusNode(tr, ref ci[i+startIdx]);
		}

		return offsetY;
	}

	void setBonusNode(Transform node, ref StampSheet.CellInfo ci)
	{
		string keyType  = LoginBonusInfo.BonusType.GetTxtLibKey(ci.type);
		string toStr    = null;
		string iconName = null;

		Transform trIcon = findObject<Transform>(node, "icon");
		if (null == node)
		{
			return;
		}
		// Count-based types use a "WithCount" format filled with the quantity. Monsters show their
		// name and get a monster frame at the icon. Tickets show their name plus the
		// unit-formatted quantity. Any other type leaves toStr null.
		switch(ci.type)
		{
		case LoginBonusInfo.BonusType.GOLD:
		case LoginBonusInfo.BonusType.EXPAND:
		case LoginBonusInfo.BonusType.PAID_PT:
		case LoginBonusInfo.BonusType.FREE_PT:
		case LoginBonusInfo.BonusType.GACHA_MEDAL:
			string format = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, keyType + "WithCount");
			if(!string.IsNullOrEmpty(format))
			{
				toStr = string.Format(format, ci.quantity);
			}
			break;

		case LoginBonusInfo.BonusType.MONSTER:
			if(0 >= ci.id ){ break; }
			MonsterData.Info data = MonsterData.GetMonster((uint)ci.id);
			if(null != data)
			{
				toStr = data.Name;
				MonsterFrame mf = guiMng.CreateMonsterFrameForDialog(node, trIcon);
				if(null != mf)
				{
					mf.FrameViewMode = MonsterFrame.ViewMode.material_e;
					mf.MonsterInfo = data;
					mf.ActiveButton = false;
				}
			}
			break;

		case LoginBonusInfo.BonusType.TICKET:
			Gacha.Ticket gt = GachaList.GetGachaTicket(ci.id);
			toStr = string.Empty;
			if(null!=gt)
			{
				toStr = string.Format("{0} {1}", gt.Name, string.Format(gt.UnitFormat, ci.quantity));
			}
			break;
		}

		// A row with no text is hidden and gets no icon.
		if(string.IsNullOrEmpty(toStr))
		{
			VersionUtility.SetActive(node.gameObject, false);
			return;
		}

		iconName = StampCellBase.GetIconSpriteName(ci.type, ci.id);
		if(null != trIcon && false == string.IsNullOrEmpty(iconName))
		{
			UISprite sprite = trIcon.gameObject.GetComponent<UISprite>();
			if( null != sprite )
			{
				sprite.spriteName = iconName;
			}
		}

		setLabel(node, "name", toStr, 190+212);
	}

	void setBonusNodeIcon(Transform iconNode, ref StampSheet.CellInfo ci)
	{

	}


	protected override void initComponent()
	{
		guiMng = GUIManager.GetInstance();
	}

	protected override void destroyComponent()
	{
	}
}
