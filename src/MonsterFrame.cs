/*
 * Draws one monster card for NGUI screens: the icon texture loaded through a
 * DownloadIconForUITexture, plus attribute, rarity, cost or level, arousal digits and an event or
 * quest bonus badge. Callers hand over data through Info, FriendInfo or MonsterInfo; the setter
 * keeps the master data in mstData and calls SetInfo at once if awakeWindow has run, or sets
 * setInfo so awakeWindow applies it later. SetInfo pushes each value to its widget, then calls
 * setTokkouIcon and setViewMode, and setViewMode switches widgets on and off for the stored mode.
 * updateWindow cycles the bonus badge each time its alpha tween changes direction. The static
 * organizedListData and the static event and quest switches are shared by every frame.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * アイコンとパラメータ表示のフレーム.
 */
public class MonsterFrame : PrefabWindowBase
{
	//	攻撃力アップ特攻.
	const int TOKKOU_KIND_ATTACK			= 0;
	// ボーナス倍率特攻.
	const int TOKKOU_KIND_BONUS			= 1;

	// 絆(コンボ)ボーナス
	const int TOKKOU_KIND_KIZUNA		= 2;

	// クエスト限定特攻
	const int TOKKOU_KIND_QUEST_ATTACK = 3;

	/// <summary>
	/// Sprite names indexed by the TOKKOU_KIND_* values, so the order must match kinds 0 to 3;
	/// changeTokkouIcon and changeTokkouEnable both treat its Length as the number of kinds.
	/// </summary>
	readonly string[] TOKKOU_ICON_NAME = { "icon_tokkou", "icon_bairitu", "icon_kizuna", "icon_qestkou" };

	/**
	 * ビューモード列挙型.
	 */
	public enum ViewMode
	{
		/// <summary>
		/// Each value picks one branch of setViewMode, which decides which overlay widgets are on
		/// for that screen.
		/// </summary>
		normal_e,					//!< 通常モード
		detail_e,					//!< 詳細モード
		list_e,						//!< リストモード
		battle_e,					//!< 戦闘画面
		helper_e,					//!< ヘルパーモード
		evolution_e,				//!< 進化選択モード
		edit_e,						//!< 成長・進化画面用リストモード
		boss_e,						//!< ボスモード.
		material_e,					//!< 素材画面用リストモード.
	};

	/**
	 * リスト画面モード列挙型.
	 */
	public enum ListViewModeForLowSpec
	{
		TeamBuilding,       //!< チーム編成用.
		MonsterLib,         //!< ずかん用.
		MonsterRoom,        //!< モンスタールーム用.
		Strengthening,      //!< 育成.
		Evolution,          //!< 進化用.
	}

	/**
	 * パラメータ列挙型.
	 */
	public enum ParamType
	{
		/// <summary>
		/// SetParamType maps each value to a paramSprite sprite or hides it; skill_e, cost_e and
		/// price_e also send StatusText to nameLabel instead of statusLabel.
		/// </summary>
		none_e,						//!< 表示しない.
		hp_e,						//!< HP表示.
		level_e,					//!< Lv表示.
		attack_e,					//!< 攻撃力.
		defense_e,					//!< 守備力.
		arousal_e,                  //!< 覚醒.
		skill_e,					//!< スキル
		cost_e,
		price_e,
	};

	// 下部付属文章
	public const float UNDER_LABEL_FONT_SCALE_DEFAULT = 22f;
	/// <summary>
	/// Sizes chosen by SetViewPrice from the digit count of the prices; PRICE is also the scale
	/// SetParamType sets for price_e.
	/// </summary>
	public const float UNDER_LABEL_FONT_SCALE_PRICE = 20f;
	public const float UNDER_LABEL_FONT_SCALE_PRICE2 = 18f;
	public const float UNDER_LABEL_FONT_SCALE_PRICE3 = 16f;

	/// <summary>
	/// User-owned monster; when set, it supplies level, arousal and disableInfo, and a true
	/// disableInfo makes setViewMode, SetParamType and StatusText hide the parameters.
	/// </summary>
	UserMonsterData.Info			mInfo;							//!< ユーザーモンスターデータ.
	/// <summary>
	/// Only a false-to-true change with a nonzero monsterId starts a download; setIcon stores the
	/// id before it checks iconLoad, so an id given while loading was off is fetched here later.
	/// </summary>
	public bool IconLoad
	{
		set
		{
			// false → trueで読み込み開始.
			if (!iconLoad && value && monsterId != 0)
			{
				iconLoad = value;
				setIcon(monsterId);
			}
			else
			{
				iconLoad = value;
			}
		}
	}
	/// <summary>
	/// Passed as the third argument of entryIcon, so it only affects icons requested after it is
	/// set.
	/// </summary>
	public int IconLoadWait
	{
		set { iconLoadWait = value; }
	}
	/// <summary>
	/// False when no download component has been created yet.
	/// </summary>
	public bool validDownloadIcon() { return null != downloadIcon ? downloadIcon.validIconRes() : false; }

	// モンスターデータ情報
	MonsterData.Info				mMonsterInfo;					//!< モンスターデータ.

	/// <summary>
	/// Static, so every MonsterFrame shares the OrganizedListData found on the first frame that
	/// awakes with one; setIcon, setIconAvator and the list and material modes read its iconDraw.
	/// </summary>
	static OrganizedListData organizedListData;

	ViewMode						viewMode						= ViewMode.normal_e;	//!< ビューのモード.
	/// <summary>
	/// Zero means no monster: setIcon stops at once and the IconLoad setter does not load.
	/// </summary>
	uint							monsterId						= 0;					//!< モンスターキャラクターID.
	bool							isCheck							= false;				//!< 選択フラグ.
	bool							isMask							= false;				//!< マスクフラグ.
	bool							isMyFavorite					= false;				//!< マイフェイバリットフラグ.
	bool							inDeck							= false;				//!< デッキに既に入っている.
	bool							isEmission						= false;				//!< 発光表示するフラグ.

	/// <summary>
	/// Created on first need by AddIconComponent on the icon texture's GameObject.
	/// </summary>
	DownloadIconForUITexture		downloadIcon					= null;					//!< アイコン画像ダウンロード
	UITexture						iconUITexture					= null;
	/// <summary>
	/// The texture the icon had at awake; SetInfo puts it back when data is cleared.
	/// </summary>
	Texture							emptyTexture					= null;

