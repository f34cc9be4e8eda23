/*
 * Wraps a tutorial monster-selection prefab. SetPrefab must run first to assign Model. Init then
 * scales, positions and shows it, finds its child widgets by name, builds one avatar frame and up
 * to four monster frames, and fills each monster's label with attribute text plus a localized
 * description. setVisibleSubParts switches between a selection layout and a decided layout by
 * changing the tag text key and toggling the background, avatar, mascot parts, frames and labels.
 * Screen adjustments go through the ScreenSetting found on the Configure object and are skipped
 * when it is absent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// ゲーム開始前選択ダイアログ.
/// </summary>
public class GameFirstMonsterSelect
{
	#region 定数
	/// <summary>
	/// 未徹郎ID.
	/// </summary>
	private const uint MIINO_ID = 223;

	/// <summary>
	/// モンスター最大数.
	/// </summary>
	private const uint MAX_MONSTER_NEM = 4;
	
	/// <summary>モンスター.</summary>
	public static readonly string[] monsterName = {
		"monster1",
		"monster2",
		"monster3",
		"monster4"
	};

	/// <summary>モンスター説明文.</summary>
	public static readonly string[] monsterString = {
		"string_monster1",
		"string_monster2",
		"string_monster3",
		"string_monster4"
	};

	/// <summary>属性（地）.</summary>
	private const string ATTR_EARTH = "attr_earth";
	
	/// <summary>属性（水）.</summary>
	private const string ATTR_WATER = "attr_water";

	/// <summary>属性（風）.</summary>
	private const string ATTR_WIND = "attr_wind";

	/// <summary>属性（火）.</summary>
	private const string ATTR_FIRE = "attr_fire";
	
	/// <summary>属性（暗）.</summary>
	private const string ATTR_DARK = "attr_dark";
	
	/// <summary>属性（光）.</summary>
	private const string ATTR_LIGHT = "attr_light";
	
	/// <summary>属性（全）.</summary>
	private const string ATTR_ALL = "attr_all";

	#endregion

	#region パーツ変数

	/// <summary>
	/// 背景.
	/// </summary>
	private UISprite bg = null;

	/// <summary>
	/// チュートリアルタグ.
	/// </summary>
	private UILocalize tagText = null;

	/// <summary>
	/// アバターフレーム.
	/// </summary>
	private AvatarFrame avatarFrame = null;

	/// <summary>
	/// モンスターフレーム.
	/// </summary>
	private MonsterFrame[] monsterFrame = new MonsterFrame[MAX_MONSTER_NEM];
	
	/// <summary>
	/// 解像度調整.
	/// </summary>
	private ScreenSetting screen = null;

	#endregion

	#region プロパティ
	/// <summary>
	/// モデルへのアクセス.
	/// </summary>
	/// <value>The model.</value>
	public GameObject Model{set;get;}

	#endregion
	
	#region メソッド

	/// <summary>
	/// GameObjectを設定.
	/// </summary>
	/// <returns>The parent object.</returns>
	/// <param name="obj">GameObject.</param>
	public void SetPrefab( GameObject obj )
	{
		// Every other method reads Model, so this must be called before Init or any of the
		// setters.
		Model = obj;
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public void Init( List<uint> monsterId = null)
	{
		// Init dereferences Model and several of its named children throughout, so SetPrefab must
		// have assigned the matching prefab instance.
		SetScale          ( Vector3.one                      );
		SetPosition       ( new Vector3( 0.0f ,  0.0f ,-24.0f ) );
		SetVisible        ( true                             );

		// シーンクラスを取得
		GameObject go = AccessInstance<Configure>.accessGO();
		// When no Configure object exists, screen stays null and both SetMultiAspect helpers
		// return without doing anything.
		if( go != null )
		{
			screen = go.GetComponent<ScreenSetting>();
		}

		// 背景半透明の黒
		bg = Model.transform.Find("menu_hide_black").GetComponent<UISprite>();
		// A unit-size BoxCollider with zero depth is added to the translucent background sprite;
		// AddComponent adds a new collider on each Init call.
		BoxCollider bgBox = bg.gameObject.AddComponent<BoxCollider>();
		bgBox.center = new Vector3( 0.0f , 0.0f, 0.0f );
		bgBox.size   = new Vector3( 1.0f , 1.0f, 0.0f );
		// The background is aligned to the bottom edge, while the balloon and the tag text below
		// are aligned to the top edge.
		SetMultiAspectBottom( bg.gameObject );
		
		// 8ビット吹き出し
		UISprite balloon = Model.transform.Find("base_tutorial").GetComponent<UISprite>();
		SetMultiAspectTop( balloon.gameObject );
		
		// チュートリアルタグ
		tagText = Model.transform.Find("string_message").GetComponent<UILocalize>();
		SetMultiAspectTop( tagText.gameObject );
		
		// 未徹郎アバター
		Transform parentTrans = Model.transform.Find("avatar");
		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame( parentTrans, parentTrans.Find("avatar_icon") );
		// The avatar shows a fixed monster ID, and its button is disabled, so it only displays.
		avatarFrame.MonsterId = MIINO_ID;
		avatarFrame.ActiveButton = false;

	 
		// モンスター選択
		for( int index = 0; index < monsterFrame.Length; index++ )
		{
			// 範囲チェック
			if( index >= monsterName.Length || monsterId == null || index >= monsterId.Count )
			{
				// Slots beyond the name table or the supplied ID list are skipped and stay null.
				// With a null list all four stay null, which is how GameFirstSummonTop calls Init.
				// Example: a list of two IDs fills slots 0 and 1 only.
				continue;
			}
			Transform parent = Model.transform.Find(monsterName[index]);
			monsterFrame[index] = Singleton<GUIManager>.GetInstance().CreateMonsterFrame< MonsterFrame >( parent, parent.Find("avatar_icon") ) as MonsterFrame;
			monsterFrame[index].MonsterId = monsterId[index];
			monsterFrame[index].MonsterInfo = MonsterData.GetMonster( monsterId[index] );
			// The frame is created under the child named monsterName[index] and is given that same
			// name.
			monsterFrame[index].name  = monsterName[index];
			monsterFrame[index].ActiveButton = true;
			
			
			// 範囲チェック
			if( index < monsterString.Length )
			{
				// モンスター属性
				UILabel studyString = Model.transform.Find( monsterString[index] ).GetComponent<UILabel>();
				// The label gets two lines: the localized attribute name from GetAttrText, which
				// is empty for an out-of-range attribute, and the text from table 100 keyed by the
				// monster ID as a string, so ID 42 looks up key "42".
				studyString.text = GetAttrText( monsterFrame[index].MonsterInfo.attribute ) 
					+ "\n" 
						+ LocalizedData.GetText( 100, monsterId[index].ToString(), false );

			}
		}

		// Init always ends in the selection layout.
		setVisibleSubParts( true );
	}

	/// <summary>
	/// 表示状態の選択.
	/// </summary>
	/// <param name="flg">If set to <c>true</c> flg.</param>
	public void SetVisible (bool flg)
	{
		VersionUtility.SetActive(Model,flg);
	}

	/// <summary>
	/// スケールを設定.
	/// </summary>
	/// <param name="scale">Scale.</param>
	public void SetScale(Vector3 scale)
	{
		Model.transform.localScale = scale;
	}

	/// <summary>
	/// 位置を設定.
	/// </summary>
	/// <param name="pos">Position.</param>
	public void SetPosition(Vector3 pos)
	{
		Model.transform.localPosition = pos;
	}

	/// <summary>
	/// チュートリアルタグ文言設定.
	/// </summary>
	public void SetTagText( string key )
	{
		// Before Init has run, tagText is null and the call does nothing.
		if( tagText != null )
		{
			tagText.key = key;
			tagText.Localize();
		}
	}

	/// <summary>
	/// オブジェクトの削除.
	/// </summary>
	public void Destroy()
	{
		if(Model != null)
		{
			UnityEngine.Object.Destroy(Model);
		}
		// Model is cleared even when it was already null, so Destroy can be called more than once.
		Model = null;
	}

	/// <summary>
	/// 部品の表示状態の変更.
	/// </summary>
	/// <param name="visible"> true：選択表示 false：決定表示.</param>
	public void setVisibleSubParts( bool visible )
	{
		// true shows the "StringTagMonsterSelect" prompt; false shows the "StringTagMonsterDecide"
		// one.
		if( visible )
		{
			SetTagText( "StringTagMonsterSelect" );
		}else{
			SetTagText( "StringTagMonsterDecide" );
		}

		// アバター
		VersionUtility.SetActive(             avatarFrame.gameObject				,visible);
		
		// 背景
		VersionUtility.SetActive(             bg.gameObject							,visible);

		// モンスター説明・たつろー（モンスター決定時は非表示）
		VersionUtility.SetActive( Model.transform.Find("string_mascot").gameObject ,visible);
		// The mascot children are looked up by name on each call. avatarFrame and bg must already
		// exist, so Init has to have run.
		VersionUtility.SetActive( Model.transform.Find("base_mascot"  ).gameObject ,visible);

		// Frames skipped in Init are null and are not toggled. All four description labels are
		// toggled, because they are prefab children that exist whether or not an ID list was
		// given.
		for( int index = 0; index < monsterFrame.Length; index++ )
		{
			// アバター差し替え
			if( monsterFrame[index] != null )
			{
				VersionUtility.SetActive(             monsterFrame[index].gameObject ,visible);
			}

			// モンスター説明を表示・非表示
			VersionUtility.SetActive( Model.transform.Find( monsterString[index] ).gameObject ,visible);

		}
	}

	/// <summary>
	/// 属性テキスト取得.
	/// </summary>
	/// <returns>属性テキスト.</returns>
	/// <param name="attr">Attr.</param>
	private string GetAttrText(uint attr)
	{
		// 属性がない
		if( attr <= 0 || attr >= (uint)MonsterData.Attribute.max_e )
		{
			// Zero, and any value at or above max_e, return an empty string without a lookup.
			// Because attr is unsigned, the <= 0 test only catches zero.
			return string.Empty;
		}
		
		// 属性文字列を取得
		string attrTex = string.Empty;
		// Each known attribute value maps to a localization key, and that key is then looked up in
		// table 1300.
		switch( attr )
		{
		case (uint)MonsterData.Attribute.earth_e:
			attrTex = ATTR_EARTH;
			break;
		case (uint)MonsterData.Attribute.water_e:
			attrTex = ATTR_WATER;
			break;
		case (uint)MonsterData.Attribute.wind_e:
			attrTex = ATTR_WIND;
			break;
		case (uint)MonsterData.Attribute.fire_e:
			attrTex = ATTR_FIRE;
			break;
		case (uint)MonsterData.Attribute.dark_e:
			attrTex = ATTR_DARK;
			break;
		case (uint)MonsterData.Attribute.light_e:
			attrTex = ATTR_LIGHT;
			break;
		case (uint)MonsterData.Attribute.all_e:
			attrTex = ATTR_ALL;
			break;
		}

		return LocalizedData.GetText( 1300, attrTex, false );
	}

	/// <summary>
	/// 上端調整.
	/// </summary>
	/// <param name="go">解像度を調整する GameObject.</param>
	private void SetMultiAspectTop( GameObject go )
	{
		// Skipped when Init found no ScreenSetting.
		if( screen == null ) return;
		screen.setMultiAspectTop( go );
	}
	
	/// <summary>
	/// 下端調整.
	/// </summary>
	/// <param name="go">解像度を調整する GameObject.</param>
	private void SetMultiAspectBottom( GameObject go )
	{
		if( screen == null ) return;
		screen.setMultiAspectBottom( go );
	}
	#endregion
}
