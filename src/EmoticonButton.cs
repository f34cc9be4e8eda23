/*
 * Drives an emoticon picker: a speech button that fades in and out, and a paged grid of comment
 * balloons chosen by tapping. State moves from Disable_e to Visible_e through FadeIn, toggles
 * between Visible_e and Select_e through OnClickEmoticonButton, and returns to Disable_e through
 * FadeOut, which closes an open list first. Init loads every emoticon and builds one page of
 * balloons, SetMultiAspect can then add rows, and ShowEmoticon copies the current page's entries
 * into the balloons. OnClickEmoticonBalloon turns a tap position into a grid cell and returns that
 * balloon's entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmoticonButton : MonoBehaviour
{
	// 定数
	private const int VIEW_COL_MAX = 3;	// 列数
	/// <summary>
	/// Balloon layout: cell i sits at x = BALLOON_INIT_LEFT + (i%3)*160 and y = BALLOON_INIT_TOP -
	/// (i/3)*80, so the first row's x values are -240, -80 and 80.
	/// </summary>
	private const int BALLOON_WIDTH_MARGIN = 160;
	private const int BALLOON_HEIGHT_MARGIN = 80;
	private const int BALLOON_INIT_LEFT = -240;
	private const int BALLOON_INIT_TOP = 420;
	private const int BALLOON_POS_Z = -50;
	/// <summary>
	/// Hit-test grid for OnClickEmoticonBalloon, separate from the layout above: a tap's column is
	/// (x - 64) / 170 and its row is y / 92.
	/// </summary>
	private const int CHECK_OFFSET_X = 64;
	private const int CHECK_WIDTH_MARGIN = 170;
	private const int CHECK_HEIGHT_MARGIN = 92;

	private enum State
	{
		Disable_e,
		Visible_e,
		Select_e,
	}
	private State state;
	
	private enum TweenGroupID
	{
		FadeIn_e,
		FadeOut_e,
	}
	
	private TweenController speechButtonTween;
	private TweenController backgroundTween;
	private TweenController leftButtonTween;
	private TweenController rightButtonTween;
	
	private List<BalloonInfo> ballonoList = new List<BalloonInfo>();
	private int offset;
	private EmoticonData.Info[] emoticonInfoList;
	private int currentPage;
	private int maxPage;
	/// <summary>
	/// Not a constant because SetMultiAspect adds rows; a page always holds VIEW_COL_MAX *
	/// VIEW_ROW_MAX cells.
	/// </summary>
	private int VIEW_ROW_MAX = 3;	// 行数

	public class BalloonInfo
	{
		public EmoticonData.Info info;
		public EmoticonBalloon balloon;
		
		public BalloonInfo(EmoticonBalloon balloon)
		{
			this.balloon = balloon;
		}		
	}
	
	/// <summary>
	/// Returns early when there are no emoticons, leaving the balloon list empty. maxPage is the
	/// last zero-based page: with 9 per page, 9 entries give (9-1)/9 = 0 and 10 give 9/9 = 1, so
	/// two pages.
	/// </summary>
	public void Init()
	{
		emoticonInfoList = EmoticonData.GetAllEmoticon();
		if (emoticonInfoList == null || emoticonInfoList.Length <= 0)
		{
			return;
		}
		
		currentPage = 0;
		maxPage = (emoticonInfoList.Length - 1) / (VIEW_COL_MAX * VIEW_ROW_MAX);
		
		for (int i = 0; i < VIEW_COL_MAX * VIEW_ROW_MAX; i++)
		{
			GameObject obj = Singleton<GUIManager>.GetInstance().InstantiateUI("emoticon/CommentBalloon", this.gameObject.transform);
			EmoticonBalloon balloon = obj.GetComponentInChildren<EmoticonBalloon>();
			ballonoList.Add(new BalloonInfo(balloon));
			
			int x = BALLOON_INIT_LEFT + i%3 * BALLOON_WIDTH_MARGIN;
			int y = BALLOON_INIT_TOP - i/3 * BALLOON_HEIGHT_MARGIN + offset;
			balloon.gameObject.transform.localPosition = new Vector3(x, y, BALLOON_POS_Z);
		}
	}

	public void FadeIn()
	{
		if (state == State.Disable_e)
		{
			StartTween(speechButtonTween, (int)TweenGroupID.FadeIn_e, OnButtonFadeInFinished);
			state = State.Visible_e;
		}
	}
	
	public void FadeOut()
	{
		if (state == State.Select_e)
		{
			CloseEmoticonList();
		}
		
		// Runs after the close so that an open list is hidden and state is back to Visible_e
		// before the button fades; when already disabled nothing happens.
		if (state != State.Disable_e)
		{
			StartTween(speechButtonTween, (int)TweenGroupID.FadeOut_e, OnButtonFadeOutFinished);
			state = State.Disable_e;
		}
	}

	public void OnClickEmoticonButton()
	{
		switch (state)
		{
		case State.Visible_e:
			OpenEmoticonList();
			break;
		case State.Select_e:
			CloseEmoticonList();
			break;
		}
	}
	
	public void OnClickPrevButton()
	{
		if (state != State.Select_e)
		{
			return;
		}
		
		if (maxPage <= 0)
		{
			return;
		}
		
		if (currentPage > 0)
		{
			currentPage--;
			ShowEmoticon(true);
		}
	}
	
	public void OnClickNextButton()
	{
		if (state != State.Select_e)
		{
			return;
		}
		
		if (maxPage <= 0)
		{
			return;
		}
		
		if (currentPage < maxPage)
		{
			currentPage++;
			ShowEmoticon(true);
		}
	}
	
	/// <summary>
	/// Closes the list before the lookup, so any tap during selection ends it even if it hits no
	/// balloon. CloseEmoticonList only hides balloons and keeps their info, so cells still hold the
	/// page just shown. Example: x = 300, y = 100 gives col = 236/170 = 1, row = 100/92 = 1, index
	/// = 1 + 3 = 4. Cells past the final page's last entry return null because EmoticonClear left
	/// their info null.
	/// </summary>
	public EmoticonData.Info OnClickEmoticonBalloon(int x, int y)
	{
		if (state != State.Select_e)
		{
			return null;
		}
		
		CloseEmoticonList();
		
		if (VIEW_ROW_MAX <= 0)
		{
			return null;
		}
		
		int col = (x - CHECK_OFFSET_X) / CHECK_WIDTH_MARGIN;
		int row = y / CHECK_HEIGHT_MARGIN;
		if (col >= VIEW_COL_MAX || row >= VIEW_ROW_MAX)
		{
			return null;
		}
		
		int index = col + (row * VIEW_COL_MAX);
		if (index >= ballonoList.Count)
		{
			return null;
		}
		
		return ballonoList[index].info;
	}
	
	public void Cancel()
	{
		if (state == State.Select_e)
		{
			CloseEmoticonList();
		}
	}
	
	public bool IsEnableEmoticon()
	{
		return state != State.Disable_e;
	}
	
	public bool IsSelectEmoticon()
	{
		return state == State.Select_e;
	}
	
	// マルチアスペクト対応処置
	public void SetMultiAspect(int offset)
	{
		// Needs Init to have loaded emoticonInfoList, which the page recount below reads; the
		// speech button moves by the full offset, the arrows by half of it.
		this.offset = offset;
		
		if (speechButtonTween != null)
		{
			Vector3 position = speechButtonTween.gameObject.transform.localPosition;
			position.y += offset;
			speechButtonTween.gameObject.transform.localPosition = position;
		}

		// For offset 170, addRow = 170/80 = 2, so the grid grows to 5 rows and 15 balloons: the 9
		// existing ones are repositioned, 6 are created, and cell 12 lands at y = 420 - 4*80 + 170
		// = 270. Offsets below 80 add no rows.
		int addRow = offset / BALLOON_HEIGHT_MARGIN;	// GUIBottomMenuで判定済み
		if (addRow > 0)
		{
			for (int i = 0; i < VIEW_COL_MAX * (VIEW_ROW_MAX + addRow); i++)
			{
				EmoticonBalloon balloon;
				if(i < ballonoList.Count)
				{
					balloon = ballonoList[i].balloon;
				}else{
					GameObject obj = Singleton<GUIManager>.GetInstance().InstantiateUI("emoticon/CommentBalloon", this.gameObject.transform);
					balloon = obj.GetComponentInChildren<EmoticonBalloon>();
					ballonoList.Add(new BalloonInfo(balloon));
				}
				
				int x = BALLOON_INIT_LEFT + i%3 * BALLOON_WIDTH_MARGIN;
				int y = BALLOON_INIT_TOP - i/3 * BALLOON_HEIGHT_MARGIN + offset;
				
				balloon.gameObject.transform.localPosition = new Vector3(x, y, BALLOON_POS_Z);
			}
			
			VIEW_ROW_MAX += addRow;
		}
		
		// Recounted because a page now holds more cells: 10 entries with 15 cells give 9/15 = 0, a
		// single page.
		maxPage = (emoticonInfoList.Length - 1) / (VIEW_COL_MAX * VIEW_ROW_MAX);
		
		if (leftButtonTween != null)
		{
			Vector3 position = leftButtonTween.gameObject.transform.localPosition;
			position.y += offset/2;
			leftButtonTween.gameObject.transform.localPosition = position;
		}
		if (rightButtonTween != null)
		{
			Vector3 position = rightButtonTween.gameObject.transform.localPosition;
			position.y += offset/2;
			rightButtonTween.gameObject.transform.localPosition = position;
		}
	}

	public void Destroy()
	{
		foreach (BalloonInfo balloon in ballonoList)
		{
			if (balloon.balloon == null)
			{
				continue;
			}
			Singleton<GUIManager>.GetInstance().DestroyUI(balloon.balloon.gameObject);
		}
	}
	
	/// <summary>
	/// Finds four optional children by name, gives each a TweenController if it lacks one and sets
	/// its widget alpha to 0 so the control starts invisible; a missing child leaves its tween
	/// null, which StartTween ignores.
	/// </summary>
	private void Awake()
	{
		UIWidget widget;
		
		Transform buttonIconTrans = this.transform.Find("buttonIcon");
		if (buttonIconTrans != null)
		{
			speechButtonTween = buttonIconTrans.gameObject.GetComponent<TweenController>();
			if (null == speechButtonTween)
			{
				speechButtonTween = buttonIconTrans.gameObject.AddComponent<TweenController>();
			}
			
			widget = buttonIconTrans.gameObject.GetComponentInChildren<UIWidget>();
			widget.alpha = 0f;
		}
		
		Transform backgroundTrans = this.transform.Find("background");
		if (backgroundTrans != null)
		{
			backgroundTween = backgroundTrans.gameObject.GetComponent<TweenController>();
			if (null == backgroundTween)
			{
				backgroundTween = backgroundTrans.gameObject.AddComponent<TweenController>();
			}
			
			widget = backgroundTrans.gameObject.GetComponentInChildren<UIWidget>();
			widget.alpha = 0f;
		}

		Transform leftButtonTrans = this.transform.Find("leftIcon");
		if (leftButtonTrans != null)
		{
			leftButtonTween = leftButtonTrans.gameObject.GetComponent<TweenController>();
			if (null == leftButtonTween)
			{
				leftButtonTween = leftButtonTrans.gameObject.AddComponent<TweenController>();
			}
			
			widget = leftButtonTrans.gameObject.GetComponentInChildren<UIWidget>();
			widget.alpha = 0f;
		}

		Transform rightButtonTrans = this.transform.Find("rightIcon");
		if (rightButtonTrans != null)
		{
			rightButtonTween = rightButtonTrans.gameObject.GetComponent<TweenController>();
			if (null == rightButtonTween)
			{
				rightButtonTween = rightButtonTrans.gameObject.AddComponent<TweenController>();
			}
			
			widget = rightButtonTrans.gameObject.GetComponentInChildren<UIWidget>();
			widget.alpha = 0f;
		}

		state = State.Disable_e;
	}
	
	private void OpenEmoticonList()
	{
		state = State.Select_e;
		// Group 0 (the FadeIn_e value) shows the background; it still runs with no emoticons
		// loaded, but no balloons are filled then.
		StartTween(backgroundTween, 0);

		if (emoticonInfoList == null)
		{
			return;
		}

		ShowEmoticon(false);
	}
	
	private void CloseEmoticonList()
	{
		StartTween(backgroundTween, 1);
		foreach(BalloonInfo info in ballonoList)
		{
			if (info.balloon == null)
			{
				continue;
			}
			info.balloon.hide();
		}
		
		// 左右ボタン非表示
		if (maxPage > 0)
		{
			if (currentPage > 0)
			{
				StartTween(leftButtonTween, 1);
			}
			if (currentPage < maxPage)
			{
				StartTween(rightButtonTween, 1);
			}
		}
		
		state = State.Visible_e;
	}
	
	/// <summary>
	/// Fills balloons with entries from currentPage*perPage up to but not including
	/// (currentPage+1)*perPage; page 1 with 9 per page takes entries 9 to 17, and a short last page
	/// leaves the remaining cells cleared.
	/// </summary>
	private void ShowEmoticon(bool changePage = false)
	{
		int index = 0;
		int ballonIndex = 0;
		
		// クリア
		EmoticonClear();
		
		foreach(EmoticonData.Info info in emoticonInfoList)
		{
			if (index >= (currentPage+1) * VIEW_COL_MAX * VIEW_ROW_MAX)
			{
				break;
			}
			else if (index >= currentPage * VIEW_COL_MAX * VIEW_ROW_MAX)
			{
				ballonoList[ballonIndex].balloon.setup(info.message, info.frameType, info.size);
				ballonoList[ballonIndex].info = info;
				ballonIndex++;
			}
			
			index++;
		}
		
		// 左右ボタン表示処理
		if (maxPage > 0)
		{
			if (currentPage > 0)
			{
				StartTween(leftButtonTween, 0);
			}
			if (currentPage < maxPage)
			{
				StartTween(rightButtonTween, 0);
			}
		}
		// After a page change the arrow shown for the previous page may still be visible, so the
		// first page hides the left arrow and the last page hides the right one.
		if (changePage)
		{
			if (currentPage <= 0)
			{
				StartTween(leftButtonTween, 1);
			}
			if (currentPage >= maxPage)
			{
				StartTween(rightButtonTween, 1);
			}
		}
	}

	private void EmoticonClear()
	{
		foreach(BalloonInfo balloon in ballonoList)
		{
			balloon.info = null;
			balloon.balloon.hide();
		}
	}
	
	private void StartTween(TweenController tween, int tweenGroupID, UITweener.OnFinished finishedDelegate = null)
	{
		if (tween == null)
		{
			return;
		}
		
		tween.StartTween(tweenGroupID, finishedDelegate, false);
	}

	//alpha 0~1 のフェードインFinishedデリゲート
	private void OnButtonFadeInFinished(UITweener tween)
	{
	}

	//alpha 1~0 のフェードアウトFinishedデリゲート
	private void OnButtonFadeOutFinished(UITweener tween)
	{
	}
}