	UISprite						checkSprite						= null;					//!< チェック枠UISprite
	UISprite						maskSprite						= null;					//!< マスクUISprite
	UISprite						iconMyFavorite					= null;					//!< マイフェイバリットUISprite
	UIFilledSprite					skillGauge						= null;					//!< スキルゲージUISprite
	UISprite						buttonFrameEffect				= null;					//!< ボタンフレームエフェクト
	UISprite						attributeSprite					= null;					//!< 属性UISprite
	UISprite						frameSprite						= null;					//!< モンスターフレームUISprite
	UISprite						numberBase						= null;					//!< 数字の後ろのUISprite
	UISprite						paramSprite						= null;					//!< パラメーターアイコン用UISprite
	UISprite						tokkouSprite					= null;					//!< 特攻アイコン用UISprite
	protected TweenAlpha			tokkouSpriteTween				= null;					//!< 特攻アイコン表示切り替え用Tween
	UILabel							statusLabel						= null;					//!< パラメータ表示UILabel
	UILabel							costLabel						= null;					//!< コスト表示するためのUILabel
	UILocalize						costLabelLocalize				= null;
	UILabel							costNum							= null;					//!< コスト数値表示するためのUILabel
	UILabel							rareLabel						= null;					//!< レアリティ数値表示をするUILabel
	string							rareLabelFormat					= null;					//!< レアリティ文字列フォーマット
	UISprite						rankBase						= null;					//!< ランク・レアリティ帯表示するためのUISprite
	UISprite						monsterBack						= null;					//!< モンスターの後ろのUISprite
	UILabel							deckLabel						= null;					//!< デッキ表示するためのUILabel
	UILocalize						deckLabelLocalize				= null;
	UILabel							tokkouLabel						= null;					//!< 特攻倍率表示用UILabel
	protected UISprite				skillIcon						= null;					//!< スキルアイコン表示用のUISprite
	protected UILabel				turnLabel						= null;					//!< スキルの速度表示用のUILabel
	protected UILabel				levelLabel						= null;					//!< レベル表示用のUILabel
	protected UISprite				arousal							= null;					//!< 覚醒表示用のUISprite
	protected TweenScale			arousalTweenScale				= null;					//!< 覚醒演出用UITweenScale
	/// <summary>
	/// Keys 0 to 9 hold the ones-digit sprites and 10, 20 … 90 the tens-digit sprites, as filled in
	/// awakeWindow.
	/// </summary>
	protected Dictionary<int,UISprite>	arousalNum					= null;					//!< 覚醒数表示用のUISprite
	protected Dictionary<int,TweenAlpha>	arousalTweenNumber			= null;					//!< 覚醒数表示用のUITweenAlpha
	protected TweenAlpha			arousalTweenIcon				= null;					//!< 覚醒演出用UITweenAlpha
	protected UILabel				canArousal						= null;					//!< 進化表示用のUILabel
	protected TweenAlpha			canArousalTween					= null;					//!< 進化表示用のUITweenAlpha
	protected UILabel				nameLabel						= null;					//!< モンスターの名前表示
	protected GameObject			arousalNumBase01				= null;					//!< 覚醒数の0桁
	protected GameObject			arousalNumBase10				= null;					//!< 覚醒数の10桁
	protected UISprite				emission						= null;					//!< リストビューの選択画像
	protected UISprite				leaderFrame						= null;					//!< リーダー表示用のフレーム

	ParamType						paramType						= ParamType.none_e;		//!< パラメータの表示.

	UISprite						iconArrow						= null;					//!< 進化用の矢印
	UILabel							possessed						= null;					//!< 素材モンスターの所持数
	RaritySetting					raritySetting					= null;					//!< レアリティ設定

	/// <summary>
	/// Defaults to true, so icons load as soon as an id is set unless a caller turns this off
	/// first.
	/// </summary>
	bool							iconLoad						= true;					//!< アイコン読み込みフラグ.
	AttributeColorReference[]		attributeColorReference			= null;					//!< モンスター属性に合わせた各ウィジェットの色
	/// <summary>
	/// Copied from the static switches at the end of awakeWindow; a later change to the statics
	/// does not reach frames that have already awoken.
	/// </summary>
	bool							eventEnabled					= true;					//!< 特攻表示が有効になっているか.
	bool							questEnabled					= true;					//!< クエスト限定特攻表示が有効になっているか.
	ImageButton						imageButton						= null;					//!< Button
	/// <summary>
	/// Set by setViewMode: true for every mode except material_e; setTokkouIcon and updateWindow do
	/// nothing with the badge while it is false.
	/// </summary>
	bool 							tokkouEnabled					= false;				//!< 特攻表示が有効か.
	/// <summary>
	/// Picks the main or the sub rates for the attack, bonus and quest kinds; the combo rate has no
	/// main or sub variant.
	/// </summary>
	bool							isMain							= true;					//!< 特攻枠表示用.
	bool							iconArrowFlag					= false;				//!< 進化で隠す.

	int								iconLoadWait					= 0;

	/// <summary>
	/// State the scale tween should have; updateWindow applies it, and SetArousalUpEffect writes it
	/// only when the tween exists.
	/// </summary>
	bool							arousalTweenScaleEnabled		= true;

	/// <summary>
	/// Set when data arrives before awake, so awakeWindow calls SetInfo once it has found the
	/// widgets.
	/// </summary>
	private bool 					setInfo							=false;
	/// <summary>
	/// Set first in awakeWindow; SetInfo and setViewMode return early until then because the widget
	/// fields are still null.
	/// </summary>
	private bool					awake							=false;
	/// <summary>
	/// Pending master data; SetInfo clears it after applying it, so it holds a value only between a
	/// data setter and the next SetInfo.
	/// </summary>
	private MonsterData.Info		mstData							=null;
	
	/// <summary>
	/// Global switch read by each frame only in awakeWindow; set it before frames are created.
	/// </summary>
	static private bool 			_eventEnabled					=false;
	static public bool EventEnabled
	{
		get { return _eventEnabled; }
		set { _eventEnabled=value; }
	}

	static private bool 			_questEnabled					=false;
	static public bool QuestEnabled
	{
		get { return _questEnabled; }
		set { _questEnabled=value; }
	}

	static private bool 			_viewPrice						=false;
	static public bool ViewPrice
	{
		get { return _viewPrice; }
		set { _viewPrice=value; }
	}

	// 特攻アイコンの表示切り替え状態
	int tokkouTweenKind;
	/// <summary>
	/// Last direction seen on tokkouSpriteTween; updateWindow compares against it to detect when
	/// the tween turns.
	/// </summary>
	AnimationOrTween.Direction tokkouTweenDir;

	// 覚醒数の色
	readonly Color AROUSAL_COLOR_NEUTRAL		= new Color((float)96/(float)256,0.64f,(float)256/(float)256);
	readonly Color AROUSAL_COLOR_MAX			= new Color((float)256/(float)256,(float)256/(float)256,(float)128/(float)256);

	/// <summary>
	/// SetParamType moves the cost label and value to the UNDER pair for cost_e and back to the
	/// NEUTRAL pair for every other type; awakeWindow starts them at NEUTRAL.
	/// </summary>
	readonly Vector3 COST_LABEL_NEUTRAL_POSITION	= new Vector3( 30.0f, 47.5f, -15.0f);
	readonly Vector3 COST_VALUE_NEUTRAL_POSITION	= new Vector3( 59.0f, 46.0f, -15.0f);
	readonly Vector3 COST_LABEL_UNDER_POSITION		= new Vector3( 10.0f, -70.0f, -6.0f);
	readonly Vector3 COST_VALUE_UNDER_POSITION		= new Vector3( 39.0f, -71.5f, -6.0f);
	/// <summary>
	/// Name label positions SetNameLabelFormat uses for the right and the left pivot.
	/// </summary>
	readonly Vector3 UNDER_LABEL_FONT_POSITION_LEFT = new Vector3( -53, -70, -6 );
	readonly Vector3 UNDER_LABEL_FONT_POSITION_RIGHT = new Vector3( 53, -70, -6 );

	// 有効化時に表示モードを再設定
	void OnEnable()
	{
		// Reapplies the stored mode each time the object is enabled; before awakeWindow it returns
		// at once because awake is false.
		setViewMode(viewMode);
	}

	/**
	 *	モンスターIDを元画像にして、ボタン作成.
	 *	@param		monsterId		モンスターID(表示アイコン).
	 */
	private void setIcon(uint mId)
	{
		// The id is stored even when no download follows, so the IconLoad setter can fetch it
		// later and MonsterId can read it back.
		monsterId = mId;
		if( monsterId==0 ){
			return;
		}

		if(iconLoad == false) {
			return;
		}

		// Without an icon texture no component is created, and the null check below ends the call.
		AddIconComponent();
		if(null == downloadIcon) {
			return;
		}
		// マスターデータからアイコンIDを取得
		MonsterData.Info info = MonsterData.GetMonster( monsterId );
		if( null!=info ) {
			// Requests the master data's icon id; an id absent from the master data is used as the
			// icon id itself.
			downloadIcon.entryIcon(Resource.Icon.Group.monster_e,(uint)info.icon,iconLoadWait);
		} else {
			downloadIcon.entryIcon(Resource.Icon.Group.monster_e,monsterId,iconLoadWait);
		}
		downloadIcon.IsDraw = organizedListData.iconDraw;
	}
	
