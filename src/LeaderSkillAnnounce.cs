/*
 * Shows a window announcing a leader skill: a monster frame with its button turned off, the
 * skill's name, and a centered row of star sprites for the skill's rarity. awakeWindow must run
 * first. It finds the widgets, records the star templates' default positions, and creates the
 * rarityObject container and the monster frame. SetLeaderSkillAnnounce then fills these in, and
 * setRarity rebuilds the star row inside the container on each call.
 */
using UnityEngine;
using System;

public class LeaderSkillAnnounce : PrefabWindowBase
{
	private SkillData.Info mSkillInfo;

	private MonsterFrame monsterFrame;
	private UILabel      skillName;
	private UISprite     frameSprite;
	private UISprite     bookSprite;

	private UISprite rarity1Sprite;
	private UISprite rarity5Sprite;

	private GameObject rarityObject;
	private Vector3    rare1DefaultPos;
	private Vector3    rare5DefaultPos;

	/// <summary>
	/// True only after SetLeaderSkillAnnounce found a skill for its id; a failed lookup leaves the
	/// name and stars from any earlier call unchanged.
	/// </summary>
	public bool IsHaveSkillInfo{ get{ return mSkillInfo != null;} }
	
	public void SetLeaderSkillAnnounce(UserMonsterData.Info minfo,int leaderSkillId)
	{
		monsterFrame.Info = minfo;
		monsterFrame.SetArousal(0,0);

		mSkillInfo = SkillData.GetSkill(leaderSkillId);
		if(mSkillInfo != null)
		{
			skillName.text = mSkillInfo.Name;
			setRarity(mSkillInfo.rare);
		}
	}

	protected override void awakeWindow ()
	{
		skillName = getWidget<UILabel>("skillname");
		frameSprite = getWidget<UISprite>("frame");
		bookSprite = getWidget<UISprite>("book");
		
		rarity1Sprite = getWidget<UISprite>("icon_star_small");
		rarity5Sprite = getWidget<UISprite>("icon_star_big");
		// The frame sprite only marks where the monster frame is created, and the star templates
		// stay hidden until setRarity shows them.
		frameSprite.enabled = false;
		rarity1Sprite.enabled = false;
		rarity5Sprite.enabled = false;

		rare5DefaultPos = rarity5Sprite.transform.localPosition;
		rare1DefaultPos = rarity1Sprite.transform.localPosition;
	
		rarityObject = GUIManager.GetInstance().CreateObject("rarityObject", gameObject);
		rarityObject.transform.localPosition = bookSprite.transform.localPosition;

		Transform framePosition = frameSprite.transform;
		monsterFrame = GUIManager.GetInstance().CreateMonsterFrame<MonsterFrame>(gameObject.transform, framePosition);
		monsterFrame.ActiveButton = false;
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
	
	void setRarity(int rare)
	{
		// Rarity splits into big stars worth five and small stars worth one; for example, rare 7
		// gives one big star and two small stars.
		int rare5Count = rare/5;
		int rare1Count = rare%5;
		
		Vector3 rarePosition = Vector3.zero;

		float rare5Scale = rarity5Sprite.transform.localScale.x;
		float rare1Scale = rarity1Sprite.transform.localScale.x;

		Vector3 rarityObjPos = bookSprite.transform.localPosition;
		rarityObjPos.y = 0.0f;
		// If stars were built before, the two template sprites are moved back to the window first,
		// so destroying the old container removes only the cloned stars.
		if(0 < VersionUtility.GetChildCount(rarityObject.transform))
		{
			GUIManager.GetInstance().SetParent(gameObject, rarity1Sprite.gameObject);
			GUIManager.GetInstance().SetParent(gameObject, rarity5Sprite.gameObject);
			UnityEngine.Object.Destroy(rarityObject);
			rarityObject = GUIManager.GetInstance().CreateObject("rarityObject", gameObject);
		}
		rarityObject.transform.localPosition = rarityObjPos;

		rarity1Sprite.enabled = false;
		rarity5Sprite.enabled = false;
		GUIManager.GetInstance().SetParent(rarityObject, rarity1Sprite.gameObject);
		GUIManager.GetInstance().SetParent(rarityObject, rarity5Sprite.gameObject);
		
		float lastStarWidth = 0;
		if(0 < rare5Count )
		{
			rarity5Sprite.enabled = true;
			
			rarePosition.y = rare5DefaultPos.y;
			rarePosition.z = rare5DefaultPos.z;
			rarity5Sprite.transform.localPosition = rarePosition;
		
			lastStarWidth = rarePosition.x;

			// Each later star moves right by a fraction of its sprite's x scale, and its z drops
			// by one per star.
			rarePosition.x += rare5Scale * 0.6f;
			rarePosition.z -= 1;
		}
		
		for(int i=1;i<rare5Count;++i)
		{
			UISprite sprite = Instantiate(rarity5Sprite) as UISprite;
			GUIManager.GetInstance().SetParent(rarityObject, sprite.gameObject);
			sprite.transform.localPosition = rarePosition;
			
			lastStarWidth = rarePosition.x;

			rarePosition.x += rare5Scale * 0.7f;
			rarePosition.z -= 1;
		}
		
		
		if(0 < rare1Count )
		{
			if(rare5Count == 0)
			{
				// With no big stars, the small stars start at the small template's depth instead
				// of the big template's.
				rarePosition.z = rare1DefaultPos.z;
			}
			

			rarity1Sprite.enabled = true;
			rarePosition.y = rare1DefaultPos.y;
			rarity1Sprite.transform.localPosition = rarePosition;

			lastStarWidth = rarePosition.x;

			rarePosition.x += rare1Scale * 0.7f;
			rarePosition.z -= 1;
		}
		
		for(int i=1;i<rare1Count;++i)
		{
			UISprite sprite = Instantiate(rarity1Sprite) as UISprite;
			GUIManager.GetInstance().SetParent(rarityObject, sprite.gameObject);
			sprite.transform.localPosition = rarePosition;
			
			lastStarWidth = rarePosition.x;

			rarePosition.x += rare1Scale * 0.7f;
			rarePosition.z -= 1;
		}

		// lastStarWidth holds the x of the last star placed, so shifting left by half of it
		// centers the row on the book sprite's x at y 0; a last star at x 40 puts the container 20
		// left of the book.
		rarityObjPos.x -= lastStarWidth*0.5f;
		rarityObject.transform.localPosition = rarityObjPos;
	}

}
