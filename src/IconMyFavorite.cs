/*
 * Plays one group of child UITweeners depending on whether a watched sprite is enabled. Awake
 * collects every child tweener, disables them all and starts the mask-off group. Update then
 * compares the sprite's enabled flag with the last value seen and switches to the on or off group
 * whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


public class IconMyFavorite : MonoBehaviour
{
	// ===========================================================
	// Public Serializable fields
	
	public UISprite		spriteReference;						// マスクがONのときに表示されているスプライト

	public int			TweenGroupNoWhenMaskOn;					// マスクがONになった時に開始するグループID
	public int			TweenGroupNoWhenMaskOff;				// マスクがOFFになった時に開始するグループID

	// ===========================================================
	// Unity lifecycle
	
	private List<UITweener> _listTween;
	/// <summary>
	/// Starts as false to match the off group chosen in Awake. A sprite that is already enabled at
	/// the first Update therefore triggers the on group.
	/// </summary>
	private bool oldSpriteEnable;
	
	// 結構早めに呼ばれる
	void Awake()
	{
		// 子要素に含まれるUITweenerは強制的にenabled=falseにすると同時に、ListにUITweenerをAddしておく
		_listTween = new List<UITweener>();
		// The tweeners are collected once, so tweeners added later are never switched.
		_listTween.AddRange(VersionUtility.GetComponentsInChildren<UITweener>(gameObject));
		_listTween.ForEach(obj=>{
			obj.enabled = false;
		});
		
		// スプライトの前回有効無効をセット
		oldSpriteEnable = false;
		
		// たまに「Start」と「OnEnable」が呼ばれる前に引数で渡されたスプライトの有効無効が変わることがあるので、
		// 「Awake」時点でグループOFFは呼んでおきます。
		// スプライトの有効フラグが後でOnにされた時に、前回有効フラグがoffにことをチェックして、グループONを実行しています。
		ChangeTween(TweenGroupNoWhenMaskOff);
	}
	
	void Start()
	{
	}

	// 常に更新フレーム単位で監視
	void Update()
	{
		// With no sprite reference, the off group set in Awake stays in place.
		if(this.spriteReference != null)
		{
			// 表示中のスプライトの表示有効無効状態の前回値と、現在の値に食い違いがあるかどうか
			if(spriteReference.enabled != oldSpriteEnable )
			{
				// 現在の表示有効無効状態を、次回更新時の為に保存
				oldSpriteEnable = spriteReference.enabled;
				
				// 表示中の有効無効フラグにより、グループアニメーションを変更
				if( spriteReference.enabled )
					ChangeTween(TweenGroupNoWhenMaskOn);
				else
					ChangeTween(TweenGroupNoWhenMaskOff);
			}
		}
	}
	
	/// <summary>
	/// UITweenerを、指定したグループIDのものだけ動作させます
	/// 他グループのUITweenerは強制的に動かないように設定します。
	/// </summary>
	/// <param name="groupNo">
	/// A <see cref="System.Int32"/>
	/// </param>
	private void ChangeTween(int groupNo)
	{
		if(_listTween != null && 0 < _listTween.Count)
		{
			// Exactly the tweeners whose tweenGroup equals groupNo run; every other collected
			// tweener is disabled.
			_listTween.ForEach(obj=>{
				if(obj.tweenGroup == groupNo)
				{
					obj.enabled = true;
				}
				else
				{
					obj.enabled = false;
				}
			});
		}
	}
}
