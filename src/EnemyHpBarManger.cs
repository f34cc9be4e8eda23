/*
 * Lays out up to count enemy HP gauges side by side within a fixed 274-unit strip and routes value
 * changes to them by slot number. ChangeGuages sets total, the number of active gauges; SetValue
 * stores each gauge's slot at position total - index - 1, and the slot-based GetValue, AddValue
 * and SubValue search that table. SetDefaultBackScale and SetDefaultGuageScale supply the depth
 * and height values ChangeGuages keeps.
 */
using UnityEngine;

public class EnemyHpBarManger {
	
	private const float BASE_POS_X = 42.0f;		//x座標初期値
	private const float BASE_POS_Y = 189.0f;		//y座標
	private const float BASE_POS_Z = 90.0f;		//z座標
	private const float GUAGE_W = 274.0f;		//ゲージ全体のサイズ
	private const float GUAGE_H = 20.0f;		//ゲージ全体のサイズ
	private const float FRAME_SIZE = 3f;	//左右数値に使っている約分。枠の厚さ*2
	
	private HpGuageExtend[] guages;
	private UISlicedSprite[] backs;
	private int total = 0;
	
	readonly UnityEngine.Color[] GUAGE_COLOR = {
		new Color( 255f / 255, 142f / 255, 44f / 255 ),
		new Color( 95f / 255, 159f / 255, 255f / 255 ),
		new Color( 255f / 255, 55f / 255, 75f / 255 ),
		new Color( 108f / 255, 255f / 255, 101f / 255 ),
		new Color( 255f / 255, 103f / 255, 233f / 255 ),
		new Color( 255f / 255, 228f / 255, 0f / 255 ),
		new Color( 126f / 255, 236f / 255, 255f / 255 )	
	};
	
	/// <summary>
	/// Slot number for each gauge position, written by SetValue.
	/// </summary>
	int[] slot = new int[5];
	
	private Vector3 dBackScale = Vector3.zero;
	private Vector3 dGuageScale = Vector3.zero;
	
	public void SetGuage(HpGuageExtend[] guages)
	{
		this.guages = guages;
	}
	public void SetBackGround(UISlicedSprite[] backs)
	{
		this.backs = backs;
	}
	
	public virtual void UpdateGuage()
	{
		if (guages == null)
		{
			return;
		}
		
		foreach (var item in guages)
		{
			if (item.active) item.GuageUpdate();
		}
	}
	
	/**
		@param index 引数に渡すのは guages[]内の index番目。もう片方の引数はEnemyHpBarMngのslot
	*/
	public virtual void SetValue(int index, uint now, uint max, int slot, uint attr)
	{
		if (index < 0 || guages.Length <= index)
		{
			Debug.LogError("errEnemyHpBarMng SetValue");
		}
		
		// Attributes 1 to 7 pick GUAGE_COLOR[attr - 1]; any other value, 0 included, is treated as
		// 1.
		if(attr < 1 || attr > 7)
		{
			// 属性異常は対応している色味はノーマル色へ
			attr = 1;
		}
		
		//引数に渡ってきたslot情報を[]に入れる。guagesの配列の順番とずれているかもしれないのでこのような処理を行う。
		this.slot[total - index - 1] = slot;
		
		// Positions count back from the last active gauge: with total 3, index 0 fills gauge 2 and
		// index 2 fills gauge 0.
		guages[total - index - 1].SetValue(now, max);
		guages[total - index - 1].SetColor(GUAGE_COLOR[attr - 1]);
	}	

	/// <summary>
	/// Returns 0 when no position holds slot s; when several do, the last one wins, unlike AddValue
	/// and SubValue, which stop at the first match.
	/// </summary>
	public virtual uint GetValue(int s)
	{
		uint value = 0;
		for (int i = 0; i < this.slot.Length; i++)
		{
			//指定したslotのとき
			if (this.slot[i] == s)
			{
				value = guages[i].GetValue();
			}
		}
		return value;
	}
	
	public virtual void AddValue(int s, ulong value)
	{
		for (int i = 0; i < slot.Length; i++) 
		{
			if (slot[i] == s) {
				guages[i].AddValue(value);
                break;
			}
		}
	}
	
	public virtual void SubValue(int s, ulong value)
	{
		for (int i = 0; i < slot.Length; i++) 
		{
			if (slot[i] == s) {
				guages[i].SubValue(value);
                break;
			}
		}
	}
	
	public void SetDefaultBackScale(Vector3 defaultScale)
	{
		dBackScale = defaultScale;
	}
	
	public void SetDefaultGuageScale(Vector3 defaultScale)
	{
		dGuageScale = defaultScale;
	}
	
	public void ChangeGuages(int count, int y_offset)
	{
		if (guages.Length < count || backs.Length < count)
		{
			Debug.LogError("errGuageCountOver");
		}
		
		float posx = 0;
		// Example: count 2 gives w = 137, backgrounds at x = 42 and 179, and bars 131 wide (w - 6,
		// one FRAME_SIZE of 3 per side) shifted right by 3 and down by 3. Gauges past count are
		// hidden and marked inactive, so UpdateGuage skips them.
		float w = GUAGE_W / count;
		float uiw = w - 6;
		
		total = count;
		for (int i = 0; i < guages.Length; i++)
		{
			if (i < count)
			{
				posx = BASE_POS_X + w * i;
				VersionUtility.SetActive(backs[i].gameObject, true);
				backs[i].transform.localPosition = new Vector3(posx, BASE_POS_Y, BASE_POS_Z);
				backs[i].transform.localScale = new Vector3(w, dBackScale.y, dBackScale.z);
				guages[i].SetVisible(true);
				//HPバー
				guages[i].SetPosition(new Vector3(posx + FRAME_SIZE, BASE_POS_Y - 3, BASE_POS_Z));
				guages[i].SetScale(new Vector3(uiw, GUAGE_H, dGuageScale.z));
				guages[i].SetDefaultScale(new Vector3(uiw, GUAGE_H, dGuageScale.z));
				guages[i].active = true;
			}
			else
			{
				guages[i].SetVisible(false);
				guages[i].active = false;
				VersionUtility.SetActive(backs[i].gameObject, false);
			}
		}
	}
	
	public virtual void DestroyGuage()
	{
		if (guages != null)
		{
			for (int i = 0; i < guages.Length; i++)
			{
				if (guages[i] == null)
				{
					continue;
				}
				guages[i].DestroyGuage();
				guages[i] = null;
			}
		}
		
		if (backs != null)
		{
			for (int i = 0; i < backs.Length; i++)
			{
				if (backs[i] == null)
				{
					continue;
				}
				Object.Destroy(backs[i].gameObject);
				backs[i] = null;
			}
		}
		guages = null;
		backs = null;
	}
}
