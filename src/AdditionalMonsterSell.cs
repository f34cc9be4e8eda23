/*
 * Lays out a grid of monster frames inside a clipped panel. Awake turns each child present at
 * startup into a monster frame. setMonster fills the first frames with the given monsters, hides
 * the rest and places the visible ones in rows of maxPerLine, spread evenly over the panel's clip
 * area. OnEnable hides frames from monsterNum onward, and monsterNum stays 0 until setMonster
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class AdditionalMonsterSell : MonoBehaviour
{
	//----------------------------------------------------------------------------
	// メンバ変数群
	//----------------------------------------------------------------------------
	public		int					monsterNum = 0;								//!< モンスター数
	private		UIPanel				basePanel;					//!< パネル
	public		int					maxPerLine = 5;				//!< ラインごとの表示数
	private		List<MonsterFrame>	listMonsterFrame = new List<MonsterFrame>();

	//----------------------------------------------------------------------------
	// メソッド群
	//----------------------------------------------------------------------------

	//!< この MonoBehaviour の初期化処理。
	void	Awake()
	{
		//--------------------------------------------------------
		// 取得
		//--------------------------------------------------------

		// パネルオブジェクト
		basePanel = gameObject.GetComponent<UIPanel>();
		
		// モンスター枠
		{
			// These static flags are on only while the frames below are created and are reset at
			// the end of the block.
			MonsterFrame.EventEnabled = true;
			MonsterFrame.QuestEnabled = true;
			// Children are collected first, so the loop covers only the original children even if
			// creating frames adds objects under this transform.
			var	listTransform = new List<Transform>();
			for(int i = 0; i < VersionUtility.GetChildCount(base.transform); i ++)
			{
				listTransform.Add(base.transform.GetChild(i));
			}
			
			var	guiMng = GUIManager.GetInstance();
			foreach(var tr in listTransform)
			{
				listMonsterFrame.Add( guiMng.CreateMonsterFrameForDialog(tr.parent, tr) );
			}
			MonsterFrame.EventEnabled = false;
			MonsterFrame.QuestEnabled = false;
		}
	}

	//!< この MonoBehaviour の初期化処理。
	void	Start()
	{

	}

	//!< フレーム処理。
	void	Update()
	{

	}

	void OnEnable()
	{
		for(var i = monsterNum; i < listMonsterFrame.Count; i++)
		{
			VersionUtility.SetActive(listMonsterFrame[i].gameObject, false);
			listMonsterFrame[i].ActiveButton = false;
		}
	}

	//!< モンスターをセット
	/*!
		listMonsterIdからモンスターをフレームにセットし、フレームをモンスター数に合わせて配置する。
	*/
	public void setMonster(UserMonsterData.Info[] monsterInfo)
	{
		// More monsters than frames is logged and trimmed, so the extra monsters are not shown.
		monsterNum = monsterInfo.Length;
		if(listMonsterFrame.Count < monsterNum)
		{
			Debug.LogError("Too many array. monsterIds[{0}]", new object[]{ monsterInfo.Length });
			monsterNum = listMonsterFrame.Count;
		}

		for(var i = 0; i < monsterNum; i++)
		{
			listMonsterFrame[i].FrameViewMode = MonsterFrame.ViewMode.detail_e;
			listMonsterFrame[i].Info = monsterInfo[i];
			VersionUtility.SetActive(listMonsterFrame[i].gameObject, true);
			listMonsterFrame[i].ActiveButton = false;
		}
		for(var i = monsterNum; i < listMonsterFrame.Count; i++)
		{
			VersionUtility.SetActive(listMonsterFrame[i].gameObject, false);
			listMonsterFrame[i].ActiveButton = false;
		}

		// 位置セットアップ
		if(basePanel)
		{
			var leftTop    = basePanel.clipRange.z;
			var rightBase  = basePanel.clipRange.w;
			var basisPtX   = basePanel.clipRange.x - (leftTop*0.5f);
			var basisPtY   = basePanel.clipRange.y + (rightBase*0.5f);

			// Example: with clip center (0,0), size 500x200, 7 monsters and 5 per line, there are
			// 2 rows 100 high. Row 0 has 5 frames 100 apart from x -200 at y 50. Row 1 has 2
			// frames at x -125 and 125 at y -50.
			var lineNum    = Mathf.CeilToInt((float)monsterNum / maxPerLine);
			if(lineNum > 0)
			{
				var diffx   = 0f;
				// Rows split the clip height evenly and step downward from the top edge.
				var diffy   = - rightBase/lineNum;
				var setNum  = 0;
				var setPos   = new Vector3();
				for(var i = 0; i < lineNum; i++)
				{
					setNum  = Mathf.Clamp(monsterNum-(i*maxPerLine), 0, maxPerLine);
					// Each row spreads its own count across the full width, so a short last row is
					// spaced wider.
					diffx   = leftTop / setNum;
					setPos.x= basisPtX + (diffx*.5f);
					setPos.y= basisPtY + (diffy*.5f)+ (diffy*i);
					setPos.z= 0;
					for(var j = 0; j < setNum; j++)
					{
						listMonsterFrame[(i*maxPerLine)+j].transform.localPosition = setPos;
						setPos.x    += diffx;
					}
				}
			}
		}
	}
}
