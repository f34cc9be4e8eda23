/*
 * Lazily creates one shared instance per type argument and hands it out through static methods.
 * Singleton<T> builds a plain T with its parameterless constructor and calls its Awake once at
 * creation. SingletonGO<T> instead creates a new GameObject named after T's full type name and
 * adds T to it as a component. Every access takes a lock on typeof(T), so concurrent first calls
 * create only one instance.
 */
using System.Threading;
using UnityEngine;

/// <summary>
/// unity を使用しないインスタンス
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class Singleton<T> where T : SingletonInterface, new ()
{
	/// <summary>
	/// インスタンス化済み確認
	/// </summary>
	/// <returns></returns>
	public static bool IsInstance()
	{
		System.Type type = typeof (T);
		System.Threading.Monitor.Enter( type );
		bool ret;
		try
		{
			// Reads the field under the lock without creating anything, unlike GetInstance.
			ret = (null != instance);
		}
		finally
		{
			System.Threading.Monitor.Exit( type );
		}

		return ret;
	}
	/// <summary>
	/// テスト用（インスタンス強制取得）
	/// </summary>
	/// <returns></returns>
	public static T TestInstance()
	{
		System.Type type = typeof (T);
		System.Threading.Monitor.Enter( type );
		T ret;
		try
		{
			ret = instance ;
		}
		finally
		{
			System.Threading.Monitor.Exit( type );
		}

		return ret;
	}

	/// <summary>
	/// インスタンスの取得
	/// </summary>
	/// <returns></returns>
	public static T GetInstance()
	{
		System.Type type = typeof (T);
		System.Threading.Monitor.Enter( type );
		try
		{
			if( instance == null)
			{
				// For a reference type default(T) is null, so this branch falls through to
				// constructing a new T.
				T obj = default(T);

				// 最初の作成時
				if (obj != null)
				{
					obj = default(T);
					instance = obj;
				}
				else
				{
					instance = new T();
				}

				if( Debug.isDebugBuild )
				{
					Debug.Log( instance.GetType().FullName + " create." );
				}

				// Runs only on the first creation; later calls return the stored object without
				// calling Awake again.
				instance.Awake();
			}
			return instance;
		}
		finally
		{
			System.Threading.Monitor.Exit( type );
		}
	}

	/// <summary>
	/// 初期化。
	/// </summary>
	virtual public void Awake(){
	}
	/// <summary>
	/// 更新。
	/// </summary>
	virtual public void Update(){
	}
	/// <summary>
	/// 時間経過での更新。
	/// </summary>
	virtual public void FixedUpdate(){
	}
	/// <summary>
	/// 破棄の時に実行します。
	/// </summary>
	virtual public void Destruct(){
	}

	/// <summary>
	/// 前回生成したシングルトンのインスタンス
	/// </summary>
	private static T instance = default(T);
}

/// <summary>
/// GameObject を持つインスタンス
/// </summary>
/// <typeparam name="T"></typeparam>
public class SingletonGO<T> : MonoBehaviour where T : Component
{
	/// <summary>
	/// インスタンス化済み確認
	/// </summary>
	/// <returns></returns>
	public static bool IsInstance()
	{
		System.Type type = typeof(T);
		System.Threading.Monitor.Enter(type);
		bool ret;
		try
		{
			ret = (null != _instance);
		}
		finally
		{
			System.Threading.Monitor.Exit(type);
		}

		return ret;
	}
	/// <summary>
	/// テスト用（インスタンス強制取得）
	/// </summary>
	/// <returns></returns>
	public static T TestInstance()
	{
		System.Type type = typeof(T);
		System.Threading.Monitor.Enter(type);
		T ret;
		try
		{
			ret = _instance;
		}
		finally
		{
			System.Threading.Monitor.Exit(type);
		}

		return ret;
	}

	/// <summary>
	/// インスタンスを取得。
	/// 無ければ作る。
	/// </summary>
	/// <returns>シングルトンのインスタンス。</returns>
	public static T GetInstance()
	{
		System.Type type = typeof(T);
		System.Threading.Monitor.Enter(type);
		try
		{
			if ((null == _instance))
			{
				GameObject obj = new GameObject();
				if (null == obj) return null;
				obj.name = Name;
				// The component is what gets stored and returned; its GameObject is reached
				// through it.
				_instance = obj.AddComponent<T>();
			}
			return _instance;
		}
		finally
		{
			System.Threading.Monitor.Exit(type);
		}
	}
	public static string Name
	{
		// Full type name including any namespace, used as the created GameObject's name.
		get { return typeof (T).FullName; }
	}

	/// <summary>
	/// 前回生成したシングルトンのインスタンス
	/// </summary>
	private static T _instance = null;
}
