/*
 * Names prefab resources as string constants. UI entries sit under UI.path, and the dummy model
 * sits under Object.Dummy.path. Several values already carry a subfolder such as Battle/, Gacha/,
 * Stamp/ or emoticon/, so they lie below that base path rather than directly in it.
 */
namespace Resource.Prefab
{
	/// <summary>
	/// A constant's name and its asset name often differ, so search by value: MainMenu holds
	/// CommonView and MailRead holds MailDetail.
	/// </summary>
	public class UI
	{
		public const string path = "Prefabs/UI/";

		// バトル系
		public const string Background = "CommonView_back";			// 背景
		public const string BackgroundMino = "BackgroundMino";			// 背景
		public const string TitleMenu = "TitleMenu";					// タイトルメニュー
		public const string TitleBg = "Title_background";				// タイトルの背景
		public const string TitleModelCange = "ModelChangeButton4Title";	// タイトル シーン変更ボタン
		public const string MainMenu = "CommonView";					// メインメニュー
		public const string MonsterDetail = "monster_detail";			// モンスター詳細画面
		public const string EquipmentDetail = "monster_detail_equip";	// 装備詳細
		public const string MonsterDetailSimple = "monster_detail_z";	// モンスター詳細画面(簡易表示用)
		public const string EquipmentDetailSimple = "monster_detail_z_equip";	// 装備詳細(簡易表示用)
		public const string FriendDetail = "FriendDetail";				// フレンド詳細
		public const string FriendDetailWithLoginDate = "FriendDetailWithLoginDate";					// フレンド詳細
		public const string MailEdit = "MailEdit";						// メールの送信など
		public const string MailRead = "MailDetail";					// メールの閲覧
		public const string CountBalloon = "CountBalloon";				// カウントダウン吹き出し
		public const string WordsBaseAllyRight = "WordsBaseAllyRight";	// 決め台詞（右から）
		public const string WordsBaseAllyLeft = "WordsBaseAllyLeft";	// 決め台詞（左から）
		public const string WordsBaseFoeRight = "WordsBaseFoeRight";	// 敵の決め台詞（右から）
		public const string WordsBaseFoeLeft = "WordsBaseFoeLeft";		// 敵の決め台詞（左から）

		public const string TreasureInfo = "TreasureInfo";				// 宝箱情報を表示する

		public const string HeroHpCounter = "HeroHpCounter";			//ヒーローHPを表示する
		public const string Clear = "Clear";							//クリア報告
		
		/// <summary>
		/// Tutorial entries mix a Tutorial/ subfolder with top-level names such as
		/// Tutorial_Background.
		/// </summary>
		public const string TutorialSkip = "Tutorial/TutorialSkip";	//チュートリアルスキップ用ボタン
		public const string TutorialArrow = "Tutorial/TutorialAllow"; //チュートリアル矢印用のやつ
		public const string TutorialBackground = "Tutorial_Background";//背景
		
		public const string TutorialScenario = "Tutorial_Scenario";	// シナリオ
		public const string TutorialMonsterSelect = "Tutorial_Monster_Select";// モンスターセレクト
		public const string TutorialNickName = "Tutorial_NickName";	// ニックネーム
		
		public const string SkillCutIn = "Battle/SkillCutIn"; //Cut-In画像用
		
		public const string Version = "ObneRixVersion";	// バージョン用
		public const string CopyRight= "Copyright";		// コピーライト用
		
		public const string QuickDropGauge = "QuickDropGauge";		// クイックドロップ用
		/// <summary>
		/// Quest assets also live in their own subfolder below the UI path.
		/// </summary>
		public const string QuestDeckCheck = "Quest/QuestDeckCheck";// 出撃前モンスター確認用
		public const string ComposeSkillLevelUp = "ComposeSkillLevelUp";	// スキル強化画面用
		public const string ComposeLevelup= "ComposeLevelup"; // モンスター強化用

		public const string BonusPercentLabel= "Battle/BonusPercentLabel";// ミノボーナスを表示する
		
		public const string SystemSettings= "SystemSettings"; // システム設定
		public const string GachaButtons= "Gacha/GachaButtons"; // ガシャボタン
		public const string GachaSeries = "Gacha/GachaSeries"; //ガシャの確率計算等
		public const string GachaCamera = "Gacha/GachaCamera"; //ガシャ用新カメラ(ガシャのTopの右に置いておきます)
		public const string GachaClipPlane = "Gacha/ClipPlane";
		public const string GachaInformationBtn = "Gacha/GachaInformationButton";
		// スペシャル
		public const string GachaButtonSomething = "Gacha_button_something";
		public const string GachaBgRare = "BgGacha02";
		/// <summary>
		/// Ends with a slash, so it is a folder prefix for icon names rather than a single prefab.
		/// </summary>
		public const string QuestMapIconPath = "Questmap_icons/";

		public const string Outside = "Outside";

		public const string SpeedDrop = "Battle/speed_drop";
		public const string SlowDrop = "Battle/slow_drop";

		public const string Logo30th = "logo_30th";

		public const string StampBase = "Stamp/StampBase";
		public const string StampItem = "Stamp/StampItem";

		/// <summary>
		/// The battle result strings are prefabs in the Battle/ subfolder, like the drop and cut-in
		/// entries above.
		/// </summary>
		public const string StringWin = "Battle/BattleWin";
		public const string StringLose = "Battle/BattleLose";
		public const string GaachaTabButton = "Gacha/GachaTabButton";
		
		public const string SelectCoopRoomMode = "SelectCoopRoomMode";
		public const string CoopRoom = "CoopRoom";

		// フレンド情報表示用
		public const string BattleHeroCoop = "Battle/HeroCoop";

		public const string BattleHeroSkillBalloon = "MonsterSkillBase";

		public const string EmoticonBalloon = "emoticon/CommentBalloon";
		public const string EmoticonButton = "emoticon/SpeechButton";
	}

	public class Object
	{
		/// <summary>
		/// Kept apart from UI because it uses its own base path.
		/// </summary>
		public class Dummy
		{
			public const string path = "Prefabs/Object/Dummy/";
			public const string DummyModel = "DummyModel";
		}
	}
}
