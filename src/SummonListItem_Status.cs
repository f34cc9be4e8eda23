/*
 * Shows one monster's status in a list item by filling child labels that are looked up by object
 * name. initComponent must run first: it caches every child UILabel by name, the frame sprite and
 * the attribute icon, then blanks all fields. SetStatus looks up the monster by the id in the
 * topic info and writes its name, rarity, attribute, max stats and the topic comment. It also
 * shifts the rarity icon and label left for wider numbers. The frame height is kept as the frame's
 * localScale.y and can be reset or stretched from the stored default.
 */
using UnityEngine;

using System.Collections.Generic;

public class SummonListItem_Status : ComponentBase {

	private UISprite spr_Frame = null;		// フレームスプライト
	/// <summary>
	/// Holds the frame's localScale.y captured in initComponent, not a pixel size; it stays 0 if no
	/// "frame" child exists.
	/// </summary>
	private float defFrameHeight;			// フレームスプライトのデフォルト高さ

	private UILabel label_Name = null;		// モンスター名ラベル
	private UILabel label_Rare = null;		// レア度ラベル
	private UILabel label_Attr = null;		// 属性名ラベル
	private UISprite spr_Attr = null;		// 属性アイコン
	private UILabel label_Attack = null;	// 攻撃力ラベル
	private UILabel label_Defense = null;	// 防御力ラベル
	private UILabel label_Hp = null;		// HPラベル
	private UILabel label_Comment = null;	// コメント

	/// <summary>
	/// Keys are child object names such as "name" or "hp"; a field whose label is absent is
	/// silently skipped by setItem.
	/// </summary>
	private Dictionary<string, UILabel> labelDic = new Dictionary<string, UILabel>();
	readonly private Vector3 ICON_RARE_POSITION = new Vector3(-70f, -68f, -5f);
	readonly private Vector3 LABEL_RARE_POSITION = new Vector3(-40f, -68f, -5f);
	/// <summary>
	/// Offset applied once per rarity digit beyond the first.
	/// </summary>
	private const float MOVE_RARE_X = -11f;

	// ステータス初期化
	public void InitStatus() {

		setItem( "name", string.Empty );
		setItem( "rare", string.Empty );
		setItem( "attribute", string.Empty );
		setItem( "attack", string.Empty );
		setItem( "defense", string.Empty );
		setItem( "hp", string.Empty );
		setItem( "comment", string.Empty );

	}

	// ステータス設定
	public void SetStatus( GachaTopicMonsterData.Info	topicInfo ) {

		// A null topic or an unknown monster id blanks every field instead of leaving the previous
		// monster's values shown.
		if ( topicInfo == null ) {
			InitStatus();
			return;
		}

		MonsterData.Info monsterInfo = MonsterData.GetMonster( topicInfo.monsterId );
		if ( monsterInfo == null ) {
			InitStatus();
			return;
		}

		// 名前
		setItem( "name", monsterInfo.Name );

		// レア度
		setItem( "rare", string.Format( "{0}", monsterInfo.rare ) );
		// For rare 10 there are 2 digits, so the icon x becomes -70 + (-11 × 1) = -81 and the
		// label x becomes -51. Single digits keep the base positions.
		int digitrare = monsterInfo.rare.ToString().Length;
		Transform transform_iconrare = findObject<Transform>( transform, "icon_rare" );
		Transform transform_labelrare = findObject<Transform>( transform, "Label_rare" );
		transform_iconrare.localPosition = new Vector3( ICON_RARE_POSITION.x + MOVE_RARE_X * ( digitrare - 1 ), ICON_RARE_POSITION.y, ICON_RARE_POSITION.z );
		transform_labelrare.localPosition = new Vector3( LABEL_RARE_POSITION.x + MOVE_RARE_X * ( digitrare - 1 ), LABEL_RARE_POSITION.y, LABEL_RARE_POSITION.z );

		// 属性
		if( null != spr_Attr) {
			// Attribute 0 or any value above 7 yields an empty name, which hides the icon.
			string iconName = getAttributeAIconSpriteName( monsterInfo.attribute );
			if( string.IsNullOrEmpty( iconName ) ) {
				spr_Attr.enabled = false;
			}
			else {
				spr_Attr.enabled = true;
				spr_Attr.spriteName = iconName;
				spr_Attr.MakePixelPerfect();
			}
		}
		setItem( "attribute", ObneRixAttr.GetString( monsterInfo.attribute ) );

		// 攻撃力
		setItem( "attack", monsterInfo.atkMax );

		// 防御力
		setItem( "defense", monsterInfo.defMax );

		// HP
		setItem( "hp", monsterInfo.hpMax );

		// コメント
		setItem( "comment", topicInfo.comment );

	}

