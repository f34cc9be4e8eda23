/*
 * Static Unity audio manager that plays background music, one-shot jingles and table-driven sound
 * effects. The static constructor builds a persistent listener object with a single music source
 * and four effect sources. BGM and jingles share that one music source, so a jingle replaces the
 * music clip and ResumeBGM reloads the track at the saved time. Effect clips are loaded per
 * category into _seClip by the Load*SE methods, and must be loaded before PlaySE or PlayBattleSE
 * will play them. Tick must run every frame: it drives BGM fades and swaps in a queued track,
 * brings music back after a jingle, clears finished effect ports, and reacts to external iPod
 * music changes flagged by Pause and ChangePlayerState.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public static class SoundManager
{
	#region LOCAL_DEFINE
	/// <summary>
	/// Sizes both _seSrc and _seClip. _seClip is indexed by SeType, so this must stay at least
	/// SeType.max_e (4), and every port in _seInfoTable must be below it.
	/// </summary>
	private const int _SePortMax = 4;
	/// <summary>
	/// Size of _seBattle; PlayBattleSE only ever plays through index 0.
	/// </summary>
	private const int _BattleSeMax = 1;
	/// <summary>
	/// Seconds for every BGM fade, whether from a track switch or from turning BGM on or off.
	/// </summary>
	private const float _BGMFadeTime = 0.3f;
	#endregion


	#region LOCAL_VARIABLE

	private const string _soundPath = "Sound/";
	private const string _bgmPath = "Sound/BGM/";
	private const string _sePath = "Sound/SE/";
	private const string _jinglePath = "Sound/Jingle/";

	// iPod Play
	private static bool onResume = false;
	/// <summary>
	/// Seconds since Pause(false); Tick skips normal processing until this reaches 1.
	/// </summary>
	private static float onResumeTime = 0;
	/// <summary>
	/// iPod playback position taken in Pause(false). Tick compares it with the position one second
	/// later to decide whether external music is running.
	/// </summary>
	private static double resumePlaybackTime = -1;

	// AudioSource
	private static GameObject _listener;

	/// <summary>
	/// A struct held by value, so its fields are always written through this static field directly.
	/// </summary>
	private static SystemInfo _systemInfo;

	// BGM
	private static BGMID _lastBGMId = BGMID.None_e;
	private const string _bgmFilenameFormat = "Sound/BGM/BGM_{0:00}";

	// Jingle
	private static JingleID _jingleId = JingleID.None_e;
	
	private enum BGMType : int {
	  BGM_e = 0,
	  Jingle_e,
	}

	// BGM Player
	private static GameObject _bgmObj;
	/// <summary>
	/// The one AudioSource shared by BGM and jingles; ResetAudioSystem replaces it.
	/// </summary>
	private static AudioSource _mp3Src;
	/// <summary>
	/// Set by PlayJingle and read by _jingleTick when the jingle stops, to decide whether to call
	/// ResumeBGM.
	/// </summary>
	private static bool _isResumeBgm = false;

	/// <summary>
	/// Volume ramp applied by _bgmTick and null when no fade runs. While it is set, _playMP3 starts
	/// new clips at its startVolume.
	/// </summary>
	private static Fader _bgmFader;
	/// <summary>
	/// Track owned by the music channel; null after StopBGM, and used by ResumeBGM and RestartBGM.
	/// </summary>
	private static MP3PlayInfo _bgmInfo = null;
	/// <summary>
	/// Track queued by PlayBGM while the current one fades out; _bgmTick promotes it once the fade
	/// ends.
	/// </summary>
	private static MP3PlayInfo _nextBgmInfo = null;

	// SE Player
	private static GameObject _seObj;
	/// <summary>
	/// Per-category maps from SEID value to clip, indexed by SeType. Each slot is null until its
	/// Load*SE call and again after release.
	/// </summary>
	private static Dictionary<int, AudioClip>[] _seClip;

	// BGM, Jingle info
	private struct MP3Info {
		public float volume;
		public bool isLoop;
		public string filename;
		public MP3Info( float vol, bool loop, string fname ) {
			this.volume = vol;
			this.isLoop = loop;
			this.filename = fname;
		}
	}

	// MP3再生情報
	private class MP3PlayInfo {
		public BGMID bgmId;
		public MP3Info fileinfo;
		public float playTime;
		public bool isLoop;
	}

	/// <summary>
	/// Indexed directly by (int)BGMID, so row order must follow the enum. Row 0 has an empty name,
	/// and _playMP3 gives it a null clip.
	/// </summary>
	private static readonly MP3Info[] _bgmInfoTable = {
		new MP3Info( 1f, false, "" ),
		new MP3Info( 1f, false, "M01_Title" ),
		new MP3Info( 1f, false, "M02_Menu" ),
		new MP3Info( 1f, false, "M03_Battle" ),
		new MP3Info( 1f, false, "M04_Boss1" ),
		new MP3Info( 1f, false, "M05_Boss2" ),
	};

	/// <summary>
	/// Indexed directly by (int)JingleID; its nine rows line up with the nine enum values.
	/// </summary>
	private static readonly MP3Info[] _jingleInfoTable = {
		new MP3Info( 1f, false, "" ),
		new MP3Info( 1f, false, "jingle02Win" ),
		new MP3Info( 1f, false, "jingle04LvUp" ),
		new MP3Info( 1f, false, "jingle05Gacha" ),
		new MP3Info( 1f, false, "jingle06item" ),
		new MP3Info( 1f, false, "jingle07Monster1" ),
		new MP3Info( 1f, false, "jingle08Monster2" ),
		new MP3Info( 1f, false, "jingle10Bonus" ),
		new MP3Info( 1f, false, "jingle09Continue" ),
	};

  // SE
	public enum SEID : int {
		/// <summary>
		/// Each value is also its row index in _seInfoTable, because PlaySE reads
		/// _seInfoTable[(int)seId]. New values must be added to both in the same order.
		/// </summary>
		none_e = 0,
		ok_e,						// 決定音
		cancel_e,					// キャンセル
		dialog_e,					// 出現
		decision_not_e,				// 準備中
		gacha_result_e,				// ガチャ結果実行
		decide_e,					// 編成・強化結果
		combine_add_e,				// 合成素材選択
		combine_finish_e,			// 合成実行
		payment_e,					// 課金音
		block_turn_e,				// 回転音
		block_lock_e,				// ブロック固定音
		block_drop_e,				// ブロック落下音
		line1_e,					// 1ライン消滅音
		line2_e,					// 2ライン消滅音
		line3_e,					// 3ライン同時消滅音
		line4_e,					// 4ライン同時消滅音
		stock_open_S_e,				// ストックゲージ開放（S）
		stock_open_L_e,				// ストックゲージ開放（L）
		stock_open_effect_e,		// ストックゲージ開放後のエフェクト音
		get_item_e,					// アイテムGET（Lv.アップ/HPアップ）
		sword_S_e,					// 剣・斬撃：S
		sword_L_e,					// 剣・斬撃：L
		nail_S_e,					// 爪：S
		nail_L_e,					// 爪：L
		punch_S_e,					// 拳：S
		punch_L_e,					// 拳：L
		stab_S_e,					// 突き：S
		stab_L_e,					// 突き：L
		magic_attack_e,				// 魔法ダメージ汎用
		fire_e,						// 魔法：火
		ice_e,						// 魔法：氷
		thunder_e,					// 魔法：雷
		rock_e,						// 魔法：岩
		darkness_e,					// 魔法：闇
		light_e,					// 魔法：光
		damage_S_e,					// 物理Ｓダメージ
		damage_M_e,					// 物理Ｍダメージ
		damage_L_e,					// 物理Ｌダメージ
		skill_charge_e,				// スキルCT進行音
		down_e,						// 落下（降下）音
		rock_breath_e,				// 地属性ブレス
		fire_breath_e,				// 火属性ブレス
		water_breath_e,				// 氷属性ブレス
		wind_breath_e,				// 雷属性ブレス
		dark_breath_e,				// 闇属性ブレス
		light_breath_e,				// 光属性ブレス
		all_breath_e,				// 汎用属性ブレス
		hyper_breath_e,				// フォルテシモブレス
		fire_shot_e,
		bite_e,
		swatdown_e,
		damage_LL_e,				// 物理LLダメージ
		magic_charge_e,				// 魔法スキル攻撃後
		attack_start_e,				// 物攻で技発動
		magic_start_e,				// 魔攻で技発動
		parameter_up_e,				// パラメーター\増加
		parameter_down_e,			// パラメーター\減少
		heal_M_e,					// HP回復（M）
	};

	//種類
	private enum SeType : int {

		/// <summary>
		/// Each value is both the low four bits of SeInfo.typeFlag and the index into _seClip.
		/// </summary>
		stay_e = 0,
		puzzle_e,
		battle_e,
		skill_e,
		max_e,
	}

	/// <summary>
	/// The value becomes a bit index in _getSeInfoFromType: shot_e tests 1&lt;&lt;0, fight_e tests
	/// 1&lt;&lt;1 and magic_e tests 1&lt;&lt;2.
	/// </summary>
	public enum SkillType : int
	{
		shot_e,
		fight_e,
		magic_e
	}

  // SE再生情報
	private class PlaySeInfo {
		public SEID seId;
		public AudioSource port;
	}

	// フェーダー
	private class Fader {
		public float startVolume;
		public float targetVolume;
		public float fadeTime;
		public float nowTime;

		public Fader( float sv, float tv, float ft ) {
			this.startVolume = sv;
			this.targetVolume = tv;
			this.fadeTime = ft;
			this.nowTime = 0;
		}
	}

	// BGM切り替え時に利用
	private class FaderBGMChange : Fader {
		public FaderBGMChange (float sv, float ft)
			: base(sv, 0, ft)
		{}
	}

	private static PlaySeInfo[] _seSrc = null;
	private static PlaySeInfo[] _seBattle = null;


  // SE情報
	private struct SeInfo {
		public int typeFlag;
		public int audioId;
		/// <summary>
		/// Index into _seSrc. Effects that share a port cut each other off.
		/// </summary>
		public int port;
		public float volume;
		public float pitch;
		public float pan;
		public string filename;
		public SeInfo( SeType type, int mask, int id, int po, float vol, float pi, float pa, string fname ) {
			this.typeFlag = ((int)type) | (mask << 4);
			this.audioId = id;
			this.port = po;
			this.volume = vol;
			this.pitch = pi;
			this.pan = pa;
			this.filename = fname;
		}
		public int getType() { return this.typeFlag & 0xf; }
		public int getFlag() { return (this.typeFlag & 0xf0) >> 4; }
	}

	/// <summary>
	/// Rows follow SEID order. A mask of 0 loads the row for every group; a nonzero mask limits a
	/// skill clip to the SkillTypes whose bit is set. For example, 0x0006 loads for fight_e and
	/// magic_e but not shot_e.
	/// </summary>
	private static readonly SeInfo[] _seInfoTable = {
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.none_e, 0 , 0, 1f, 0f, "" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.ok_e, 0, 1f, 1f, 0f, "SE_obnerixQ_01_ok" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.cancel_e, 1, 1f, 1f, 0f, "SE_obnerixQ_02_cancel" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.dialog_e, 1, 1f, 1f, 0f, "SE_obnerixQ_04_news" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.decision_not_e, 2, 1f, 1f, 0f, "SE_obnerixQ_05_event" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.gacha_result_e, 3, 1f, 1f, 0f, "SE_obnerixQ_06_item_get" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.decide_e, 3, 1f, 1f, 0f, "SE_obnerixQ_07_mail" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.combine_add_e, 2, 1f, 1f, 0f, "SE_obnerixQ_08_notice" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.combine_finish_e, 3, 1f, 1f, 0f, "SE_obnerixQ_09_game_start" ),
	new SeInfo( SeType.stay_e, 0x0000, (int)SEID.payment_e, 2, 1f, 1f, 0f, "SE_obnerixQ_10_dungeon_start" ),

	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.block_turn_e, 0, 1f, 1f, 0f, "SE_obnerixQ_11_block_turn" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.block_lock_e, 3, 1f, 1f, 0f, "SE_obnerixQ_12_block_lock" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.block_drop_e, 3, 1f, 1f, 0f, "SE_obnerixQ_13_block_drop" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.line1_e, 0, 1f, 1f, 0f, "SE_obnerixQ_14_1line" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.line2_e, 0, 1f, 1f, 0f, "SE_obnerixQ_15_2line" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.line3_e, 0, 1f, 1f, 0f, "SE_obnerixQ_16_3line" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.line4_e, 0, 1f, 1f, 0f, "SE_obnerixQ_17_4line" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.stock_open_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_19_stock_open_S" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.stock_open_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_20_stock_open_L" ),
	new SeInfo( SeType.puzzle_e, 0x0000, (int)SEID.stock_open_effect_e, 2, 1f, 1f, 0f, "SE_obnerixQ_stock_open_effect" ),

	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.get_item_e, 1, 1f, 1f, 0f, "SE_obnerixQ_03_window" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.sword_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_21_sword_S" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.sword_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_22_sword_L" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.nail_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_23_nail_S" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.nail_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_24_nail_L" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.punch_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_25_punch_S" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.punch_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_26_punch_L" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.stab_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_27_stab_S" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.stab_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_28_stab_L" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.magic_attack_e, 1, 1f, 1f, 0f, "SE_obnerixQ_29_magic_attack" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.fire_e, 1, 1f, 1f, 0f, "SE_obnerixQ_30_fire" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.ice_e, 1, 1f, 1f, 0f, "SE_obnerixQ_31_ice" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.thunder_e, 1, 1f, 1f, 0f, "SE_obnerixQ_32_thunder" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.rock_e, 1, 1f, 1f, 0f, "SE_obnerixQ_33_rock" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.darkness_e, 1, 1f, 1f, 0f, "SE_obnerixQ_34_darkness" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.light_e, 1, 1f, 1f, 0f, "SE_obnerixQ_35_light" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.damage_S_e, 1, 1f, 1f, 0f, "SE_obnerixQ_36_damage_S" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.damage_M_e, 1, 1f, 1f, 0f, "SE_obnerixQ_37_damage_M" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.damage_L_e, 1, 1f, 1f, 0f, "SE_obnerixQ_38_damage_L" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.skill_charge_e, 0, 1f, 1f, 0f, "SE_obnerixQ_40_skill_charge" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.down_e, 0, 1f, 1f, 0f, "SE_obnerixQ_49_down" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.rock_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_50_rock_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.fire_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_51_fire_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.water_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_52_water_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.wind_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_53_wind_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.dark_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_54_dark_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.light_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_55_light_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.all_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_56_all_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.hyper_breath_e, 1, 1f, 1f, 0f, "SE_obnerixQ_57_hyper_breath" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.fire_shot_e, 1, 1f, 1f, 0f, "SE_obnerixQ_58_fire_shot" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.bite_e, 1, 1f, 1f, 0f, "SE_obnerixQ_59_bite" ),
	new SeInfo( SeType.battle_e, 0x0000, (int)SEID.swatdown_e, 1, 1f, 1f, 0f, "SE_obnerixQ_60_swatdown" ),

	new SeInfo( SeType.skill_e, 0x0000, (int)SEID.damage_LL_e, 0, 1f, 1f, 0f, "SE_obnerixQ_39_damage_LL" ),
	new SeInfo( SeType.skill_e, 0x0000, (int)SEID.magic_charge_e, 0, 1f, 1f, 0f, "SE_obnerixQ_42_magic_charge" ),
	new SeInfo( SeType.skill_e, 0x0002, (int)SEID.attack_start_e, 1, 1f, 1f, 0f, "SE_obnerixQ_41_attack_start" ),
	new SeInfo( SeType.skill_e, 0x0006, (int)SEID.magic_start_e, 1, 1f, 1f, 0f, "SE_obnerixQ_43_magic_start" ),
	new SeInfo( SeType.skill_e, 0x0004, (int)SEID.parameter_up_e, 2, 1f, 1f, 0f, "SE_obnerixQ_44_parameter_up" ),
	new SeInfo( SeType.skill_e, 0x0004, (int)SEID.parameter_down_e, 2, 1f, 1f, 0f, "SE_obnerixQ_45_parameter_down" ),
	new SeInfo( SeType.skill_e, 0x0004, (int)SEID.heal_M_e, 2, 1f, 1f, 0f, "SE_obnerixQ_47_heal_M" ),
	};

	#endregion

	#region LOCAL_FUNCTION
	//初期化
	static SoundManager()
	{
		// Runs on first use of the class. Music and effect objects are parented to this listener
		// so one DontDestroyOnLoad keeps all of them.
		_listener = new GameObject( "AudioListener" );
		AudioListener listener = _listener.AddComponent<AudioListener>();
		listener.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;

		_bgmObj = new GameObject( "BGM Player" );
		_bgmObj.transform.parent = _listener.transform;
		_seObj = new GameObject( "SE Player" );
		_seObj.transform.parent = _listener.transform;

		// Starts with every category null; no clips exist until a Load*SE call.
		_seClip = new Dictionary<int, AudioClip>[_SePortMax];

		// The general ports are created before createAudioSource so each gets a source. _seBattle
		// is still null here, so battle ports wait for InitBattle.
		_seSrc = new PlaySeInfo[_SePortMax];
		for ( int index = 0 ; index < _SePortMax ; ++index ) {
			PlaySeInfo info = new PlaySeInfo();
			info.seId = SEID.none_e;
			_seSrc[index] = info;
		}

		createAudioSource();

		_systemInfo.enabledSe = true;
		_systemInfo.enabledBGM = true;

		_systemInfo.volume.master = 1f;
		_systemInfo.volume.bgmVol = 1f;
		_systemInfo.volume.seVol = 1f;

		_systemInfo.isMusicPlaying = PluginInterface.IsiPodMusicPlaying();

		// 対象機種は出力サンプルレートを半分にする
		int nowSampleReat = AudioSettings.outputSampleRate;
		int newSampleRate = nowSampleReat;
		// For the two listed device names the output rate is halved (for example 44100 to 22050);
		// every other device keeps its rate.
		switch ( PluginInterface.GetDeviceName() ) {
		case "iPhone3,1":
		case "iPod4,1":
			newSampleRate = nowSampleReat / 2;
			break;
		default:
			newSampleRate = nowSampleReat;
			break;
		}
		AudioSettings.outputSampleRate = newSampleRate;
		Debug.Log( "Audio output sample rate:{0} => {1}",
				   nowSampleReat, newSampleRate );

		// Gives the plugin the object and method names it reports music player state changes to.
		PluginInterface.InitializeiPodMusic( "Instance", "ChangeMusicPlayerState" );

		GameObject.DontDestroyOnLoad( _listener );
	}

	/// <summary>
	/// Turning this off stops the general ports only; PlayBattleSE checks the flag itself before
	/// playing.
	/// </summary>
	public static bool enabledSe {
		get { return _systemInfo.enabledSe; }
		set { _systemInfo.enabledSe = value;
			  // SE無効にした場合は、再生中の音を止める
			  if ( !value ) {
				  StopAllSE();
			  }
		}
	}

	// BGMの有効切り替え
	public static bool enabledBGM {
		get { return _systemInfo.enabledBGM; }
		// Enabling fades back toward table volume and restarts only if nothing is playing.
		// Disabling fades the current track to zero, and _bgmTick then stops the source.
		set {
			_systemInfo.enabledBGM = value;
			// 同時再生できない場合のみ再生にチャレンジする
			if ( value ) {
				setEnabledBGM( false );
			} else {
				if ( _bgmInfo != null )
					_bgmFader = new Fader( _mp3Src != null ? _mp3Src.volume : 0 , 0f, _BGMFadeTime );
			}
		}
	}

	public static bool enabledPlayableBGM {
		// True when the game's BGM is allowed or no external music is playing.
		get { return _systemInfo.enabledBGM || !_systemInfo.isMusicPlaying; }
	}

	// BGMの有効切り替え
	public static void forceEnabledBGM()
	{
		// Clearing the external-music flag makes isBGMPlay depend on the game source only, and
		// then restarts the last track unless it is already playing.
		_systemInfo.enabledBGM = true;
		_systemInfo.isMusicPlaying = false;
		setEnabledBGM( true );
	}

	private static void setEnabledBGM(bool force)
	{
		// External iPod music is paused first, even when there is no last track to play.
		PluginInterface.iPodMusicPause();
		if ( _lastBGMId == BGMID.None_e ) {
			return;
		}
		MP3Info info = _bgmInfoTable[(int)_lastBGMId];
		// The fade runs from the source's current volume to BGMVolume × table volume. Because
		// RestartBGM goes through _playMP3, the restarted clip begins at that start volume.
		_bgmFader = new Fader( _mp3Src != null ? _mp3Src.volume : 0f, _systemInfo.volume.bgmVol * info.volume, _BGMFadeTime );
		// force checks only the game's own source. The non-force path uses isBGMPlay, which also
		// counts external music as playing and so skips the restart.
		if ( force ) {
			// ゲームが流していない BGM が、連続再生禁止で鳴っている場合は何もしない
			if ( !isGameBGMPlay ) {
				RestartBGM();
			}
		} else {
			// BGM が鳴ってない場合は、つかえるものを鳴らしてみる
			if ( !isBGMPlay ) {
				RestartBGM();
				return;
			}
		}
	}

	// BGM再生
	public static bool PlayBGM( BGMID bgmId, bool isLoop = true )
	{
		MP3Info info = _bgmInfoTable[(int)bgmId];
		bool ret = true;

		// 同じBGMなら抜ける
		if ( _bgmInfo != null && _bgmInfo.bgmId == bgmId ) {
			return true;
		}

		// ジングルを鳴らしていたら止める
		if ( _jingleId != JingleID.None_e ) {
			_jingleId = JingleID.None_e;
			_mp3Src.Stop();
		}

		// BGM切り替え
		MP3PlayInfo prev = new MP3PlayInfo();
		prev.bgmId = bgmId;
		prev.fileinfo = info;
		prev.playTime = 0f;
		prev.isLoop = isLoop;

		// With a track already current, this queues the new one and returns true without loading
		// it. _bgmTick starts the queued track once the 0.3 s fade-out ends, and a later call
		// before then replaces the queued track. With no current track it plays at once, returning
		// false only when _mp3Src is null.
		if ( _bgmInfo != null ) {
			// 既存BGMをフェードアウト
			_bgmFader = new Fader( _systemInfo.volume.bgmVol * _bgmInfo.fileinfo.volume, 0f, _BGMFadeTime );
			_nextBgmInfo = prev;
		} else {
			_bgmInfo = prev;
			_lastBGMId = _bgmInfo.bgmId;
			ret = _playMP3( info, 0 , _bgmPath, isLoop );
		}
		return ret;
	}

	// ジングル再生
	public static bool PlayJingle( JingleID jingleId, bool isResumeBgm = true )
	{
		// The jingle is loaded into the shared source without looping, which replaces the BGM
		// clip. _jingleTick notices when it has stopped.
		MP3Info info = _jingleInfoTable[(int)jingleId];

		// ジングル鳴らす前に再生位置を保存
		if ( _bgmInfo != null && _mp3Src != null ) {
			_bgmInfo.playTime = _mp3Src.time;
		}

		bool ret = _playMP3( info, 0, _jinglePath, false );
		if ( ret ) {
			_jingleId = jingleId;
			_isResumeBgm = isResumeBgm;
		}
		return ret;
	}

	// BGM復帰
	public static bool ResumeBGM()
	{
		// Reloads the current track from playTime, which only PlayJingle updates, so a fresh track
		// resumes from 0.
		if ( _bgmInfo == null ) {
			return false;
		}
		bool ret = _playMP3( _bgmInfo.fileinfo, _bgmInfo.playTime, _bgmPath, _bgmInfo.isLoop );
		return ret;
	}

	// BGMを再生位置0から開始
	public static bool RestartBGM()
	{
		bool ret = false;
		// A None track counts as success without playing; no track at all returns false.
		if ( _bgmInfo != null && _bgmInfo.bgmId == BGMID.None_e) {
			return true;
		}
		
		if ( _bgmInfo != null ) {
			ret = _playMP3( _bgmInfo.fileinfo, 0, _bgmPath, _bgmInfo.isLoop );
		}
		return ret;
	}

	// BGM停止
	public static void StopBGM()
	{
		if ( _mp3Src != null ) {
			_mp3Src.Stop();
		}
		// Clears the current track and fade but leaves _nextBgmInfo and _lastBGMId, so
		// setEnabledBGM still sees the last ID.
		_bgmInfo = null;
		_bgmFader = null;
	}

	// SE再生。SEは同時再生可能なので心配すんな
	public static void PlaySE( SEID seId, float volume = 1f, float pitch = 1f, float pan = 0f )
	{
		// Both the port and the clip category come from the table row. The clip must already be
		// loaded by the matching Load*SE, or an error is logged and nothing plays.
		SeInfo info = _seInfoTable[(int)seId];
		PlaySeInfo src = _seSrc[info.port];
		Dictionary<int, AudioClip> clip = _seClip[(int)info.getType()];
		if(clip == null){
			Debug.LogError("SE no load: type:{0}", info.getType());
			return;
		}

		if(!clip.ContainsKey((int)seId)){
			Debug.LogError("SE no load: SEID:{0}", seId.ToString());
			return;
		}

		AudioClip value = clip [(int)seId];

		// Volume becomes SEVolume × table volume × volume, and pitch is table pitch × pitch;
		// _playSE plays only if SE is enabled.
		src.seId = seId;
		_playSE( info, src.port, value, volume, pitch, pan );
	}

	// バトルのSE再生。エフェクトにSEが付属しているため、使用にはデータ変更必須。
	public static void PlayBattleSE( SEID seId, int category, int port, float volume = 1f, float pitch = 1f, float pan = 0f )
	{
		if ( !_systemInfo.enabledSe ) {
			return;
		}
		SeInfo info = _seInfoTable[(int)seId];
		Dictionary<int, AudioClip> clip = _seClip[(int)info.getType()];
		PlaySeInfo src = null;
		if(clip == null){
			Debug.LogError("SE no load: type:{0}", info.getType());
			return;
		}

		if(!clip.ContainsKey((int)seId)){
			Debug.LogError("SE no load: SEID:{0}", seId.ToString());
			return;
		}

		if ( port < 0 ) {
			port = 0;
		}

		AudioClip value = clip [(int)seId];
		src = _seBattle[0];

		src.port.PlayOneShot( value, _systemInfo.volume.seVol * info.volume * volume );
	}

	// SE停止
	public static void StopAllSE()
	{
		// Covers the general ports only; battle ports are stopped by InitBattle, QuitBattle and
		// Pause.
		foreach ( PlaySeInfo src in _seSrc ) {
			src.port.Stop();
		}
	}

	/// <summary>
	/// Loads once; repeat calls do nothing until ReleaseStaySE clears the slot.
	/// </summary>
	public static void LoadStaySE()
	{
		if ( _seClip[(int)SeType.stay_e] != null ) {
			return;
		}
		_seClip[(int)SeType.stay_e] = _loadSe( SeType.stay_e );
	}

	public static void LoadPuzzleSE()
	{
		if ( _seClip[(int)SeType.puzzle_e] != null) {
			return;
		}
		_seClip[(int)SeType.puzzle_e] = _loadSe(SeType.puzzle_e);
	}

	public static void LoadBattleSE()
	{
		if ( _seClip[(int)SeType.battle_e] != null) {
			return;
		}
		_seClip[(int)SeType.battle_e] = _loadSe(SeType.battle_e);
	}

	/// <summary>
	/// The group is fixed on the first load. Calling again with a different SkillType keeps the old
	/// set, so call ReleaseSkillSE first to switch.
	/// </summary>
	public static void LoadSkillSE( SkillType skillType )
	{
		if ( _seClip[(int)SeType.skill_e] != null) {
			return;
		}
		_seClip[(int)SeType.skill_e] = _loadSe(SeType.skill_e, (int)skillType );
	}

	public static void ReleaseStaySE()
	{
		_releaseSe( SeType.stay_e );
	}

	public static void ReleasePuzzleSE()
	{
		_releaseSe( SeType.puzzle_e );
	}

	public static void ReleaseBattleSE()
	{
		_releaseSe( SeType.battle_e );
	}

	public static void ReleaseSkillSE()
	{
		_releaseSe( SeType.skill_e );
	}

	/// <summary>
	/// A pending state change is handled first. If external music is playing, BGM is turned off
	/// with a fade; otherwise BGM is turned back on only if the saved option allows it.
	/// </summary>
	public static void Tick( float deltaTime )
	{
		if ( enableChangeState ) {
			enableChangeState = false;
			// 演奏中ならBGMをOffにする
			if ( _systemInfo.isMusicPlaying ) {
				enabledBGM = false;
			}
			// 演奏中でないなら、BGMをOnにする
			else if ( !enabledBGM ) {
				SystemData.OptionInfo option = SystemData.Option;
				if ( option.enableBGM ) {
					enabledBGM = true;
				}
			}
		}

		if ( onResume ) {
			// Counts with Time.deltaTime rather than the deltaTime argument.
			onResumeTime += Time.deltaTime;
			if ( onResumeTime < 1f ) {
				return;
			}
			onResume = false;
			// 停止前と後の演奏位置が違ったら
			bool isMusicPlaying = resumePlaybackTime != PluginInterface.GetiPodMusicPlaybackTime();
			if ( isMusicPlaying != _systemInfo.isMusicPlaying ) {
				_systemInfo.isMusicPlaying = isMusicPlaying;
				enableChangeState = true;
				Debug.Log( "different iPod Music Playing " + ( isMusicPlaying ? "[Play]" : "[Stop]" ) );
			}
		} else {
			// The jingle runs first because, once a jingle ends, _jingleTick clears its clip and
			// resumes the BGM. If _bgmTick ran first, its auto-play check would call Play on the
			// finished jingle clip.
			_jingleTick();
			_bgmTick();
			_seTick();
		}
	}

	// オーディオ機器回線リセット
	public static void ResetAudioSystem()
	{
		// Only the clip survives the rebuild. Position, volume, loop and playing state are reset,
		// and _bgmTick calls Play again if a track is current.
		AudioClip clip = _mp3Src != null ? _mp3Src.clip : null;
		destroyAudioSource();
		createAudioSource();
		_mp3Src.clip = clip;
	}

	// バトル初期化
	public static void InitBattle()
	{
		// Battle ports are allocated once. Ports without a source get one, every port is stopped
		// and marked free, and then battle clips are loaded.
		if ( _seBattle == null ) {
			_seBattle = new PlaySeInfo[_BattleSeMax];
			for ( int i = 0; i < _BattleSeMax ; i++ ) {
				_seBattle[i] = new PlaySeInfo();
			}
		}
		foreach ( PlaySeInfo info in _seBattle ) {
			if ( info.port == null ) {
				info.port = _seObj.AddComponent<AudioSource>();
			}
			info.seId = SEID.none_e;
			info.port.Stop();
		}
		LoadBattleSE();
	}

	// バトル終了
	public static void QuitBattle()
	{
		ReleaseBattleSE();
		if ( _seBattle != null ) {
			foreach ( PlaySeInfo info in _seBattle ) {
				if ( info.port != null ) {
					info.port.Stop();
					UnityEngine.Object.Destroy( info.port );
				}
				info.port = null;
			}
			_seBattle = null;
		}
	}

	#endregion
	#region LOCAL_FUNCTION

	public static void Pause( bool pause )
	{
		// Pausing does nothing. Resuming stops all sources, records the iPod position and music
		// state, starts the one-second wait in Tick, and flags a state change.
		if ( pause ) {
		} else {
			//onResume始動直後に曲が流れるので、、。
			onResume = true;
			onResumeTime = 0f;
			resumePlaybackTime = PluginInterface.GetiPodMusicPlaybackTime();
			if ( _mp3Src != null ) {
				_mp3Src.Stop();
			}
			if ( _seSrc != null ) {
				foreach ( PlaySeInfo info in _seSrc ) {
					info.port.Stop();
				}
			}

			if ( _seBattle != null ) {
				foreach ( PlaySeInfo info in _seBattle ) {
					info.port.Stop();
				}
			}
			_systemInfo.isMusicPlaying = PluginInterface.IsiPodMusicPlaying();
			enableChangeState = true;
		}
	}

	/// <summary>
	/// Set by Pause, ChangePlayerState and the resume check; the next Tick consumes it.
	/// </summary>
	private static bool enableChangeState;
	public static void ChangePlayerState( string state )
	{
		// Any state string other than "Stop" counts as playing.
		_systemInfo.isMusicPlaying = state == "Stop" ? false : true;
		enableChangeState = true;
	}
	#endregion
	#region LOCAL_STRUCT
	private struct SystemInfo
	{
		public bool enabledSe;
		public bool enabledBGM;
		public Volume volume;
		public bool isMusicPlaying;
	}

	/// <summary>
	/// bgmVol multiplies music volume in PlayBGM, setEnabledBGM and _playMP3; seVol multiplies
	/// effect volume in _playSE and PlayBattleSE.
	/// </summary>
	private struct Volume
	{
		public float master;
		public float bgmVol;
		public float seVol;
	}

	#endregion

	// Volume
	/* Master */
	public static float MasterVolume {
		get { return _systemInfo.volume.master; }
		// Setters only store values. A playing source keeps its volume until the next play or
		// fade.
		set {
			_systemInfo.volume.master = value;
		}
	}
	/* BGM */
	public static float BGMVolume {
		get { return _systemInfo.volume.bgmVol; }
		set {
			_systemInfo.volume.bgmVol = value;
		}
	}
	/* slave */
	public static float SEVolume {
		get { return _systemInfo.volume.seVol; }
		set {
			_systemInfo.volume.seVol = value;
		}
	}

	public static bool isBGMPlay {
		// External music counts as playing whatever the game's source is doing.
		get {
			bool ret = false;
			if ( _systemInfo.isMusicPlaying ) {
				ret = true;
			} else if ( _mp3Src != null ) {
				ret = _mp3Src.isPlaying;
			}
			return ret;
		}
	}

	/// <summary>
	/// Reflects the game's own source only, ignoring external music.
	/// </summary>
	public static bool isGameBGMPlay {
		get {
			if ( null == _mp3Src ) {
				return false;
			}
			return _mp3Src.isPlaying;
		}
	}

	public static BGMID CurrentBGM {
		get {
			return _bgmInfo != null ? _bgmInfo.bgmId : BGMID.None_e;
		}
	}

	// BGM
	private static void _bgmTick() {
		// The fade volume is applied every frame. When the fade ends at zero the source stops; a
		// queued track is then promoted and played from 0 at BGMVolume × table volume, because the
		// fader is already null.
		if ( _bgmFader != null ) {
			float volume = 0f;
			bool isFinish = _fadeProc( _bgmFader, out volume);
			_mp3Src.volume = volume;
			if ( isFinish ) {
				_bgmFader = null;
				if ( volume <= 0f ) {
					_mp3Src.Stop();
				}
				if ( _nextBgmInfo != null ) {
					_bgmInfo = _nextBgmInfo;
					_lastBGMId = _bgmInfo.bgmId;
					_nextBgmInfo = null;
					_playMP3( _bgmInfo.fileinfo, 0, _bgmPath, _bgmInfo.isLoop );
				}
			}
		}
		// 演奏できる状態なら、再生する
		if ( _bgmInfo != null && _systemInfo.enabledBGM ) {
			if ( !isBGMPlay ) {
				_mp3Src.Play();
			}
		}
	}

	// ジングル
	private static void _jingleTick() {
		if ( _jingleId == JingleID.None_e ) {
			return;
		}

		// The jingle counts as finished only when neither the shared source nor external music is
		// playing.
		if ( !isBGMPlay ) {
			_jingleId = JingleID.None_e;
			_mp3Src.clip = null;
			// 復帰
			if ( _isResumeBgm ) {
				ResumeBGM();
			}
			_isResumeBgm = false;
		}
	}

	// SE
	private static void _seTick() {
		// General ports keep their seId but drop the clip once playback ends. Battle ports also
		// reset seId to none_e, which is what _getEmptyPort looks for. Ports played with
		// PlayOneShot leave clip null and are skipped.
		foreach ( PlaySeInfo src in _seSrc ) {
			// 元から再生してない場合は無視
			if ( src.port.clip == null ) {
				continue;
			}
			if ( !src.port.isPlaying ) {
				src.port.Stop();
				src.port.clip = null;
			}
		}

		if ( _seBattle != null ) {
			foreach ( PlaySeInfo src in _seBattle ) {
				// 元から再生してない場合は無視
				if ( src.port.clip == null ) {
					continue;
				}
				if ( !src.port.isPlaying ) {
					src.seId = SEID.none_e;
					src.port.Stop();
					src.port.clip = null;
				}
			}
		}
	}

	/// <summary>
	/// Linear interpolation clamped to 0..1. For example, start 1, target 0 and fadeTime 0.3 give
	/// volume 0.5 once nowTime reaches 0.15, and volume 0 with true once nowTime reaches 0.3. With
	/// fadeTime 0 the branch never runs, so it returns the target volume and never reports
	/// completion.
	/// </summary>
	private static bool _fadeProc( Fader fader, out float volume )
	{
		volume = fader.targetVolume;
		bool ret = false;
		if ( fader.nowTime < fader.fadeTime ) {
			fader.nowTime += Time.deltaTime;
			float rateTime = Mathf.Min( fader.nowTime / fader.fadeTime, 1f );
			volume = fader.targetVolume * rateTime + fader.startVolume * ( 1f - rateTime );
			volume = Mathf.Min( Mathf.Max( volume, 0 ), 1f );
			if ( rateTime >= 1f ) {
				ret = true;
			}
		}
		return ret;
	}

	private static int _splitBitMask(int ax, out int al, out int ah)
	{
		al = ax & 0x0F;
		ah = ax & 0x0F;
		return 0;
	}


	// MP3再生
	private static bool _playMP3( MP3Info info, float startTime, string path, bool isloop )
	{
		bool ret = false;
		if ( Debug.isDebugBuild ) {
			Debug.Log( "Play MP3: " + info.filename );
		}
		AudioClip clip = string.IsNullOrEmpty( info.filename ) ? null : Singleton<ResourceManager>.GetInstance().LoadAudioClip( path + info.filename );
		if ( _mp3Src != null ) {
			_mp3Src.clip = clip;
			_mp3Src.loop = isloop;
			_mp3Src.time = startTime;
			if ( _bgmFader != null ) {
				_mp3Src.volume = _bgmFader.startVolume;
			} else {
				_mp3Src.volume = _systemInfo.volume.bgmVol * info.volume;
			}
			if ( _systemInfo.enabledBGM && !_systemInfo.isMusicPlaying ) {
				_mp3Src.Play();
			}
			ret = true;
		}
		return ret;
	}

	// SE用コンポーネント取得
	private static PlaySeInfo _getEmptyPort( PlaySeInfo[] ports )
	{
		foreach ( PlaySeInfo info in ports ) {
			if ( info.seId == SEID.none_e ) {
				return info;
			}
		}
		return null;
	}

	// SE再生
	private static void _playSE( SeInfo info, AudioSource src, AudioClip clip, float volume, float pitch, float pan )
	{
		src.clip = clip;
		src.pitch = info.pitch * pitch;
		src.pan = info.pan * pan;
		src.volume = _systemInfo.volume.seVol * info.volume * volume;
		if ( _systemInfo.enabledSe ) {
			src.Play();
		}
	}

	// SE情報取得
	private static List<SeInfo> _getSeInfoFromType( SeType type, int group )
	{
		List<SeInfo> result = new List<SeInfo>();
		foreach ( SeInfo info in _seInfoTable ) {
			// タイプが違う
			if ( info.getType() != (int)type ) {
				continue;
			}

			// グループ判定
			int flag = info.getFlag();
			if ( flag != 0 && ( flag & ( 1 << group ) ) == 0 ) {
				continue;
			}

			result.Add( info );
		}
		return result;
	}

	// SE取得
	private static Dictionary<int, AudioClip> _loadSe( SeType type, int group = 0 )
	{
		ResourceManager mgr = Singleton<ResourceManager>.GetInstance();
		List<SeInfo> infos = _getSeInfoFromType( type, group );
		Dictionary<int, AudioClip> clipAudios = new Dictionary<int, AudioClip>( infos.Count );
		foreach ( SeInfo info in infos ) {
			AudioClip clip = mgr.LoadAudioClip( _sePath + info.filename );
			clipAudios.Add( info.audioId, clip );
		}
		return clipAudios;
	}

	/// <summary>
	/// Each clip goes back through ResourceManager, and the slot is nulled so the matching Load*SE
	/// loads again.
	/// </summary>
	private static void _releaseSe(SeType type)
	{
		ResourceManager mgr = Singleton<ResourceManager>.GetInstance();
		Dictionary<int, AudioClip> clips = _seClip[(int)type];
		if(clips == null){
			return;
		}
		foreach(var clip in clips){
			mgr.ReleaseObject(clip.Value);
		}
		clips.Clear();
		_seClip[(int)type] = null;
	}

	// オーディオ初期化
	private static void createAudioSource()
	{
		_mp3Src = _bgmObj.AddComponent<AudioSource>();
		_mp3Src.playOnAwake = false;
		_mp3Src.bypassEffects = true;

		if ( _seSrc != null ) {
			foreach ( PlaySeInfo info in _seSrc ) {
				AudioSource src = _seObj.AddComponent<AudioSource>();
				src.playOnAwake = false;
				src.bypassEffects = true;
				info.seId = SEID.none_e;
				info.port = src;
			}
		}
		if ( _seBattle != null ) {
			foreach ( PlaySeInfo info in _seBattle ) {
				AudioSource src = _seObj.AddComponent<AudioSource>();
				src.playOnAwake = false;
				src.bypassEffects = true;
				info.seId = SEID.none_e;
				info.port = src;
			}
		}
	}

	// オーディオ削除
	private static void destroyAudioSource()
	{
		// Object.Destroy takes effect at the end of the frame, but the references are cleared at
		// once.
		if ( _mp3Src != null ) {
			UnityEngine.Object.Destroy( _mp3Src );
			_mp3Src = null;
		}

		if ( _seSrc != null ) {
			foreach ( PlaySeInfo info in _seSrc ) {
				if ( info.port != null ) {
					UnityEngine.Object.Destroy( info.port );
					info.port = null;
				}
				info.seId = SEID.none_e;
			}
		}

		if ( _seBattle != null ) {
			foreach ( PlaySeInfo info in _seBattle ) {
				if ( info.port != null ) {
					UnityEngine.Object.Destroy( info.port );
					info.port = null;
				}
				info.seId = SEID.none_e;
			}
		}
	}

	// BGMID
	public enum BGMID : int {
		None_e = 0,
		Title_e,
		ModeQuest_e,
		BattleNormal_e,
		BattleBoss_e,
		BattleEvent_e,
	}
	
	// JingleID
	public enum JingleID : int {
		None_e = 0,
		win_e,
		lv_up_e,
		lose_e,
		get_monster_e,
		result_combine_e,
		continue_e,
		combine_e,
		point_e,
	}
}