	// 特攻アイコン切り替え
	private void changeTokkouIcon()
	{
		// Round-robin search: starting after the current kind, it steps through kinds with
		// wrap-around and stops at the first with a positive rate. For example, if kind 1 is shown
		// and only the combo rate is 1.5, the step to 2 finds 1.5 and shows that badge. The
		// starting kind is checked last, so a badge whose only rate is its own is shown again.
		int kind = tokkouTweenKind;
		float value = 0.0f;
		do {
			tokkouTweenKind++;
			if (tokkouTweenKind>=TOKKOU_ICON_NAME.Length) tokkouTweenKind = 0;
			
			// Reset on each step so the rate of an earlier kind cannot carry over to a kind that
			// has none.
			value = 0.0f;
			
			if(eventEnabled)
			{
				if(tokkouTweenKind == TOKKOU_KIND_ATTACK)
				{
					if(isMain)
					{
						value = EventMonsterBonusData.GetMainBattleStatusRate(monsterId);
					}
					else
					{
						value = EventMonsterBonusData.GetSubBattleStatusRate(monsterId);
					}
				}
				else
				if(tokkouTweenKind == TOKKOU_KIND_BONUS)
				{
					if(isMain)
					{
						value = EventMonsterBonusData.GetMainBonusRate(monsterId);
					}
					else
					{
						value = EventMonsterBonusData.GetSubBonusRate(monsterId);
					}
				}
				else
				if(tokkouTweenKind == TOKKOU_KIND_KIZUNA)
				{
					value = EventMonsterBonusData.GetComboBonusRate(monsterId);
				}
			}
			// Kind 3 is checked only when quest bonuses are on; with quests off it yields 0 and is
			// skipped.
			if(questEnabled)
			{
				if(tokkouTweenKind == TOKKOU_KIND_QUEST_ATTACK)
				{
					if(isMain)
					{
						value = QuestMonsterBonusData.GetMainBattleStatusRate(monsterId);
					}
					else
					{
						value = QuestMonsterBonusData.GetSubBattleStatusRate(monsterId);
					}
				}
			}
			if(value > 0)
			{
				break;
			}
		} while(tokkouTweenKind != kind);
		
		// The value is positive only when the loop broke on a kind; if no kind has a rate the
		// badge is left as it was.
		if(value > 0.0f)
		{
			changeTokkouEnable(tokkouTweenKind, value);
		}
	}

	/**
	 *	アバターIDを元画像にして、アイコン設定.
	 *	@param		aId		アバターID(表示アイコン).
	 */
	private void setIconAvator(uint aId)
	{
		// Unlike setIcon it does not store the id in monsterId, so the IconLoad setter cannot
		// fetch an avatar later.
		if(iconLoad == false) {
			return;
		}

		AddIconComponent();
		if(null == downloadIcon) {
			return;
		}
		downloadIcon.entryIcon(Resource.Icon.Group.avatar_e,aId,iconLoadWait);
		downloadIcon.IsDraw = organizedListData.iconDraw;
	}



	/**
	 *	特攻アイコンの変更.
	 */
	public void setTokkouIcon()
	{
		// Both widgets are hidden first, so a monster with no rates ends with no badge.
		if(null == tokkouSprite) {
			return;
		}
		if(null == tokkouLabel) {
			return;
		}

		// とりあえず、消しておく
		tokkouSprite.enabled = false;
		tokkouLabel.enabled = false;
		
		// SetInfo calls this before setViewMode, so this check sees the flag left by the previous
		// mode switch.
		if(tokkouEnabled == false) {
			return;
		}
		
		// 特攻倍率取得
		float statusRate = 0;
		float bonusRate = 0;
		float questRate = 0;
		float comboBonusRate = 0;
		if(eventEnabled) {
			if(isMain) {
				bonusRate = EventMonsterBonusData.GetMainBonusRate(monsterId);
			} else {
				bonusRate = EventMonsterBonusData.GetSubBonusRate(monsterId);
			}
			
			if(isMain) {
				statusRate = EventMonsterBonusData.GetMainBattleStatusRate(monsterId);
			} else {
				statusRate = EventMonsterBonusData.GetSubBattleStatusRate(monsterId);
			}
			
			comboBonusRate = EventMonsterBonusData.GetComboBonusRate(monsterId);
		}
		
		if(questEnabled) {
			if(isMain) {
				questRate = QuestMonsterBonusData.GetMainBattleStatusRate(monsterId);
			} else {
				questRate = QuestMonsterBonusData.GetSubBattleStatusRate(monsterId);
			}
		}
		
		// Later checks overwrite earlier ones, so the priority is attack, then bonus, then combo,
		// then quest; with statusRate 2 and questRate 1.5, kind 0 with "x2" is shown.
		int kind = -1;
		float num = 0.0f;
		if(0.0f < questRate)
		{
			num = questRate;
			kind = TOKKOU_KIND_QUEST_ATTACK;
		}
		if(0.0f < comboBonusRate)
		{
			num = comboBonusRate;
			kind = TOKKOU_KIND_KIZUNA;
		}
		if(0.0f < bonusRate)
		{
			num = bonusRate;
			kind = TOKKOU_KIND_BONUS;
		}
		if(0.0f < statusRate)
		{
			num = statusRate;
			kind = TOKKOU_KIND_ATTACK;
		}
		
		if(0 <= kind)
		{
			// 特攻倍率のアイコンの表示切り替え
			changeTokkouEnable(kind, num);
		}
	}

	/**
	 *	特攻スキルに応じてアイコンの変更.
	 */
	private void changeTokkouEnable(int kind, float value)
	{
		if(null == tokkouSprite) {
			return;
		}
		if(null == tokkouLabel) {
			return;
		}

		// Kinds outside the icon table hide the badge; the text is "x" plus the float's default
		// string, for example 1.5 gives "x1.5".
		if(0 <= kind && kind < TOKKOU_ICON_NAME.Length)
		{
			tokkouSprite.enabled = true;
			tokkouLabel.enabled = true;
			tokkouSprite.spriteName = TOKKOU_ICON_NAME[kind];
			tokkouLabel.text = "x" + value;
		}
		else
		{
			tokkouSprite.enabled = false;
			tokkouLabel.enabled = false;
		}
	}

	/**
	 *	属性アイコンの変更.
	 */
	private void setAttribute(uint attribute)
	{
		// When the lookup gives a null or empty name nothing changes and the previous attribute
		// look stays.
		string resName = ObneRixAttr.GetAttributeAIconSpriteName(attribute);
		// サポート表示と共用するようになったので変更
		if(!string.IsNullOrEmpty(resName)) {
			// A frame with its own attribute sprite changes only that sprite; only frames without
			// one recolor their AttributeColorReference components.
			if(attributeSprite) {
				attributeSprite.spriteName = resName;
			}
			else if(null != attributeColorReference) {
				foreach(var item in attributeColorReference) {
					if(item) {
						item.ChangeColor(resName);
					}
				}
			}
		}
	}
	
