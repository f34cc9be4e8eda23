/*
 * Holds serializable snapshots of a running puzzle, collected in ObnerixPlayInfo: field cells,
 * active and held pieces, queue, skills, technique counters, bonuses and timers.
 * PuzzleResumeUtility creates an empty ObnerixPlayInfo, lets the scene fill it through Save, and
 * writes it with BinaryFormatter to a fixed file under Application.dataPath. Loading reads that
 * file back and passes the object to the scene's Load. Every type in the saved graph, including
 * QuestEngine.PlayInfo, must be serializable, or BinaryFormatter throws a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;


namespace PuzzleData {

	/// <summary>
	/// 単体ブロック構造体
	/// </summary>
	[Serializable]
	public class MinoInfo {
		public int			type;
		public int 			color;
		public int 			x;
		public int 			y;

		/// <summary>
		/// -1 in every field marks a cell that has not been filled.
		/// </summary>
		public MinoInfo()
		{
			this.type = -1;
			this.color = -1;
			this.x = -1;
			this.y = -1;
		}
	}
	
	/// <summary>
	/// 操作中テトリミノ構造体
	/// </summary>
	[Serializable]
	public class CurrentTetriminoInfo {
		public TetriminoId.Type			type;
		public Coloring.ID				color;
		public int 			rootCol;
		public int 			rootRow;
		public int			orientaion;

		/// <summary>
		/// An invalid type and colour plus -1 position and orientation mark that no piece is in
		/// play.
		/// </summary>
		public CurrentTetriminoInfo()
		{
			this.type = TetriminoId.Type.typeInvalid;
			this.color = Coloring.ID.invalid;
			this.rootCol = -1;
			this.rootRow = -1;
			this.orientaion = -1;
		}
	}
	
	/// <summary>
	/// ストックテトリミノ構造体
	/// </summary>
	[Serializable]
	public class TetriminoHoldInfo {
		public TetriminoId.Type			type;
		public int 			color;
		public bool			canHold;

		/// <summary>
		/// Starts empty, with holding allowed.
		/// </summary>
		public TetriminoHoldInfo()
		{
			this.type = TetriminoId.Type.typeInvalid;
			this.color = -1;
			this.canHold = true;
		}
	}
	
	/// <summary>
	/// スキル情報構造体
	/// </summary>
	[Serializable]
	public class PuzzleSkillInfo {
		public int			type;
		public int			id;
		public int			attribute;
		public int			turn;
		public PuzzleSkillInfo()
		{
			this.type = -1;
			this.id = 0;
			this.attribute = -1;
			this.turn = 0;
		}
	};
	
	/// <summary>
	/// テクニック情報構造体
	/// </summary>
	[Serializable]
	public class ObnerixTechInfo
	{
		public int count;
		public float time;
		public ObnerixTechInfo() {
			this.count = 0;
			this.time = 0;
		}
	};
	
	/// <summary>
	/// クイックドロップ情報構造体
	/// </summary>
	[Serializable]
	public class QuickDropInfo
	{
		public int count;
		public float time;

		public QuickDropInfo() {
			this.count = 0;
			this.time = 0;
		}
	}
	
	/// <summary>
	/// キュー情報構造体
	/// </summary>
	[Serializable]
	public class QueueInfo
	{
		public int type;
		public int attribute;
		
		public QueueInfo()
		{
			this.type = -1;
			this.attribute = -1;
		}
	}
	
	/// <summary>
	/// テトリスの情報
	/// </summary>
	[Serializable]
	public class ObnerixPlayInfo
	{
		//---- フィールド ----
	
		public List<MinoInfo> 		matrix;
		public ObnerixMain.FieldType	fieldType;
		public int 					columns;
		public int 					rows;

		public QuestEngine.PlayInfo	questEngineInfo;
		public int 					engineState;
		
		public CurrentTetriminoInfo	currentTetrimino;
		public TetriminoHoldInfo	holdTetrimino;
		
		public List<QueueInfo>		queueType;
		
		//---- スキル ----
		public PuzzleSkillInfo		currentSkill;
		public PuzzleSkillInfo		generateSkill;
		public PuzzleSkillInfo		queueSkill;
		public PuzzleSkillInfo		eliminateSkill;
		public PuzzleSkillInfo		lockedSkill;
		public PuzzleSkillInfo		fieldSkill;
		public List<PuzzleSkillInfo>turnSkills;
		public List<PuzzleSkillInfo>dropSkills;
		public List<PuzzleSkillInfo>enemySkills;
		
		//---- 技術情報 ----
		public ObnerixTechInfo[]		technique;
		public QuickDropInfo[]		quick_drop;
		public float				quickDropCounter;
		
		//---- ボーナス ----
		public int[]				bonusCount;
		public ObnerixMain.techBonus	prevBonus;
		
		//---- 敗戦条件 ----
		public uint					topOutCount;
		
		//---- 操作情報 ----
		public int[]				generator_Tetriminos;
		public int					generator_Index;
		public int 					generator_tetriminoPickedCount;
		
		//---- 経過時間 ----
		public float				nowBattleTime;	//現在の経過時間
		
		//---- 救助ミッション ----
		public float				raidEscapeTime;
		public float				raidMaxEscapeTime;
		/// <summary>
		/// The technique and quick_drop arrays hold five null entries and bonusCount holds fifteen
		/// zeros until Save fills them. generator_Tetriminos stays null, and no list other than
		/// matrix is created here.
		/// </summary>
		public ObnerixPlayInfo()
		{
			this.matrix = new List<MinoInfo> ();
			this.fieldType = ObnerixMain.FieldType.Normal;
			this.columns = 0;
			this.rows = 0;
			this.technique = new ObnerixTechInfo[5];
			this.quick_drop = new QuickDropInfo[5];
			this.quickDropCounter = 0.0f;
			this.bonusCount = new int[15];
			this.prevBonus = ObnerixMain.techBonus.None;
			this.generator_Tetriminos = null;
			this.generator_Index = 0;
			this.generator_tetriminoPickedCount = 0;
			this.nowBattleTime = 0.0f;
			this.raidEscapeTime = 0.0f;
			this.raidMaxEscapeTime = 0.0f;
		}
	}

	public class PuzzleResumeUtility
	{
		public const string fileName = "/TestData.bin";

		public PuzzleResumeUtility()
		{
		}

		/// <summary>
		/// The file is recreated on every save, so only the latest snapshot is kept.
		/// </summary>
		public static void SaveQuestModePuzzle(ObnerixMain scene)
		{
			ObnerixPlayInfo battleInfo = new ObnerixPlayInfo();
			
			scene.Save(battleInfo);
			string path = Application.dataPath + PuzzleResumeUtility.fileName;
			PuzzleResumeUtility.SaveToBinaryFile(battleInfo, path);
		}

		/// <summary>
		/// A missing file makes the FileStream constructor throw instead of being skipped. The null
		/// check only covers a file that deserializes to null, and a stored object of another type
		/// fails the cast.
		/// </summary>
		public static void LoadQuestModePuzzle(ObnerixMain scene )
		{
			string path = Application.dataPath + PuzzleResumeUtility.fileName;
			ObnerixPlayInfo obj = (ObnerixPlayInfo)PuzzleResumeUtility.LoadFromBinaryFile(path);
			if (obj != null) {
				scene.Load (obj);
			}
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, and Close flushes the stream before the path
		/// is logged.
		/// </summary>
		public static void SaveToBinaryFile(object obj, string path)
		{
			FileStream file = new FileStream (path, FileMode.Create, FileAccess.Write);
			BinaryFormatter formatter = new BinaryFormatter ();
			formatter.Serialize (file, obj);
			file.Close ();
			Debug.Log ("保存:" + path);
		}

		public static object LoadFromBinaryFile(string path)
		{
			FileStream file = new FileStream (path, FileMode.Open, FileAccess.Read);
			BinaryFormatter formatter = new BinaryFormatter ();
			object obj = formatter.Deserialize (file);
			file.Close ();
			return obj;
		}
	}
}
