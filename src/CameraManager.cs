/*
 * Loads one camera per CameraType from a prefab through ResourceManager, attaches the component
 * whose class name matches the prefab name, and keeps it in _cameraList for reuse. LoadCamera
 * reparents the camera on every call, even when it was already loaded. Update calls UpdateCamera
 * on each loaded camera, and Destruct releases them all. Awake sizes the list that every other
 * member indexes.
 */
using UnityEngine;

/// <summary>
/// カメラの管理を行い、各シーンのカメラを管理してくれる
/// カメラの管理なのでシーン中のあるオブジェクトのみの管理になる。またカメラのコードやGUIオブジェクトは
/// ここでは管理してくれない、カメラ自体の負荷回避。
/// </summary>
public class CameraManager : Singleton<CameraManager>, SingletonInterface
{

	/// カメラを使用するシーンの列挙体
	public enum CameraType
	{
		Battle_e = 0,	///< バトルシーンで使用するカメラ
		
		Max_e,
	}
	
	private const string	_cameraPath = "Prefabs/Camera/";	///< カメラデータのプレハブディレクトリ名
	/// <summary>
	/// Indexed by CameraType, so the entries have to stay in enum order; each string is both the
	/// prefab name under _cameraPath and the component class name.
	/// </summary>
	public string[]	_cameraTbl = {
		"BattleCamera",
	};			///< カメラのコード、プレハブ名（スペルは合わせてください）
	
	private CameraBase[]	_cameraList;		///< 各カメラのリスト
	private int				_currentCamera;		///< カメラの使用状況
	
	/// <summary>
	/// 指定のカメラをロードしシーンにアタッチ
	/// </summary>
	/// <param name="camType">ロードするカメラのタイプ</param>
	/// <param name="parent">シーンにアタッチする親オブジェクト</param>
	/// <returns>生成したカメラ</returns>
	public CameraBase LoadCamera(CameraType camType, Transform parent)
	{
		string sCodeName = _cameraTbl[(int)camType];
		CameraBase	camera = null;

		// もうロードされて使用中か
		{
			camera	= _cameraList[(int)camType];
			
			// If the prefab fails to load or the component does not derive from CameraBase, the
			// slot stays null and the next call tries again.
			if(camera == null){
				GameObject	obj	= Singleton<ResourceManager>.GetInstance().CreateObject(_cameraPath, sCodeName);
				
				if(obj != null){
					obj.name	= sCodeName;
					// AddComponent(string) looks the component type up by its name.
					camera 	= obj.AddComponent(sCodeName) as CameraBase;
					
					if( camera == null ){
						Debug.LogWarning(sCodeName + " is not inherit CameraBase class");
					}
				}
				
				///	登録する
				_cameraList[(int)camType] = camera;
			}
			
		}

		// カメラの親を指定したオブジェクトに変更する
		if(camera != null){
			GameObject	obj	= camera.gameObject;
			obj.transform.parent	= parent;
		}
	
		return camera;
	}

	/// <summary>
	/// シーンアタッチされているカメラを削除
	/// </summary>
	/// <param name="camType">はずすカメラ</param>
	public void ReleaseCamera(CameraType camType)
	{
		CameraBase	camera	= _cameraList[(int)camType];
		if(camera != null){
			/// ゲームオブジェクトを削除
			GameObject.Destroy(camera.gameObject);
			// Unity defers Destroy to the end of the frame, so the GameObject is still valid when
			// it is passed to ReleaseObject.
			Singleton<ResourceManager>.GetInstance().ReleaseObject(camera.gameObject);
			/// 登録を削除
			_cameraList[(int)camType] = null;
		}
	}
	
	/// <summary>
	/// アタッチされているカメラコンポーネントを取得
	/// </summary>
	/// <value>指定したカメラのカメラコンポーネント</value>
	public CameraBase this[CameraType camType]
	{
		get{ return _cameraList[(int)camType]; }
	}
	
	public override void Awake()
	{
		_cameraList		= new CameraBase[(int)CameraType.Max_e];
	}

	public override void Update()
	{
		foreach(CameraBase camera in _cameraList){
			if(camera != null){ camera.UpdateCamera(); }
		}
	}
	
	/// <summary>
	///	破棄時に呼ばれる
	/// </summary>
	public override void Destruct()
	{
		for(int i = 0, max = (int)CameraType.Max_e; i < max; i++){
			/// カメラを削除
			ReleaseCamera((CameraType)i);
		}
	}


};