	/**
	 *	レアリティ変更
	 */
	private void setRarity(int rare)
	{
		// The format text is loaded once and cached, and the rarity goes in as its first argument.
		if(raritySetting) {
			raritySetting.SetRarity(rare);
		}
		if(rareLabel) {
			if(string.IsNullOrEmpty(rareLabelFormat)) {
				rareLabelFormat = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterFrame, "rareWithCount");
			}
			rareLabel.text = string.Format(rareLabelFormat, rare);
		}
	}
	
	/**
	 *	レアリティ文字列の表示非表示切り替え
	 */
	private void setRarityVisible(bool bVisible) {
		// Both the RaritySetting component and the rarity label follow the same flag.
		if(raritySetting) {
			raritySetting.SetRarityVisible(bVisible);
		}

		if(rareLabel) {
			rareLabel.enabled = bVisible;
		}
	}

	/**
	 *	コスト表示.
	 */
	private void setCost(int cost)
	{
		// In helper mode the number shows mInfo.level and the cost argument is not used;
		// setViewMode gives helper mode the "Level" caption to match.
		switch(viewMode) {
		case ViewMode.helper_e:
			if((null != mInfo) && (costNum)) {
				costNum.text = string.Format("{0}", mInfo.level);
			}
			break;
		default:
			if(costNum) {
				costNum.text = string.Format("{0}", cost);
			}
			break;
		}
	}

	/**
	 *	アイコン表示のモードをセットする.
	 *	@param		mode				新しいモード.
	 */
	private void setViewMode(ViewMode mode)
	{
		// Does not store mode; only FrameViewMode does, so a later OnEnable or SetInfo reapplies
		// the stored viewMode. Frames whose mInfo hides its info stop here after checkDisable has
		// hidden the parameters. Each branch writes the enabled state of most widgets, so
		// switching modes does not keep overlays from the previous one.
		if(!awake) return;
		if(checkDisable() == true) {
			return;
		}
		switch(mode) {

		/**
		 *	通常モード.
		 */
		case ViewMode.normal_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = false;
			}
			setRarityVisible( false );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = isEmission;
			}
			// The badge stays allowed in this mode; setTokkouIcon and updateWindow do the showing.
			tokkouEnabled = true;
			break;

		/**
		 * 詳細モード.
		 */
		case ViewMode.detail_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = true;
			}
			setRarityVisible( true );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = false;
			}
			tokkouEnabled = true;
			break;


		/**
		 *	リスト.
		 */
		case ViewMode.list_e:
			// The icon texture follows the shared iconDraw flag only once the download has
			// completed.
			if(organizedListData!=null 
				&& downloadIcon!=null
				&& downloadIcon.IsComplete 
				&& iconUITexture!=null){
				iconUITexture.enabled = organizedListData.iconDraw;
			}

			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = true;
			}
			if(numberBase) {
				numberBase.enabled = true;
			}
			if(paramSprite) {
				paramSprite.enabled = true;
			}
			if(costLabel) {
				costLabel.enabled = true;
			}
			if(costNum) {
				costNum.enabled = true;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = true;
			}
			setRarityVisible( true );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			// InDeck toggles the label's GameObject, so the widget itself is left enabled and only
			// its object is turned off here; call InDeck after a mode switch.
			if(deckLabel) {
				//最初は消しておいて、実際はタイマーで消す
				deckLabel.enabled = true;
				VersionUtility.SetActive(deckLabel.gameObject, false);
			}
			if(deckLabelLocalize) {
				deckLabelLocalize.key = "Edit";
				deckLabelLocalize.Localize();
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = isEmission;
			}
			tokkouEnabled = true;
			break;


		/**
		 *	戦闘画面モード.
		 */
		case ViewMode.battle_e:
			// Battle mode forces the icon on and activates the skill gauge object, which
			// awakeWindow deactivated.
			if(iconUITexture) {
				iconUITexture.enabled = true;
			}
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				VersionUtility.SetActive(skillGauge.gameObject, true);
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = false;
			}
			setRarityVisible( false );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = false;
			}
			// Arousal is shown against the master maximum; with no user data it is hidden through
			// a maximum of 0.
			if(mInfo != null) {
				SetArousal(mInfo.arousal, mInfo.mstData.arousalMax);
			} else {
				SetArousal(0, 0);
			}
			tokkouEnabled = true;
			break;

		/**
		 *	ヘルパー画面モード.
		 */
		case ViewMode.helper_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = true;
			}
			if(costNum) {
				costNum.enabled = true;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = true;
			}
			setRarityVisible( true );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				// Pairs with setCost, which puts the level in costNum for this mode.
				costLabelLocalize.key = "Level";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(deckLabelLocalize) {
				deckLabelLocalize.key = "Edit";
				deckLabelLocalize.Localize();
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = false;
			}
			tokkouEnabled = true;
			break;

		/**
		 *	進化用リスト画面.
		 */
		case ViewMode.evolution_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = false;
			}
			setRarityVisible( false );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = true;
			}
			if(deckLabelLocalize) {
				deckLabelLocalize.key = "Edit";
				deckLabelLocalize.Localize();
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = false;
			}
			tokkouEnabled = true;
			break;

		/**
		 *	育成、進化における、画面右上のモンスター情報リスト
		 */
		case ViewMode.edit_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = false;
			}
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(emission) {
				emission.enabled = isEmission;
			}
			// With no user monster, rarity and level stay hidden; with one, they are shown and
			// arousal is refreshed.
			if(mInfo == null) {
				// 未選択時
				setRarityVisible( false );
				if(levelLabel) {
					levelLabel.enabled = false;
				}
			} else {
				// 選択時
				setRarityVisible( true );
				if(levelLabel) {
					levelLabel.enabled = true;
				}
				SetArousal(mInfo.arousal, mInfo.mstData.arousalMax);
			}
			tokkouEnabled = true;
			break;

		/**
		 *	ボス表示用
		 */
		case ViewMode.boss_e:
			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = false;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = false;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = false;
			}
			setRarityVisible( false );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				deckLabel.enabled = false;
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = true;
			}
			if(emission) {
				emission.enabled = false;
			}
			// Without user data the arousal display is left as it was.
			if(mInfo != null) {
				SetArousal(mInfo.arousal, mInfo.mstData.arousalMax);
			}
			tokkouEnabled = true;
			break;

		/**
		 *	素材選択用リスト.
		 */
		case ViewMode.material_e:
			// Material lists share the list-mode icon rule and also show the possessed count and
			// the evolution arrow from SetInfo.
			if(organizedListData!=null 
				&& downloadIcon!=null
				&& downloadIcon.IsComplete 
				&& iconUITexture!=null){
				iconUITexture.enabled = organizedListData.iconDraw;
			}

			if(attributeSprite) {
				attributeSprite.enabled = true;
			}
			if(maskSprite) {
				maskSprite.enabled = isMask;
			}
			if(statusLabel) {
				statusLabel.enabled = false;
			}
			if(numberBase) {
				numberBase.enabled = false;
			}
			if(paramSprite) {
				paramSprite.enabled = false;
			}
			if(costLabel) {
				costLabel.enabled = false;
			}
			if(costNum) {
				costNum.enabled = false;
			}
			if(checkSprite) {
				checkSprite.enabled = isCheck;
			}
			if(iconMyFavorite) {
				iconMyFavorite.enabled = isMyFavorite;
			}
			if(skillGauge) {
				skillGauge.fillAmount = 0.0f;
			}
			if(rankBase) {
				rankBase.enabled = true;
			}
			setRarityVisible( true );
			if(buttonFrameEffect) {
				buttonFrameEffect.enabled = false;
			}
			if(costLabelLocalize) {
				costLabelLocalize.key = "Cost";
				costLabelLocalize.Localize();
			}
			if(deckLabel) {
				//最初は消しておいて、実際はタイマーで消す
				deckLabel.enabled = true;
				VersionUtility.SetActive(deckLabel.gameObject, false);
			}
			if(deckLabelLocalize) {
				deckLabelLocalize.key = "Edit";
				deckLabelLocalize.Localize();
			}
			if(skillIcon) {
				skillIcon.enabled = false;
			}
			if(turnLabel) {
				turnLabel.enabled = false;
			}
			if(levelLabel) {
				levelLabel.enabled = false;
			}
			// 進化参照用
			if(iconArrow) {
				iconArrow.enabled = iconArrowFlag;
			}
			if(possessed) {
				possessed.enabled = true;
			}
			if(emission) {
				emission.enabled = false;
			}
			// The only mode that turns the badge off: updateWindow stops cycling, and the next
			// setTokkouIcon hides it.
			tokkouEnabled = false;
			break;	
		}
	}

	/**
	 *	パラメータに合わせて、アイコンの変更.
	 */
	private void SetParamType(ParamType type)
	{
		// Both early returns leave paramType unchanged, and StatusText routes its text by that
		// stored value.
		if(null == paramSprite) {
			return;
		}
		if(mInfo != null && mInfo.disableInfo) {
			return;
		}
		paramType = type;

		switch(type) {
		case ParamType.none_e:
			paramSprite.enabled = false;
			break;

		case ParamType.hp_e:
			paramSprite.enabled = true;
			paramSprite.spriteName = "icon_view_hp";
			break;

		case ParamType.attack_e:
			paramSprite.enabled = true;
			paramSprite.spriteName = "icon_view_attack";
			break;

		case ParamType.defense_e:
			paramSprite.enabled = true;
			paramSprite.spriteName = "icon_view_defense";
			break;

		case ParamType.level_e:
			paramSprite.enabled = true;
			paramSprite.spriteName = "icon_view_level";
			break;

		case ParamType.arousal_e:
			paramSprite.enabled = true;
			paramSprite.spriteName = "icon_kakusei";
			break;

		case ParamType.skill_e:
			paramSprite.enabled = false;
			break;

		case ParamType.cost_e:
			paramSprite.enabled = false;
			break;
		case ParamType.price_e:
			paramSprite.enabled = false;
			break;
		}

		// コストだけ表示位置を下にする
		if(type == ParamType.cost_e) {
			if(costLabel) {
				costLabel.transform.localPosition = COST_LABEL_UNDER_POSITION;
			}
			if(costNum) {
				costNum.transform.localPosition = COST_VALUE_UNDER_POSITION;
			}
		} else {
			if(costLabel) {
				costLabel.transform.localPosition = COST_LABEL_NEUTRAL_POSITION;
			}
			if(costNum) {
				costNum.transform.localPosition = COST_VALUE_NEUTRAL_POSITION;
			}
		}
		// 売却時はフォント位置を変える
		if(type == ParamType.price_e) {
			SetNameLabelFormat(UIWidget.Pivot.Right, UNDER_LABEL_FONT_SCALE_PRICE);
		}
		else {
			SetNameLabelFormat(UIWidget.Pivot.Left, UNDER_LABEL_FONT_SCALE_DEFAULT);
		}
	}

	/// <summary>
	/// Sets enabled on every UIWidget under the given object.
	/// </summary>
	private void SetWidgetVisible(GameObject gobj, bool bVisible) {
		foreach(var widget in VersionUtility.GetComponentsInChildren<UIWidget>(gobj)) {
			widget.enabled = bVisible;
		}
	}

	/**
     * DownloadIconForUITextureコンポーネントの追加補助メソッド
	 */
	private void AddIconComponent() {
		// Reuses a component already on the texture's object; only a newly added one gets
		// CallInitialize.
		if(null == downloadIcon && iconUITexture) {
			downloadIcon = iconUITexture.gameObject.GetComponent<DownloadIconForUITexture>();
			if(!downloadIcon) {
				downloadIcon = iconUITexture.gameObject.AddComponent<DownloadIconForUITexture>();
				downloadIcon.CallInitialize();
			}
		}
	}

	/// <summary>
	/// Applies the pending master data to the widgets. A null mstData puts back the empty texture
	/// and clears monsterId to 0 through setIcon(0), with no download. It then always refreshes the
	/// badge and reapplies the stored mode.
	/// </summary>
	private void 
	SetInfo(){
		if(!awake) return;
		if(mstData == null) {
			iconUITexture.mainTexture					= emptyTexture;
			setAttribute(0);
			setIcon(0);
			SetArousal(0);
		} else {
			// The icon goes first so monsterId is current before the bonus rates are looked up by
			// setTokkouIcon.
			setIcon(mstData.monsterId);
			setAttribute(mstData.attribute);
			setRarity(mstData.rare);
			setCost(mstData.cost);
			// Level and arousal come only from user data; master data alone hides arousal with a
			// maximum of 0.
			if(mInfo != null) {
				SetLevel(mInfo.level);
				SetArousal(mInfo.arousal, mInfo.mstData.arousalMax);
			} else {
				SetArousal(0, 0);
			}

			if(null != possessed) {
				// Looks up how many copies share this monster id; an id missing from the
				// dictionary shows "0".
				Dictionary<uint,int> dictSameMonster = UserMonsterData.getMonsterIdCounterDict(true);
				if(dictSameMonster.ContainsKey(mstData.monsterId)) {
					possessed.text = string.Empty + dictSameMonster[mstData.monsterId];
				} else {
					possessed.text = "0";
				}
			}

			// 進化参加の表示用
			if(null != iconArrow) {
				// When the monster is an evolution material, MaterialEvolutionList.MATERIAL_COLOR
				// is put before the count text; material mode uses the same flag to show the
				// arrow.
				iconArrowFlag = UserMonsterData.cehckEvolutionCombine(EvolutionCombineData.Type.EvolutionMaterial_e, mstData.monsterId );
				if( iconArrowFlag && null!=possessed ){
					possessed.text = MaterialEvolutionList.MATERIAL_COLOR + possessed.text;
				}
			}
			
			// Cleared so the data is applied only once.
			mstData = null;
		}
		setTokkouIcon();
		setViewMode(viewMode);
	}

	/**
	 *	情報非表示のモンスターならパラメータ表示を消す.
	 *	@return		非表示ならtrue.
	 */
	private bool checkDisable()
	{
		// Returns true only for user data with disableInfo set, and as a side effect hides the
		// cost, parameter icon, arousal icon and rarity.
		if(mInfo == null) {
			return false;
		}
		if(!mInfo.disableInfo) {
			return false;
		}
		if(costLabel != null) {
			costLabel.enabled = false;
		}
		if(costNum != null) {
			costNum.enabled = false;
		}
		if(paramSprite != null) {
			paramSprite.enabled = false;
		}
		if(arousal != null) {
			arousal.enabled = false;
		}
		setRarityVisible( false );
		return true;
	}
	
	/// <summary>
	/// Sets awake first, finds every widget by name, sets starting visibility, then runs any
	/// deferred SetInfo. The event and quest switches are copied after that SetInfo, so a deferred
	/// SetInfo works with the field defaults rather than the statics. paramType is reset to none_e
	/// last.
	/// </summary>
	protected override void awakeWindow()
	{
		
		awake=true;
		
		// Unity's bool test treats a destroyed component as missing, so the shared field is filled
		// again in that case.
		if(!organizedListData) {
			organizedListData = gameObject.GetComponent<OrganizedListData>();
		}


		raritySetting = gameObject.GetComponent<RaritySetting>();
		attributeColorReference = gameObject.GetComponents<AttributeColorReference>();
		// ウィジェットを取得.
		iconUITexture				= getWidget<UITexture>("MonsterChara");
		if(iconUITexture) {
			emptyTexture			= iconUITexture.mainTexture;
		}
		attributeSprite				= getWidget<UISprite>("attribute");
		frameSprite					= getWidget<UISprite>("frame");
		maskSprite					= getWidget<UISprite>("mask");
		statusLabel					= getWidget<UILabel>("Label");
		costLabel					= getWidget<UILabel>("cost_label");
		costNum						= getWidget<UILabel>("cost");
		rankBase					= getWidget<UISprite>("rank_base");
		UISprite rarity_top			= getWidget<UISprite>("rarity1");
		UISprite rarity_bottom		= getWidget<UISprite>("rarity5");
		checkSprite					= getWidget<UISprite>("check_icon00");
		iconMyFavorite				= getWidget<UISprite>("icon_myfavorite");
		skillGauge					= getWidget<UIFilledSprite>("SkillGauge");
		buttonFrameEffect			= getWidget<UISprite>("button_frame_effect");
		numberBase					= getWidget<UISprite>("number_base");
		paramSprite					= getWidget<UISprite>("param");
		monsterBack					= getWidget<UISprite>("MonsterBack");
		rareLabel					= getWidget<UILabel>("rare_label");
		deckLabel					= getWidget<UILabel>("deck_label");
		skillIcon					= getWidget<UISprite>("skill_icon");
		turnLabel					= getWidget<UILabel>("turnLabel");
		levelLabel					= getWidget<UILabel>("level_label");
		tokkouSprite				= getWidget<UISprite>("icon_tokkou");
		if(tokkouSprite) {
			tokkouSpriteTween		= tokkouSprite.GetComponent<TweenAlpha>();
		}
		tokkouLabel					= getWidget<UILabel>("tokkou_label");

		iconArrow					= getWidget<UISprite>("icon_arrow");
		possessed					= getWidget<UILabel>("possessed");
		emission					= transform.Find("button_frame_effect").GetComponent<UISprite>();
		leaderFrame					= getWidget<UISprite>("LeaderFrame");
		// 覚醒表示
		arousal						= getWidget<UISprite>("arousal");
		if(arousal != null) {
			// The scale tween sits on the arousal sprite's parent, one level up.
			arousalTweenScale		= arousal.transform.parent.GetComponent<TweenScale>();	//※階層が一つ外に
			arousalTweenIcon		= arousal.GetComponent<TweenAlpha>();
		}
		canArousal					= getWidget<UILabel>("can_arousal_label");
		if(canArousal != null) {
			canArousalTween			= canArousal.GetComponent<TweenAlpha>();
		}
		// 覚醒数表示
		if(arousal != null) {
			arousalNumBase01		= arousal.transform.parent.FindChild("arousal_num_base01").gameObject;
			arousalNumBase10		= arousal.transform.parent.FindChild("arousal_num_base10").gameObject;
			arousalNum				= new Dictionary<int,UISprite>();
			arousalTweenNumber		= new Dictionary<int,TweenAlpha>();
			// Both loops stop at the first missing name, so digit sprites must be numbered without
			// gaps; if "arousal_num3" is absent, 3 to 9 are not registered.
			for(int i = 0; i < 10; ++i) {
				UISprite tmp		= getWidget<UISprite>("arousal_num" + i);
				if(null == tmp) {
					break;
				}
				arousalNum.Add(i, tmp);
				arousalTweenNumber.Add(i, tmp.GetComponent<TweenAlpha>());
			}
			for(int j = 10; j < 100; j += 10) {
				UISprite tmp		= getWidget<UISprite>("arousal_num" + j);
				if(null == tmp) {
					break;
				}
				arousalNum.Add(j, tmp);
				arousalTweenNumber.Add(j, tmp.GetComponent<TweenAlpha>());
			}
		}
		nameLabel						= getWidget<UILabel>("name_label");
		imageButton						= gameObject.GetComponent<ImageButton>();
		
		// 各種状態.
		if(attributeSprite) {
			attributeSprite.enabled			= true;
		}
		if(frameSprite) {
			frameSprite.enabled				= true;
		}
		if(maskSprite) {
			maskSprite.enabled				= isMask;
		}
		if(statusLabel) {
			statusLabel.enabled				= false;
		}
		if(checkSprite) {
			checkSprite.enabled				= isCheck;
		}
		if(iconMyFavorite) {
			iconMyFavorite.enabled			= isMyFavorite;
		}
		if(numberBase) {
			numberBase.enabled				= false;
		}
		if(paramSprite) {
			paramSprite.enabled				= false;
		}
		if(rankBase) {
			rankBase.enabled				= false;
		}
		if(skillGauge) {
			VersionUtility.SetActive(skillGauge.gameObject, false);
		}
		if(buttonFrameEffect) {
			buttonFrameEffect.enabled		= false;
		}
		// The localize component is taken from the cost label, and its key is set to "Cost" at
		// start.
		if(costLabel) {
			costLabelLocalize				= costLabel.GetComponent<UILocalize>();
			costLabelLocalize.key			= "Cost";
			costLabelLocalize.Localize();
		}
		if(rareLabel) {
			rareLabel.enabled				= false;
		}
		if(nameLabel) {
			nameLabel.enabled				= false;
		}
		// コスト表示位置の初期化
		if(costLabel) {
			costLabel.transform.localPosition = COST_LABEL_NEUTRAL_POSITION;
		}
		if(costNum) {
			costNum.transform.localPosition = COST_VALUE_NEUTRAL_POSITION;
		}

		// Arousal starts hidden, with its scale effect and the evolution label off.
		SetArousal(0, 0);
		SetArousalUpEffect(false);
		SetCanArousal(false);

		if(rarity_bottom) {
			rarity_bottom.enabled			= false;
		}
		if(rarity_top) {
			rarity_top.enabled				= false;
		}
		if(deckLabel) {
			deckLabel.enabled				= false;
			deckLabelLocalize				= deckLabel.GetComponent<UILocalize>();
			deckLabelLocalize.key			= "Edit";
			deckLabelLocalize.Localize();
		}
		if(skillIcon) {
			skillIcon.enabled				= false;
		}
		if(turnLabel) {
			turnLabel.enabled				= false;
		}
		if(emission) {
			emission.enabled				= false;
		}
		if(leaderFrame) {
			leaderFrame.enabled				= false;
		}
		if(setInfo) {
			SetInfo();
		}

		
		// Frames created after the statics change pick up the new values; earlier frames keep
		// theirs.
		eventEnabled=_eventEnabled;
		questEnabled=_questEnabled;
		paramType=ParamType.none_e;
		
	}
	/// <summary>
	/// Polls the badge tween each update; the badge kind moves on only when the direction turns
	/// away from Forward, so it changes once per full back-and-forth cycle of the tween.
	/// </summary>
	protected override void updateWindow()
	{
		// 特攻が表示状態ならアイコンを定期的に切り替える
		if(tokkouEnabled) {
			if(eventEnabled || questEnabled) {
				if(tokkouTweenDir != tokkouSpriteTween.direction) {
					if(tokkouTweenDir == AnimationOrTween.Direction.Forward) {
						changeTokkouIcon();
					}
					tokkouTweenDir				= tokkouSpriteTween.direction;
				}
			}
		}
		
		// 強制更新の際はスケール無限膨張が止まらなくなるので修正。
		if(null != arousalTweenScale
			&& arousalTweenScale.enabled != arousalTweenScaleEnabled)
		{
			arousalTweenScale.enabled = arousalTweenScaleEnabled;
			arousalTweenScale.transform.localScale = new Vector3(1,1,1);
		}

	}
	/**
	 *	モンスターのアイコンを表示する
	 */
	public UITexture CharaIcon {
		get{ return iconUITexture; }
	}
	#region Setter Getter

	/**
	 *	UserMonsterData.Info情報のセット.
	 */
	public UserMonsterData.Info Info{
		// A null value clears the pending data, so SetInfo shows the empty texture.
		get{ return mInfo; }
		set {
			mInfo = value;
			if (value==null) mstData=null;
			else mstData = value.mstData;
			if(awake) SetInfo(); else setInfo=true;
		}
	}
	/**
	 *	FriendData.Info情報のセット.
	 */
	public FriendData.Info FriendInfo{
		// Uses the friend's leader master data; mInfo is not changed.
		set {
			if (value==null) mstData=null;
			else mstData = value.leader.mstData;
			if(awake) SetInfo(); else setInfo=true;
		}
		
	}

	/**
	 *	MonsterData.Info情報のセット.
	 */
	public MonsterData.Info MonsterInfo{
		// mMonsterInfo keeps the value for the getter, and mstData gets the same object for
		// SetInfo.
		get{ return mMonsterInfo; }
		set {
			mMonsterInfo = value;
			if (value==null) mstData=null;
			else mstData = value;

			if(awake) SetInfo(); else setInfo=true;
		}
	}

	/**
	 *	モンスターキャラクターIDのセット.
	 */
	public uint MonsterId{
		// Sets only the icon and a reset attribute; rarity, cost, level and arousal are not
		// touched.
		get{
			return this.monsterId;
		}
		set{
			//スケジューリングの為の登録にしても最低限の対応をする
			MonsterData.Info info = MonsterData.GetMonster( value );
			if( null!=info ) {
				setIcon(info.monsterId);
			} else {
				setIcon(value);
			}

			setAttribute(0);
			setViewMode(viewMode);
		}
	}
	
	/**
	 *	ビュー用のモードのセット.
	 */
	public ViewMode FrameViewMode{
		// Stores the mode before applying it, so OnEnable and SetInfo later reapply the same mode.
		get{
			return this.viewMode;
		}
		set{
			this.viewMode = value;
			setViewMode(viewMode);
		}
	}
	
	/**
	 *	パラメータの設定.
	 */
	public string StatusText
	{
		// Text goes to one of three places: hidden entirely for monsters whose info is hidden, to
		// nameLabel for skill, cost and price types, or to statusLabel otherwise. numberBase
		// follows whichever label shows it, and empty text hides the label.
		set
		{
			if(statusLabel)
			{
				if(mInfo != null && mInfo.disableInfo == true)
				{
					statusLabel.text = string.Empty;
					statusLabel.enabled = false;
					if(numberBase) {
						numberBase.enabled = false;
					}
				}
				else if(paramType == ParamType.skill_e || paramType == ParamType.cost_e || paramType == ParamType.price_e) {
					//名前はstatusLabel別だが、スキル画面では使わないのでOKだろ（この状況で進化はないはずだしな）
					statusLabel.enabled = false;
					if(nameLabel) {
						nameLabel.text = value;
						nameLabel.enabled = (!string.IsNullOrEmpty(value));
					}
					if(numberBase) {
						numberBase.enabled = nameLabel.enabled;
					}
				} else {
					statusLabel.text = value;
					statusLabel.enabled = (!string.IsNullOrEmpty(value));
					if(nameLabel) {
						nameLabel.enabled = false;
					}
					if(string.IsNullOrEmpty(value)) {
						paramSprite.enabled	= false;
					}
					if(numberBase) {
						numberBase.enabled = statusLabel.enabled;
					}
				}
			}
		}
	}

	/**
	 *	レベルの設定.
	 */
	public int Level
	{
		// Writes "Lv " and the value to the level label at once, whatever the mode; setViewMode
		// decides whether it is visible.
		set
		{
			SetLevel(value);
		}
	}

	/**
	 *	パラメータアイコンのタイプの設定.
	 */
	public ParamType ParamIconType
	{
		// Call before StatusText, because the stored type decides where the text goes.
		set
		{
			SetParamType(value);
		}
	}
	
	/**
	 *	チェック設定
	 */
	public bool Check
	{
		// The flag is stored so that each setViewMode call restores it, except boss mode, which
		// hides the check.
		get { return this.isCheck; }
		set
		{
			this.isCheck = value;
			if(checkSprite) {
				checkSprite.enabled = this.isCheck;
			}
		}
	}

	/**
	 *	Sprite名設定
	 */
	public string CheckSpriteName
	{
		get {
			return null == checkSprite ? null : checkSprite.spriteName;
		}
		set {
			if(checkSprite) {
				checkSprite.spriteName = value;
			}
		}
	}

	/**
	 *	Position設定
	 */
	public Vector3 CheckPos
	{
		// Returns Vector3.zero when the frame has no check sprite.
		get {
			return null == checkSprite ? Vector3.zero : checkSprite.transform.localPosition;
		}
		set {
			if(checkSprite) {
				checkSprite.transform.localPosition = value;
			}
		}
	}

	/**
	 *	スケール設定
	 */
	public Vector3 CheckScale
	{
		get {
			return null == checkSprite ? Vector3.zero : checkSprite.transform.localScale;
		}
		set {
			if(checkSprite) {
				checkSprite.transform.localScale = value;
			}
		}
	}

	/**
	 *	マスク設定.
	 */
	public bool Mask{
		// Stored, so each mode switch restores the mask.
		get { return this.isMask; }
		set{
			this.isMask = value;
			if(maskSprite) {
				
				maskSprite.enabled = this.isMask;
			}
		}
	}
	
	/**
	 *	マイフェイバリット表示設定.
	 */
	public bool MyFavorite {
		get { return this.isMyFavorite; }
		set{
			this.isMyFavorite = value;
			if(iconMyFavorite) {
				iconMyFavorite.enabled = this.isMyFavorite;
			}
		}
	}
	
	/**
	 *	ボタン有効無効設置.
	 */
	public bool ActiveButton {
		// False when there is no ImageButton component.
		get { return imageButton && imageButton.enabled; }
		set
		{
			if(imageButton) {
				imageButton.enabled = value;
			}
		}
	}

	/**
	 * ボタンフレームエフェクトUISprite.
	 */
	public UISprite FrameEffect {
		get { return buttonFrameEffect; }
	}

	#endregion

	/// <summary>
	/// Every setViewMode branch turns this effect off, so call this after any mode change.
	/// </summary>
	public void SetFrameEffect(bool isenabled, Color color) {
		if(null == buttonFrameEffect) {
			return;
		}
		buttonFrameEffect.color = color;
		buttonFrameEffect.enabled = isenabled;
	}

	/// <summary>
	/// Sets the alpha on each UIWidget that GetComponentsInChildren finds, which includes the
	/// frame's own widgets.
	/// </summary>
	public float Alpha {
		set {
			var alpha = value;
			foreach(var widget in GetComponentsInChildren<UIWidget>()) {
				widget.alpha = alpha;
			}
		}
	}

	/// <summary>
	/// Stored, so normal, list and edit modes restore it; the other modes force it off.
	/// </summary>
	public bool Emission {
		get { return isEmission; }
		set {
			isEmission = value;
			if(emission) {
				emission.enabled = value;
			}
		}
	}

	/**
	 *	リーダーフレームの表示・非表示を変更.
	 */
	public bool LeaderFrame {
		get { return leaderFrame.enabled; }
		set
		{
			if(leaderFrame) {
				leaderFrame.enabled = value;
			}
		}
	}
	
	/// <summary>
	/// An id of -1 keeps the current icon; the battle layout is applied without changing the stored
	/// viewMode.
	/// </summary>
	public void SetIdAndAttribute(int id, uint attr, int arousal = 0, int maxarousal = 0) {
		if(id != -1) {
			setIcon((uint)id);
		}
		setAttribute(attr);
		SetArousal(arousal, maxarousal);
		setViewMode(ViewMode.battle_e);
	}
	
	/**
	 * AvatarIDを適応してアイコンをセットする
	 */
	public void SetIdFromAvatar(int id, uint attr) {
		// Fetches from the avatar icon group; arousal is left as it is.
		if(id != -1) {
			setIconAvator((uint)id);
		}
		setAttribute(attr);
		setViewMode(ViewMode.battle_e);
	}
	
	public void SetAttribute(uint attr) {
		setAttribute(attr);
	}
	
	/**
	 *	レベル設定
	 */
	private void SetLevel(int level)
	{
		if(levelLabel) {
			levelLabel.text = "Lv " + level;
		}
	}

	/**
	 *	覚醒度、MAX数値の設定
	 */
	public void SetArousal(int arval, int maxar = 0)
	{
		// Shows one ones-digit sprite and one tens-digit sprite. For 23 of 30, onesPlace is 3 and
		// tensPlace is 20, so sprites 3 and 20 show in the neutral color. For 30 of 30, sprites 0
		// and 30 show in the max color. A maximum of 0 hides the icon and every digit whatever
		// arval is. Digits cover 0 to 99.
		if(arousal != null) {
			if(maxar == 0) {
				arousal.enabled = false;
			} else {
				arousal.enabled = true;
			}
		}
		int		onesPlace			= arval % 10;
		int		tensPlace			= (arval / 10) * 10;
		if(arousalNum != null) {
			for(int i = 0; i < 10; ++i) {
				if(arousalNum.ContainsKey(i)) {
					if(maxar == 0) {
						arousalNum[i].enabled = false;
					} else if(onesPlace == i) {
						arousalNum[i].enabled = true;
						if(maxar == arval) {
							(arousalNum[i] as UISprite).color = AROUSAL_COLOR_MAX;
						} else {
							(arousalNum[i] as UISprite).color = AROUSAL_COLOR_NEUTRAL;
						}
					} else {
						arousalNum[i].enabled = false;
					}
				}
			}
			for(int j = 10; j < 100; j += 10) {
				if(arousalNum.ContainsKey(j)) {
					if(maxar == 0) {
						arousalNum[j].enabled = false;
					} else if(arval < 10) {
						arousalNum[j].enabled = false;
					} else if(tensPlace == j) {
						arousalNum[j].enabled = true;
						if(maxar == arval) {
							(arousalNum[j] as UISprite).color = AROUSAL_COLOR_MAX;
						} else {
							(arousalNum[j] as UISprite).color = AROUSAL_COLOR_NEUTRAL;
						}
					} else {
						arousalNum[j].enabled = false;
					}
				}
			}
		}
		// Below 10 both digit bases are centered at full size; from 10 they move 5 units apart and
		// shrink to 0.85 to fit two digits.
		if(arousalNumBase01 != null && arousalNumBase10 != null) {
			if(arval < 10) {
				arousalNumBase01.transform.localPosition = new Vector3(0, 0, -1);
				arousalNumBase10.transform.localPosition = new Vector3(0, 0, -1);
				arousalNumBase01.transform.localScale = Vector3.one;
				arousalNumBase10.transform.localScale = Vector3.one;
			} else {
				arousalNumBase01.transform.localPosition = new Vector3(5, 0, -1);
				arousalNumBase10.transform.localPosition = new Vector3(-5, 0, -1);
				arousalNumBase01.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);
				arousalNumBase10.transform.localScale = new Vector3(0.85f, 0.85f, 1.0f);
			}
		}
	}
	
	/// <summary>
	/// True asks for the scale pulse, which updateWindow turns on, stops the alpha tweens and sets
	/// the icon and digit alphas to 1. False turns the scale off and restarts the alpha tweens from
	/// their first state.
	/// </summary>
	public void SetArousalUpEffect(bool flag) {
		if(arousalTweenScale != null) {
			arousalTweenScaleEnabled	= flag;
		}
		if(arousalTweenIcon != null) {
			arousalTweenIcon.enabled = !flag;
			if(flag == false) {
				arousalTweenIcon.Reset();			//初期化
			}
		}
		if(arousalTweenNumber != null) {
			foreach(var i in arousalTweenNumber.Values) {
				i.enabled = !flag;
				if(flag == false) {
					i.Reset();		//初期化
				}
			}
		}
		if(flag) {
			if(arousal != null) {
				arousal.color = new Color(arousal.color.r, arousal.color.g, arousal.color.b, 1.0f);
			}
		 	if(arousalNum != null) {
				foreach(var i in arousalNum.Values) {
					i.color = new Color(i.color.r, i.color.g, i.color.b, 1.0f);
				}
			}
		}
	}

	/**
	 *	進化表示
	 */
	public void SetCanArousal(bool flag)
	{
		// The label and its alpha tween are turned on and off together.
		if(canArousal != null) {
			canArousal.enabled = flag;
			canArousalTween.enabled = flag;
		}
	}

	/**
	 *	モンスターの裏面の画像表示設定
	 */
	public bool MonsterBack
	{
		// False when the frame has no back sprite.
		get { return monsterBack && monsterBack.enabled; }
		set
		{
			if(monsterBack) {
				monsterBack.enabled = value;
			}
		}
	}

	/**
	 *	デッキ登録モンスター表示設定
	 */
	public bool InDeck
	{
		// Activates or deactivates the label's GameObject; list and material modes deactivate it
		// on every mode switch, so set this after the mode.
		get { return inDeck; }
		set
		{
			inDeck = value;
			if(deckLabel) {
				VersionUtility.SetActive(deckLabel.gameObject, value);
			}
		}
	}

	/**
	 * 特攻はメインかサブどちらに表示しているか.
	 */
	public bool IsMain{
		// Takes effect only at the next setTokkouIcon or badge cycle; it does not refresh the
		// badge by itself.
		get{ return isMain; }
		set{ isMain=value; }
	}

	/**
	 *	ダウンロード確認
	 */
	public bool IsAvailable
	{
		// True once the download has completed or is not loading, and false when no download
		// component exists.
		get { return null != downloadIcon && (downloadIcon.IsComplete || !downloadIcon.IsLoading); }
	}

	/**
	 * 名称フォント表示サイズ、アンカー修正
	 */
	public void SetNameLabelFormat(UIWidget.Pivot pivot, float size) {
		// The size goes into the label's localScale; pivots other than Left and Right change only
		// the scale.
		if(nameLabel) {
			nameLabel.transform.localScale = new Vector3(size, size, 1);
			if(pivot == UIWidget.Pivot.Right) {
				nameLabel.pivot = UIWidget.Pivot.Right;
				nameLabel.transform.localPosition = UNDER_LABEL_FONT_POSITION_RIGHT;
			} else if(pivot == UIWidget.Pivot.Left) {
				nameLabel.pivot = UIWidget.Pivot.Left;
				nameLabel.transform.localPosition = UNDER_LABEL_FONT_POSITION_LEFT;
			}
		}
	}

	/// <summary>
	/// Needs user data: sale price from level and ticket price from arousal. ParamIconType must
	/// come before StatusText so the text goes to nameLabel. The ticket line is left out when the
	/// ticket price is 0 or less.
	/// </summary>
	public void SetViewPrice() {
		if(mInfo == null) {
			return;
		}

		ParamIconType = ParamType.price_e;
		int price = mInfo.mstData.calcPrice(mInfo.level);
		int ticketPrice = mInfo.mstData.calcPriceTicket(mInfo.arousal);
		string str = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterFrame, "viewSellPrice");
		string ticketName = GachaList.GetGachaTicketName(2);
		string ticketStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterFrame, "viewSellTicket");
		StatusText = string.Format(str, price) + "\n"
			+ (ticketPrice <= 0 ? string.Empty : string.Format(ticketStr, ticketName, ticketPrice));
		// 数値の桁数でフォントサイズと表示位置を強制変更
		float fontScale = 0;
		// The scale is chosen by digit count: price 50000 with ticket 10 gives 20; price 500000
		// fails the first test and gives 18; price 2000000 gives 16. The last call overrides the
		// scale SetParamType set.
		if(price <= 99999 && ticketPrice <= 99) {
			fontScale = UNDER_LABEL_FONT_SCALE_PRICE;
		} else if(price <= 999999 && ticketPrice <= 999) {
			fontScale = UNDER_LABEL_FONT_SCALE_PRICE2;
		} else {
			fontScale = UNDER_LABEL_FONT_SCALE_PRICE3;
		}
		SetNameLabelFormat(UIWidget.Pivot.Right, fontScale);
	}

	/**
	 * アニメーション再生
	 */
	public void PlayAnimSkillStock() {
		PlayAnim("skillstock");
	}
	/// <summary>
	/// Uses the legacy Animation component; by default it rewinds first, so a clip already playing
	/// starts again from its first frame.
	/// </summary>
	public void PlayAnim(string animName, bool isRewind = true) {
		var anm = animation;
		if(null == anm) {
			return;
		}
		if(isRewind) {
			anm.Rewind();
		}
		anm.Play(animName);
	}
}
