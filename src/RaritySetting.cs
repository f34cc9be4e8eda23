/*
 * Shows rarity stars as sprites, placed for each rarity from inspector data. Awake builds a
 * dictionary from settingData that all instances share, creates a "rarityObject" child, and fills
 * pools of 2 big and 4 small sprites by cloning bigSprite and smallSprite. setRarity looks up the
 * rarity and gives each SpriteData entry the next free pool sprite of its type, with that entry's
 * name and position. setRarityVisible hides both pools and then applies the flag only to the
 * sprites setRarity chose.
 */
using UnityEngine;
using System.Collections.Generic;

// レア度設定用クラス
public class RaritySetting : MonoBehaviour
{
	// 配置のenum
	
	//ココに決めたスプライトのみの場合はSpriteTypeとしてBigもしくはSmallを割り当てればスプライトの追加を行わず手動で配置が出来る
    public enum SpriteType
    {
    	big,
    	small,
    };
	
	
	// 配置のデーター保持
	[System.Serializable]
    public class SpriteData
    {
    	// 配置先
    	public SpriteType	type;
    	// スプライト名
    	public string spriteName;
    	// 座標位置
    	public Vector3 pos;
    	
    	/// <summary>
    	/// type is not set here, so it stays at its default, big.
    	/// </summary>
    	public SpriteData()
    	{
    		spriteName	=	string.Empty;
    		pos			=	Vector3.zero;
    	}
    }
	
	// レア度設定用のデータ保持
	// ※この設定に独自のレア度追加対象としてスプライトが追加（複製）される
	[System.Serializable]
    public class RaritySettingData
    {
    	// レアリティ
		public int rarity;
		
		// ココにスプライトを「レアリティ数×移置するオブジェクト」分を登録
		public SpriteData[] spriteData;
    }
	
	
	// 一列目に星５用
	public UISprite bigSprite;
	// 二列目に星１用
	public UISprite smallSprite;
	// 設定配列
	public RaritySettingData[] settingData;
	/// <summary>
	/// Static, so it is built by the first instance whose settingData is non-empty. The settingData
	/// of later instances is never read.
	/// </summary>
	private static Dictionary<int, RaritySettingData> settingDataDic;
	
	//星５用のスプライト数
	private const int Rarity5SpriteNum = 2;
	//星１用のスプライト数
	private const int Rarity1SpriteNum = 4;
	private List<UISprite> rarity1Sprites = new List<UISprite>();
	private List<UISprite> rarity5Sprites = new List<UISprite>();
	private List<UISprite> dispSprites = new List<UISprite>();
	
	// 今表示している星の数
	private int monsterRare;
	/// <summary>
	/// Setting this goes through setRarity, which shows the sprites for the new value.
	/// </summary>
	public int Rararity
	{
		get
		{
			return monsterRare;
		}
		set
		{
			monsterRare = value;
			setRarity(monsterRare);
		}
	}	

	private GameObject rarityObject;
	
	private GUIManager guiMng;
	
	// 存在するレアリティの表示用
    public void SetRarity( int rare )
    {
    	setRarity(rare);
    }
    
	// レアリティを表示するか非表示
    public void SetRarityVisible( bool bVisible )
    {
    	setRarityVisible(bVisible);
    }
    
