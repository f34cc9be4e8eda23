using UnityEngine;
//カメラの基底クラス
public abstract class CameraBase : MonoBehaviour
{

	//######################################
	// メンバ変数

    //移動の種類
	public enum MoveType
	{
		Linear_e,	//直線
		Spline_e	//曲線
    };

    protected Transform _transform;
    protected Camera _camera;
    protected Vector3 _fromPos;	//スタート位置
	protected Vector3 _toPos;	//終了位置
	protected float _moveProgress;	//移動進行度
	protected MoveType _moveType;	//移動モード
	protected GameObject _lookAtObject;	//見る先のパラメータ
	
	//######################################
	// メソッド
	
	private void Awake()
	{
		_camera = this.gameObject.GetComponent<Camera>();
		_transform = this.gameObject.transform;
		// Both ends start at the current position, so MoveCamera before any SetTargetPosition
		// keeps the camera still.
		_fromPos = _transform.position;
		_toPos = _transform.position;
		AwakeCamera();
    }
	// Use this for initialization
	private void Start() 
	{
		StartCamera();
	}
	
	// Update is called once per frame
	private void Update() 
	{
		UpdateCamera();
    }
    private void OnDestroy()
    {
        DestroyCamera();
    }
    public virtual void AwakeCamera()
    {

    }
    public virtual void StartCamera()
    {

    }
    public virtual void UpdateCamera()
    {

    }
    public virtual void DestroyCamera()
    {

    }

    public void SetTargetPosition(Vector3 srcPos, Vector3 dstPos)
    {
        _fromPos = srcPos;
        _toPos = dstPos;
        _moveProgress = (0.0f);
    }

    public void SetTargetPosition(Vector3 dstPos)
    {
        SetTargetPosition(gameObject.transform.position, dstPos);
    }

	public void MoveCamera(float t)
	{
		// Lerp clamps t to 0..1 and runs from _fromPos at t=0 to _toPos at t=1; from (0,0,0) to
		// (10,0,0), t=0.25 gives (2.5,0,0).
		Vector3 c=Vector3.Lerp(_fromPos,_toPos,t);
		_transform.position = c;
    }
    public void SetPosition(Vector3 vec3)
    {
        _transform.position = vec3;
    }
    public void SetRotate(Vector3 vec3)
    {
        // Adds these Euler degrees to the current local rotation rather than setting an absolute
        // one.
        _transform.Rotate(vec3);
    }
}
