/*
 * Lets a component run its setup once, either early through CallInitialize or from Unity's Awake.
 * The _initialized flag makes every later call do nothing, and Awake is sealed, so subclasses put
 * their setup in InitializeObject.
 */
using UnityEngine;

public abstract class _InitializedObjectBase : MonoBehaviour
{
	/// <summary>
	/// Empty virtual that gives InitializedObjectBase an Awake to override and seal.
	/// </summary>
	protected virtual void Awake()
	{
	}
}


public abstract class InitializedObjectBase : _InitializedObjectBase
{
	// <summary>
	// 初期化されているかどうか
	// </summary>
	private bool _initialized = false;
	
	/// <summary>
	/// 初期化されているかどうか
	/// </summary>
	public bool IsInitialized
	{
		get
		{
			return _initialized;
		}
	}
	
	/// <summary>
	/// Awake前に初期化のため呼び出したい時に呼び出す
	/// </summary>
	public void CallInitialize()
	{
		// Guards against a second run when CallInitialize was already called before Awake.
		if (_initialized == false)
		{
			_initialized = true;
			InitializeObject();
		}
	}
	
	/// <summary>
	/// Awakeメソッドは内部で使うので、初期化処理はここ
	/// CallInitializeで呼ばれてからAwakeになるので注意（CallInitialize -> InitializeObject -> Awake）
	/// </summary>
	protected virtual void InitializeObject()
	{
	}
	
	/// <summary>
	/// Sealed, so subclasses cannot skip the once-only guard.
	/// </summary>
	sealed protected override void Awake()
	{
		CallInitialize();
	}
}
