/*
 * Defines naming formats and lookup tables for building resource paths, and a singleton that
 * loads, instantiates and releases Unity resources. Each load runs inside an ObjectMemoryRegister,
 * which samples heap use on entry and, when disposed, appends the growth, a label and a weak
 * reference to the shared _objectCacheInfo list. Update prunes records whose object is gone, and
 * getAliveMemoryInfoSortList reports the rest. Awake must run first: it loads the fonts and
 * creates the persistent asyncObj holder and the ResourceUnloader that Cleanup and UnloadAssets
 * drive.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Resource
{
	public class Icon
	{
		public enum Group
		{
			monster_e,
			avatar_e,
			max_e
		}
		/// <summary>
		/// Both formats pad the number to four digits, so 7 becomes face_0007 or icon_0007.
		/// </summary>
		public const string avatarFormat = "face_{0:0000}";
		public const string monsterFormat = "icon_{0:0000}";
	}

	public class Monster
	{
		public const string format    = "mdl_{0:0000}";
		public const string mdlFormat = "main";
	}

	public class BG
	{
		/// <summary>
		/// Backgrounds pad to three digits, so 12 gives bg_012, unlike the four-digit model and
		/// icon names.
		/// </summary>
		public const string format    = "bg_{0:000}";
		public const string mdlFormat = "main";
	}

	public class TreasureBox
	{
		/// <summary>
		/// PATH ends in a slash so a TABLE entry can be appended directly; in TABLE, S_Box_01 fills
		/// 6 of the 14 slots, S_Box_04 four, and S_Box_02 and S_Box_03 two each.
		/// </summary>
		public const string PATH = "Prefabs/Object/SenrihinBox/";

		//生成テーブル
		public static readonly string[] TABLE = new string[] {
			"S_Box_01",
			"S_Box_01",
			"S_Box_01",
			"S_Box_01",
			"S_Box_01",
			"S_Box_01",
			"S_Box_02",
			"S_Box_02",
			"S_Box_03",
			"S_Box_03",
			"S_Box_04",
			"S_Box_04",
			"S_Box_04",
			"S_Box_04",
		};
	}

	public static class Motion
	{
		public enum Category
		{
			Battle_e,
			Skill_e,
			Raid_e,

			Max_e
		}

		/// <summary>
		/// Pairs the three-digit number and the name that LoadMotion writes into a clip name; the
		/// ID enums index a table by row position, not by actId.
		/// </summary>
		public struct Action
		{
			public int    actId;
			public string actName;

			public Action(int id, string name)
			{
				this.actId   = id;
				this.actName = name;
			}
		}

		public const string format     = "mot{0:00}";
		/// <summary>
		/// Skeleton 3, prefix b, number 10 and name Attack1 give mot03_b010_Attack1_, to which
		/// LoadMotion appends a four-digit unique id.
		/// </summary>
		public const string motFormat  = "mot{0:00}_{1}{2:000}_{3}_";
		public const string pathFormat = "mot{0:00}/";


		///////////////////////
		// 戦闘アクション
		////
		public static class Battle
		{
			/// <summary>
			/// Each ID value is also the row of its action in actTbl, whose row 0 is a placeholder;
			/// IdMax_e (13) is one past the last row.
			/// </summary>
			public enum ID
			{
				Idle_e    = 1,
				Walk_e    = 2,
				FrontStep_e = 3,
				BackStep_e = 4,
				Attack1_e = 5,
				Attack3_e = 6,
				Damage1_e = 7,
				Damage3_e = 8,
				Win_e     = 9,
				WinLoop_e = 10,
				Death_e   = 11,
				Accent_e  = 12,
				
				IdMax_e
			}

			/// <summary>
			/// FrontStep and BackStep share Step1 under numbers 5 and 6, and Win and WinLoop share
			/// Win1 under 30 and 31, so the number keeps their clip names apart.
			/// </summary>
			public static Action[] actTbl = {
				new Action(0,  "Dummy"),
				new Action(1,  "Idle1"),
				new Action(2,  "Walk1"),
				new Action(5,  "Step1"),
				new Action(6,  "Step1"),
				new Action(10, "Attack1"),
				new Action(12, "Attack3"),
				new Action(20, "Damage1"),
				new Action(22, "Damage3"),
				new Action(30, "Win1"),
				new Action(31, "Win1"),
				new Action(40, "Death1"),
				new Action(90, "Accent1"),
			};
		}

		public static class Skill
		{
			/// <summary>
			/// IdMax_e is 5, matching the five rows of actTbl including the row-0 placeholder.
			/// </summary>
			public enum ID
			{
				Fight_e   = 1,
				FightLoop_e = 2,
				Magic_e   = 3,
				MagicLoop_e = 4,

				IdMax_e
			}

			public static Action[] actTbl = {
				new Action(0,  "Dummy"),
				new Action(1,  "Fight1"),
				new Action(2,  "Fight2"),
				new Action(11, "Magic1"),
				new Action(12, "Magic2"),
			};
		}

		public static class Raid
		{
			/// <summary>
			/// LoadMotion reads this table for no category; Raid_e falls to its Skill branch.
			/// </summary>
			public enum ID
			{
				Encounter1_e = 1,

				IdMax_e,
			}

			public static Action[] actTbl = {
				new Action(0, "Dummey"),
				new Action(1, "Encounter1"),
			};
		}
	}
}



/**
 * リソースマネージャ
 **/