	// 初期化
	void Awake()
	{
		// 変数の取得
		guiMng = Singleton<GUIManager>.GetInstance();
		
		// データを辞書化しておいたほうが良いので
		if ((null == settingDataDic) && (null != settingData) && (0 < settingData.Length))
		{
			settingDataDic	= new Dictionary<int, RaritySetting.RaritySettingData>();
			foreach (RaritySettingData setData in settingData)
			{
				// 未登録ならば
				if (false == settingDataDic.ContainsKey(setData.rarity))
				{
					settingDataDic.Add(setData.rarity, setData);
				}
			}
		}
		
		// レアリティを出す場所をつくっておく
		if (false == rarityObject)
		{
			this.rarityObject = guiMng.CreateObject("rarityObject", this.gameObject);
		}
		
		
		if (bigSprite)
		{
			//表示しているスプライトのparentRarityObjectにして
			guiMng.SetParent(rarityObject, bigSprite.gameObject);
			//非表示
			bigSprite.enabled = false;

			//配列に登録
			rarity5Sprites.Add(bigSprite);
			
			// Starts at 1 because the original sprite is already the first pool entry. The clones
			// are made after it is disabled, so they start disabled too.
			for(int index = 1; index < Rarity5SpriteNum; index++)
			{
				UISprite	newSprite	= UnityEngine.Object.Instantiate(bigSprite) as UISprite;
				guiMng.SetParent(rarityObject, newSprite.gameObject);
				rarity5Sprites.Add(newSprite);
			}
		}
		if (smallSprite)
		{
			//表示しているスプライトのparentRarityObjectにして
			guiMng.SetParent(rarityObject, smallSprite.gameObject);
			//非表示
			smallSprite.enabled = false;
			
			//配列に登録
			rarity1Sprites.Add(smallSprite);

			for(int index = 1;  index < Rarity1SpriteNum; index++)
			{
				UISprite	newSprite	= UnityEngine.Object.Instantiate(smallSprite) as UISprite;
				guiMng.SetParent(rarityObject, newSprite.gameObject);
				rarity1Sprites.Add(newSprite);
			}
		}
	}
	
	private void setRarity(int rare)
	{
		monsterRare = rare;
		
		if (null == rarity5Sprites || null == rarity1Sprites)
		{
			return;
		}
		
		// レア度を用意できるだけ表示して行く
		
		//表示中のスプライトのリストをクリアしておく
		dispSprites.Clear();
		
		// この呼び方なら遅くないかな
		if ((null != settingDataDic) && (settingDataDic.ContainsKey(rare)))
		{
			RaritySettingData setData	= settingDataDic[rare];
			if ((null != setData.spriteData) && (0 < setData.spriteData.Length))
			{
				// レア度設定一回毎にスプライトを取り出す
				int big_count   = 0;
				int small_count = 0;
				foreach (SpriteData spriteData in setData.spriteData)
				{
					UISprite	dispSprite	= null;
					switch (spriteData.type)
					{
					case SpriteType.big:
					{
						// When the pool of that type runs out, further entries of that type are
						// skipped. For example, with three big entries the third one gets no
						// sprite.
						if (big_count < rarity5Sprites.Count)
						{
							dispSprite	= rarity5Sprites[big_count];
							big_count++;
						}
					}
					break;
					case SpriteType.small:
						if (small_count < rarity1Sprites.Count)
						{
							dispSprite	= rarity1Sprites[small_count];
							small_count++;
						}
						break;
					}
					
					// 見つかっていたら
					if (null != dispSprite)
					{
						//表示先を替えて
						guiMng.SetParent(rarityObject, dispSprite.gameObject);
						
						//スプライトの設定して
						dispSprite.spriteName	= spriteData.spriteName;
						
						//座標を設定して
						dispSprite.transform.localPosition	= spriteData.pos;
						//表示して
						dispSprite.enabled	= true;
						
						//表示したものをリストに登録して
						dispSprites.Add(dispSprite);
					}
				}
			}
		}
	}

	//スプライトのレア度表示設定
	private void setRarityVisible(bool bVisible)
	{
		// With an empty dispSprites this does nothing; the pools are not hidden either.
		if (0 < dispSprites.Count)
		{
			//何も表示させない
			if (null != rarity5Sprites)
			{
				rarity5Sprites.ForEach(obj=>{obj.enabled	= false;});
			}
			if (null != rarity1Sprites)
			{
				rarity1Sprites.ForEach(obj=>{obj.enabled	= false;});
			}
			
			// Only the sprites chosen by the last setRarity follow the flag; all other pool
			// sprites stay hidden.
			dispSprites.ForEach(obj=>{obj.enabled	= bVisible;});
		}
	}
}