	// フレームの高さをデフォルトに戻す
	public void SetDefaultFrameHeight() {

		setFrameHeight( defFrameHeight );

	}

	// フレームの高さをデフォルト値から指定量伸ばして変更する
	public void AdjustFrameHeight( float addHeight ) {

		// The stretch is added to the stored default, not the current height, so repeated calls do
		// not accumulate.
		setFrameHeight( defFrameHeight + addHeight );

	}

	#region コンポーネント初期化・破棄

	protected override void initComponent() {

		// ラベルを一括取得
		UILabel[] labelArray = gameObject.GetComponentsInChildren<UILabel>( true );
		if( null != labelArray ) {
			foreach( UILabel label in labelArray ) {
				// Inactive children are included, and a later label with a duplicate name replaces
				// the earlier one.
				labelDic[label.name] = label;
			}
		}

		// フレームスプライト取得
		spr_Frame = findObject<UISprite>( transform, "frame" );
		if( null != spr_Frame ) {
			defFrameHeight = spr_Frame.transform.localScale.y;
		}

		spr_Attr = findObject<UISprite>( transform, "icon_attribute" );

		// Runs after the dictionary is filled; called earlier, every setItem would find no label.
		InitStatus();

	}

	protected override void destroyComponent() {



	}

	#endregion


	#region Private Methods

	// 該当ラベルがあれば、設定
	private void setItem( string labelName, int value, float adjustSize = 0f ) {
		setItem( labelName, value.ToString(), adjustSize );
	}
	// 該当ラベルがあれば、設定
	private void setItem( string labelName, uint value, float adjustSize = 0f ) {
		setItem( labelName, value.ToString(), adjustSize );
	}
	// 該当ラベルがあれば、設定
	private void setItem( string labelName, string value, float adjustSize = 0f ) {

		UILabel l;
		if( false == labelDic.TryGetValue( labelName, out l ) ) {		// ラベルを検索
			return;
		}

		l.text = value;
		// The width adjustment runs only for a positive size, and every call in this class uses
		// the default 0.
		if( 0f < adjustSize ) {
			ObneRix.Utility.AdjustTextWidth( l, adjustSize );
		}
		
	}

	// フレームの高さを指定した高さに変更する
	private void setFrameHeight( float height ) {

		if( null == spr_Frame ) {
			return;
		}

		// localScale is a struct property, so it is copied, edited and assigned back.
		Vector3 scale = spr_Frame.transform.localScale;
		scale.y = height;
		spr_Frame.transform.localScale = scale;

	}

	// 属性アイコン名取得
	private string getAttributeAIconSpriteName( uint attr )
	{
		string iconSpriteName = string.Empty;
		switch (attr)
		{
		case 0: iconSpriteName = string.Empty;			break;
		case 1: iconSpriteName = "attribute_ground";	break;
		case 2: iconSpriteName  = "attribute_water";		break;
		case 3: iconSpriteName   = "attribute_fire";		break;
		case 4: iconSpriteName   = "attribute_wind";		break;
		case 5: iconSpriteName   = "attribute_dark";		break;
		case 6: iconSpriteName  = "attribute_light";		break;
		case 7: iconSpriteName    = "attribute_all";		break;
		}
		return iconSpriteName;
	}

	#endregion

}