public class ResourceManager : Singleton<ResourceManager>, SingletonInterface 
{
	/// <summary>
	/// Awake loads these from Font/ in this order, so a name's position here is its index in
	/// resFont and in GetFont.
	/// </summary>
	static string[] fontTable = 
	{
		"Seurat28pt",
		"Seurat28pt",
		"Mode48pt"
	};

	List<Resource.Font.Info> resFont = new List<Resource.Font.Info>(3);
	/// <summary>
	/// Awake writes this size over the one read from the first font's bitmap data.
	/// </summary>
	static Vector3 font28to22pt = new Vector3(29f,29f,1f);

	/// <summary>
	/// asyncObj is created in Awake and survives scene loads; loaded resource objects hang under
	/// it, and the loaders return null while it is null.
	/// </summary>
	GameObject			asyncObj;
	ResourceUnloader	unloader;
	
	/// <summary>
	/// One record per finished load: heap growth, label and weak reference; Update drops records
	/// whose referent is gone.
	/// </summary>
	protected List<ObjectMemoryInfo> _objectCacheInfo = new List<ObjectMemoryInfo>();

	// モンスター上リソースの読み込み
	public MonsterResource LoadMonster(string modelId)
	{
		Debug.Log("[modelId]:" + modelId);
		// The register samples the heap now and records against this label when disposed, but only
		// if setRefObject was called, so the early return below leaves no record.
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "monster:"+modelId) )
		{
			if( null == asyncObj )
				return null;
			
			GameObject resObj = new GameObject( "load monster");
			MonsterResource resource = resObj.AddComponent<MonsterResource>();

			resObj.transform.parent = asyncObj.transform;		// 仮で非同期用のオブジェクトにぶら下げておく
			resource.UniqueId = modelId;			            // モンスタデータを一意に指定するためのID
			resource.loadEntry(modelId, false);				    // モデルをロードしていない場合はするかどうか判定してcoroutineを開始

			// Only a weak reference is stored, so the record does not keep the object alive.
			om.setRefObject( new System.WeakReference( resObj ) );
			return resource;
		}
	}


	// 背景リソースの読み込み
	public BGResource LoadBG(string bgId)
	{
		Debug.Log("[bgId]:" + bgId);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "bg:"+bgId ) )
		{
			if( null == asyncObj )
				return null;

			GameObject resObj = new GameObject("load bg");
			BGResource resource = resObj.AddComponent<BGResource>();

			resObj.transform.parent = asyncObj.transform;       // 仮で非同期用のオブジェクトにぶら下げておく
			resource.UniqueId = bgId;				            // 背景データを一意に指定するためのID
			resource.loadEntry(bgId, false);			        // モデルをロードしていない場合はするかどうか判定してcoroutineを開始

			om.setRefObject( new System.WeakReference( resObj ) );
			return resource;
		}
	}


	// モーションリソースの読み込み
	public MotionResource LoadMotion(MonsterModelData.Skeleton 		skelId)
	{
		Debug.Log("[skelId]:" + skelId);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "motion:"+skelId ) )
		{
			StringBuilder sb = new StringBuilder();
			if( null == asyncObj )
				return null;
			
			GameObject resObj = new GameObject("load motion");
			MotionResource resource = resObj.AddComponent<MotionResource>();
			
			resObj.transform.parent = asyncObj.transform;
			// A skeleton value of 7 gives mot07, passed to loadEntry as the resource name.
			sb.AppendFormat( Resource.Motion.format, (int)skelId);
			resource.UniqueId = skelId.ToString();
			resource.SkelId   = skelId;
			resource.loadEntry(sb.ToString(), false);
			
			om.setRefObject( new System.WeakReference( resObj ) );
			return resource;
		}
	}


	// アクションの読み込み
	public AnimationClip[] LoadMotion
	(
		Resource.Motion.Category 	catId,
		int 						skelId, 
		int 						uniqId 
	)
	{
		Debug.Log("[catId]:" + catId + " [skelId]:" + skelId + " [uniqId]:" + uniqId);

		StringBuilder createSb;
		StringBuilder sb = new StringBuilder("Motion/");

		AnimationClip[] acTbl;
		
		string      rootPath;
		int         tblMax;
		string      prefix;
		Resource.Motion.Action[] actTbl;
		string      actTblName;
		int          actTblMax;
		
		// Any category other than Battle_e, Raid_e included, takes the Skill table and prefix s.
		if( Resource.Motion.Category.Battle_e == catId){
			prefix = "b";
			
			actTbl = Resource.Motion.Battle.actTbl;
			actTblMax = (int)Resource.Motion.Battle.ID.IdMax_e;
		}else{
			prefix = "s";
			
			actTbl = Resource.Motion.Skill.actTbl;
			actTblMax = (int)Resource.Motion.Skill.ID.IdMax_e;
		}

		// Row 0 is a placeholder, so Battle gives 12 slots and Skill 4, and the clip for ID n goes
		// to index n-1.
		acTbl = new AnimationClip[(actTblMax - 1)];
		
		// For skeleton 3 rootPath becomes Motion/mot03/.
		sb.AppendFormat("mot{0:00}/", skelId);
		rootPath = sb.ToString();

		// 1 Origine
		for(int actId = 1; actId < actTblMax; actId++){
			createSb = new StringBuilder(32);
			createSb.AppendFormat("mot{0:00}_{1}{2:000}_{3}_",
			                      skelId, prefix, actTbl[actId].actId, actTbl[actId].actName);
			using(var om = new ObjectMemoryRegister( _objectCacheInfo, "motion:"+createSb))
			{
				// Tries the clip for this uniqId first, e.g. uniqId 12 gives
				// mot03_b010_Attack1_0012, and falls back to the shared _0000 clip if that is
				// missing.
				actTblName = createSb.ToString() + uniqId.ToString("0000");
				
				AnimationClip animClip = Resources.Load(rootPath + actTblName, typeof(AnimationClip)) as AnimationClip;
				if(animClip==null){
					actTblName = createSb.ToString() + "0000";
					animClip = Resources.Load(rootPath + actTblName, typeof(AnimationClip)) as AnimationClip;
				}
				// The slot stays null when neither clip exists, so callers must allow null
				// entries.
				acTbl[actId-1] = animClip;
				
				if (Debug.isDebugBuild && (animClip == null))
				{
					Debug.LogWarning("AnimationClip not found: " + actTblName);
				}
				
				om.setRefObject( new System.WeakReference( animClip ) );
				animClip = null;
				
				createSb = null;
			}
		}

		return acTbl;
	}

	/// <summary>
	/// Walks the hierarchy depth first; for an object with a ParticleSystem it folds that object's
	/// scale into its direct children's positions and resets the scale to one, e.g. scale (2,2,2)
	/// moves a child at (1,0,3) to (2,0,6). Each child is processed before its own position is
	/// scaled, and child scales are left unchanged.
	/// </summary>
	protected void setupCreatedObject( GameObject instance )
	{
		if( null == instance ) return;
		
		int childCount = VersionUtility.GetChildCount( instance.transform );
		
		//パーティクルの場合子供のPositionも変更したほうが良い
		if( null != instance.GetComponent<ParticleSystem>() )
		{
			Vector3 currentScale = instance.transform.localScale;
			instance.transform.localScale = Vector3.one;
			
			for( int i = 0; i < childCount; i++ )
			{
				Transform child = instance.transform.GetChild( i );
				
				if( null == child ) continue;
				
				setupCreatedObject( child.gameObject );
				
				Vector3 tmp = child.localPosition;
				
				child.localPosition = new Vector3(
					tmp.x * currentScale.x,
					tmp.y * currentScale.y,
					tmp.z * currentScale.z );
			}
		}
		else
		{
			for( int i = 0; i < childCount; i++ )
			{
				Transform child = instance.transform.GetChild( i );
				
				if( null == child ) continue;
				
				setupCreatedObject( child.gameObject );
			}
		}
	}


	/**
	 * GameObject　オブジェクトの生成の生成
	 **/
	public GameObject CreateObject( string resPath, string resId )
	{
		// LoadObject opens a register inside this one; the shared counter lets only this outer one
		// record, so the entry covers loading, instantiation and setup together.
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "object:"+resId))
		{
			Object obj = LoadObject(resPath, resId);
			GameObject instance = null;
			
			if( null == obj ) return null;
			
			instance = Object.Instantiate(obj) as GameObject;
			
			if( null == instance ) return null;
			
			setupCreatedObject( instance );
			// Naming by resId replaces the name Instantiate gives the copy.
			instance.name = resId;

			om.setRefObject( new System.WeakReference( instance ) );
			return instance;
		}
	}


	/**
	 * オブジェクトの生成
	 **/
	public GameObject CreateObject( Object original )
	{
		// Unlike the overload above, the instance keeps the name Instantiate gives it.
		if( null == original ) return null;
		
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "object:"+original.name) )
		{
			GameObject instance = Object.Instantiate(original) as GameObject;
			
			if( null == instance ) return null;
			
			setupCreatedObject( instance );

			om.setRefObject(new System.WeakReference(instance));
			return instance;
		}
	}


	// オブジェクト削除
	public void DestroyObject(GameObject obj)
	{
		if(obj != null)
			Object.Destroy(obj);
	}

	/// <summary>
	/// Destroys the whole GameObject the component sits on, which for the Load methods above is the
	/// holder they created; resource must not be null.
	/// </summary>
	public void DestroyResource(MonoBehaviour resource)
	{
		if(Debug.isDebugBuild) Debug.Log("Resource "+resource.name+" destroy");
		Object.Destroy( resource.gameObject );
	}

	public UIAtlas LoadAtlas(string resId)
	{
		Debug.Log("[resId]:" + resId);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "atlas:" + resId ) )
		{
			// A missing prefab or one without a UIAtlas gives null, which is still recorded and
			// pruned on the next Update.
			GameObject obj =  LoadObject("Prefabs/Atlas/", resId) as GameObject;
			UIAtlas    result = (null != obj) ? obj.GetComponent<UIAtlas>() : null;

			om.setRefObject( new System.WeakReference( result ) );
			return result;
		}
	}

	public AudioClip LoadAudioClip(string filename)
	{
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "audio:"+filename ) )
		{
			AudioClip obj = Resources.Load(filename, typeof(AudioClip)) as AudioClip;
			om.setRefObject( new System.WeakReference( obj ) );
			return obj;
		}
	}

	public TextAsset LoadTextAsset(string filename)
	{
		Debug.Log("[filename]:" + filename);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "text:"+filename) )
		{
			// Loads without a type filter and casts, so a non-text asset at the path gives null.
			TextAsset text = Resources.Load(filename) as TextAsset;
			om.setRefObject( new System.WeakReference( text ) );
			return text;
		}
	}
	
	public UIFont LoadUIFont(string filename)
	{
		Debug.Log("[filename]:" + filename);	
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "font:"+filename))
		{
			UIFont font = Resources.Load(filename, typeof(UIFont)) as UIFont;
			om.setRefObject( new System.WeakReference( font ) );
			return font;
		}
		
	}

	/// <summary>
	/// Indexes resFont by the enum's integer value, so Awake must have run and the value must be
	/// below the three entries it adds, or the list throws.
	/// </summary>
	public Resource.Font.Info GetFont(Resource.Font.Type type)
	{
		return resFont[ (int)type ];
	}
	
	
	/**
	 * メモリクリーンアップ
	 * ※未使用リソース削除、ガベッジ・コレクション
	 **/
	public void Cleanup()
	{
		// The second collection frees objects whose finalizers ran during the wait, before Unity
		// is asked to unload unreferenced assets.
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		
		// This only starts the unload; poll IsUnloadComplete to learn when it ends.
		UnloadAssets();
	}


	/**
	 * 非同期で未使用リソースを削除する
	 **/
	public void UnloadAssets()
	{
		if( null != unloader )
			unloader.UnloadAssets();
	}

	public bool isExecUnload()
	{
		// Without an unloader this reports no unload running, and IsUnloadComplete reports done,
		// so a caller waiting on completion does not stall.
		if( null == unloader)
			return false;
		
		return unloader.isExecUnload();
	}
	// 未使用アセット削除が終わればtrueを返す
	public bool IsUnloadComplete()
	{
		if( null == unloader )
			return true;

		// The state is Idle_e before the first unload, giving false, and stays Complete_e until
		// the next UnloadAssets.
		return ( unloader.State == ResourceUnloader.UnloadState.Complete_e );
	}

	

	/// <summary>
	/// resPath is joined directly to resId, so it needs its own trailing slash, as in
	/// Prefabs/Atlas/.
	/// </summary>
	public Object LoadObject(string resPath, string resId)
	{
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "object:"+resId))
		{
			Object result = null;
			if( result == null )
				result = Resources.Load(resPath + resId, typeof(Object));
			
			om.setRefObject( new System.WeakReference( result ) );
			return result;
		}
	}


	public Texture LoadTexture(string resPath, string resId)
	{
		Debug.Log("[resPath]:" + resPath + " [resId]:" + resId);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "texture:"+resId))
		{
			// The asset is loaded as any Texture but cast to Texture2D, so other texture kinds
			// return null and log the warning.
			Texture2D resource = Resources.Load(resPath + resId, typeof(Texture)) as Texture2D;

			if(resource == null)
				Debug.LogWarning(resPath + resId + " cannot load");

			om.setRefObject( new System.WeakReference( resource ) );
			return resource;
		}
	}

	
	public Shader GetShader(string shaderPath, string shaderName)
	{
		Debug.Log("[shaderPath]:" + shaderPath + " [shaderName]:" + shaderName);
		using( var om = new ObjectMemoryRegister( _objectCacheInfo, "shader:"+shaderName))
		{
			string fname = string.Format("{0}{1}", shaderPath, shaderName);
			Shader shader = Shader.Find(fname);
			if (shader == null)
			{
				Debug.LogWarning("{0} cannot load", fname);
			}

			om.setRefObject( new System.WeakReference( shader ) );
			return shader;
		}
	}

	
	/**
	 * リソースアセットの削除
	 * ※Assetは参照カウントされるらしいので、ReleaseObjectを実行してもメモリ上に残る場合がある?
	 * ※※ 駄目な時はRelease＋UnloadAssetを使用すると良い
	 **/
	public bool ReleaseObject(Object obj)
	{
		if(obj == null)
			return false;

		// A component takes its whole GameObject with it, and any other asset is unloaded; the
		// result is false only for null.
		if(obj is GameObject)
			Object.Destroy(obj);
		else if(obj is Component)
			Object.Destroy((obj as Component).gameObject);
		else
			Resources.UnloadAsset(obj);

		obj = null;

		return true;
	}


	/// <summary>
	/// Needs the Configure object to carry a ScreenSetting; a font that fails to load is still
	/// added with a default size, keeping positions in step with fontTable.
	/// </summary>
	public override void Awake()
	{
		GameObject i = AccessInstance<Configure>.accessGO();
		ScreenSetting scr = i.GetComponent<ScreenSetting>();

		foreach(string fn in fontTable){
			using( var om = new ObjectMemoryRegister( _objectCacheInfo, "font:"+fn))
			{
				Resource.Font.Info fInfo = new Resource.Font.Info();

				fInfo.font = Resources.Load("Font/" + fn, typeof(UIFont)) as UIFont;
				// 28pt
				if(fInfo.font != null){
					BMFont bm = fInfo.font.bmFont;
					
					fInfo.size = new Vector3((float)bm.charSize, 
					                         (float)bm.charSize, 0f);
				}
				// Minus half the width and plus half the height: a 960x640 screen gives (-480,
				// 320).
				fInfo.offset = new Vector2(-(scr.screenSize.x / 2f), +(scr.screenSize.y / 2f));
				resFont.Add(fInfo);

				om.setRefObject( new System.WeakReference( fInfo.font ) );
			}
		}
		Resource.Font.Info fInfo28 = resFont[0];
		fInfo28.size = font28to22pt;

		asyncObj = new GameObject("AsyncProc");
		unloader = asyncObj.AddComponent<ResourceUnloader>();
		// Keeps asyncObj and the unloader through scene changes; only Destruct removes it.
		UnityEngine.Object.DontDestroyOnLoad(asyncObj);
	}

	public override void Update()
	{
		checkAliveObjectCacheInfo();
	}
	public override void Destruct()
	{
		if(asyncObj != null)
			UnityEngine.Object.Destroy(asyncObj);
		// With asyncObj null, later LoadMonster, LoadBG and LoadMotion calls return null.
		asyncObj = null;
	}

	public void checkAliveObjectCacheInfo()
	{
		_objectCacheInfo.RemoveAll( (ObjectMemoryInfo info) => {
			return !info.isAliveObject();
		});
	}
	public string[] getAliveMemoryInfoSortList()
	{
		// Sorts the shared list in place, largest first.
		_objectCacheInfo.Sort( Compare_ObjectMemoryInfo);
		
		// Slot 0 holds the total line, filled after the loop: records of 1024 and 512 bytes give
		// total(2)=1.50KiB.
		string[] result = new string[_objectCacheInfo.Count + 1];
		int        idx = 1;
		long       allMemSize = 0;
		
		foreach( var info in _objectCacheInfo)
		{
			result[idx++] = info.Name + "=" + info.getMemorySizeString();
			
			allMemSize += info.MemorySize;
		}
		
		result[0] = "total(" + _objectCacheInfo.Count + ")=" + ObjectMemoryInfo.makeMemorySizeString( allMemSize );
		
		return result;
	}
	
	protected static int Compare_ObjectMemoryInfo( ObjectMemoryInfo x, ObjectMemoryInfo y)
	{
		if( y.MemorySize == x.MemorySize )
			return 0;
		
		// Returns -1 when x is larger, so 2048 sorts ahead of 512.
		return ((y.MemorySize <= x.MemorySize) ? -1 : 1);
	}
	
	protected class ObjectMemoryInfo
	{
		public ObjectMemoryInfo( long memorySize, string name, System.WeakReference refObject)
		{
			MemorySize = memorySize;
			Name       = name;
			_refObject  = refObject;
		}
		
		/// <summary>
		/// A record whose load returned null holds a WeakReference to null, which reports not
		/// alive, so the next prune drops it.
		/// </summary>
		public bool isAliveObject()
		{
			return _refObject.IsAlive;
		}
		
		public string Name       { get; private set;}
		public long   MemorySize { get; private set;}
		
		public string getMemorySizeString()
		{
			return makeMemorySizeString(MemorySize);
		}
		public static string makeMemorySizeString( long size)
		{
			// Below 1024 prints whole bytes, otherwise KiB with two decimals, switching to MiB at
			// 1024 KiB: 1536 gives 1.50KiB, 3145728 gives 3.00MiB.
			if( 1024L > size )
			{
				return size + "Bytes";
			}
			float fsize = ((float)size) / 1024;
			if( 1024f <= fsize )
			{
				return string.Format("{0:0.00}MiB", fsize / 1024f);
			}
			return string.Format("{0:0.00}KiB", fsize);
		}
		
		protected System.WeakReference _refObject;
	}

	protected class ObjectMemoryRegister : System.IDisposable
	{
		public ObjectMemoryRegister( List<ObjectMemoryInfo> objectCacheInfo, string name)
		{
			_register_ObjectCacheInfo = objectCacheInfo;
			_name = name;
			_memorySize = getMemoryUsage();
			// _enter is static and counts open registers across all instances; every Dispose
			// decrements it, early returns included, so it stays balanced.
			_enter++;
		}
		
		protected long getMemoryUsage()
		{
			return Profiler.usedHeapSize;
		}
		protected long getDiffMemorySize()
		{
			long cur    = getMemoryUsage();
			long result = cur - _memorySize;
			_memorySize = cur;
			// A heap that shrank during the load records 0 rather than a negative size.
			if( 0 > result)
				return 0;
			return result;
		}
		
		public  void setRefObject( System.WeakReference refObject)
		{
			_refObject = refObject;
		}
		
		public void Dispose()
		{
			// Only the outermost of nested registers records; an inner one, such as LoadObject's
			// inside CreateObject, returns here after decrementing.
			if( 0 < --_enter ) return;
			if( null == _refObject ) return;
			
			_register_ObjectCacheInfo.Add(
				new ObjectMemoryInfo( getDiffMemorySize(), _name, _refObject));
		}
		
		protected long   _memorySize;
		protected string _name;
		protected List<ObjectMemoryInfo> _register_ObjectCacheInfo;
		protected System.WeakReference   _refObject;
		
		static int _enter = 0;
	}
}
