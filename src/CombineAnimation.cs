/*
 * Computes the position, scale and alpha of a ring of icons that spiral into the centre, one frame
 * at a time. The constructor lays the icons out clockwise on a circle, and IconFirstMove rescales
 * that circle. IconSecondMove is then called each frame to rotate, shrink and fade the icons in
 * turn, and callers read each icon's state back with GetEffectPos. The icons share the ring radius
 * in _radius, and a new icon starts spiralling only once the most recently started one has turned
 * far enough.
 */
using UnityEngine;

//-------------------------------------------------
// アイコン移動乱数演算アニメクラス
//-------------------------------------------------
internal class CombineAnimation : Behaviour
{
	private const float _iconMoveTime = 0.1f;		//!< インターバル時間
	private int _iconCount;							//!< 計算するアイコンの数
	/// <summary>
	/// Number of leading icons that are currently spiralling. It starts at 1 and is raised towards
	/// _iconCount in IconSecondMove, so icon i starts only after icon i-1.
	/// </summary>
	private int _roundIconCount;					//!< 現在演算するアイコンの数
	private double _radius;							//!< 半径

	private float[] _angle;							//!< 角度
	private float _roundTime;						//!< 演算時間

	private float[] _calcScale;						//!< 計算用拡大率

	public enum Result								//!< 移動種別
	{
		None = 0,
		Do = 1,
		End = 2
	};

	public struct _IconInfo
	{
		public Vector3 pos;			// 位置
		public float targetAngle;	// 出発時の角度
		public Vector2 scaleMagni;	// 拡大率

		public float alpha;			// アルファ値
		public float angle;			// 角度

		public bool moveEnd;		// 移動終了フラグ
		public float radius;		// 半径
	};

	_IconInfo[] _tblIconPos;
	private Vector2[] _midPointPos;
	private Vector2 _iconMove = Vector2.zero;
	public float IconMoveTime{get{return _iconMoveTime;}}
	
	//-------------------------------------------------
	// 引数なしコンストラクタは非公開
	//-------------------------------------------------
	CombineAnimation()
	{
	}

	//-------------------------------------------------
	// コンストラクタの引数に演算数を渡し
	// アニメに必要な要素をセットアップ
	//-------------------------------------------------
	public CombineAnimation(int iconCount)
	{
		this._radius = 500;
		this._roundTime = 0.8f;
		this._roundIconCount = 1;
		_iconCount = iconCount;

		_tblIconPos = new _IconInfo[_iconCount];
		_midPointPos = new Vector2[_iconCount];
		_calcScale = new float[_iconCount];

		// Angular step between icons. targetAngle steps downward from -270, so with 4 icons the
		// angles are -270, -360, -450 and -540. The first icon sits at the top (0, 500) and the
		// next at the right (500, 0), going clockwise.
		float angle = 360.0f / _iconCount;

		for(int i=0;i<_iconCount;i++)
		{
			this._tblIconPos[i].targetAngle = -270.0f - angle * i;
			float cos = (float)System.Math.Cos(toRadian(_tblIconPos[i].targetAngle));
			float sin = (float)System.Math.Sin(toRadian(_tblIconPos[i].targetAngle));

			this._tblIconPos[i].pos.x = cos * (float)this._radius;
			this._tblIconPos[i].pos.y = sin * (float)this._radius;
			this._tblIconPos[i].pos.z = -(i*5);	//背面になるアイコンがモンスター全面に出ない様にずらす
			this._tblIconPos[i].scaleMagni.x = 1.0f;
			this._tblIconPos[i].scaleMagni.y = 1.0f;
			this._tblIconPos[i].alpha = 1.0f;
			this._tblIconPos[i].angle = this._tblIconPos[i].targetAngle;
			this._tblIconPos[i].moveEnd = false;
			this._tblIconPos[i].radius = (float)this._radius;
			this._calcScale[i] = 1.0f;
		}
	}

	//-------------------------------------------------
	// 開始
	// ※ここでは現在使われてない
	//-------------------------------------------------
	public void Start()
	{
	}

	//-------------------------------------------------
	// 一回目のアイコン中心点移動演算処理
	//-------------------------------------------------
	public void IconFirstMove(float rad)
	{

		// Keeps each icon's starting angle and only changes the ring radius; the midpoint is half
		// of the new position. The last rad passed in also becomes _radius, which sets how fast
		// IconSecondMove shrinks the radius.
		for(int i=0;i<_iconCount;i++)
		{
			float cos = (float)System.Math.Cos(toRadian(_tblIconPos[i].targetAngle));
			float sin = (float)System.Math.Sin(toRadian(_tblIconPos[i].targetAngle));
			
			this._tblIconPos[i].pos.x = cos * rad;
			this._tblIconPos[i].pos.y = sin * rad;
			this._midPointPos[i].x = this._tblIconPos[i].pos.x * 0.5f;
			this._midPointPos[i].y = this._tblIconPos[i].pos.y * 0.5f;
			this._tblIconPos[i].radius = rad;
			this._radius = rad;
		}
	}

	//-------------------------------------------------
	// 二回目の中心点回転移動演算処理
	//-------------------------------------------------
	public Result IconSecondMove(float deltaTime)
	{
		// The loop bound reads _roundIconCount live, so an icon started during this loop is also
		// moved in the same frame.
		for(int i=0;i<_roundIconCount;i++)
		{
			if (_tblIconPos[i].moveEnd)
				continue;
			
			// The position below uses the angle from before this frame's step, so each drawn
			// position lags the stored angle by one step.
			double rad = toRadian(_tblIconPos[i].angle);
			
			double cos = System.Math.Cos(rad);
			double sin = System.Math.Sin(rad);
			
			// Turns 360 degrees per _roundTime, which is 450 degrees per second with 0.8; the
			// angle decreases, so the motion is clockwise.
			this._tblIconPos[i].angle -= (360.0f / _roundTime) * deltaTime;
			
			this._calcScale[i] -= (1.0f / (_roundTime * 1.5f)) * deltaTime;
			
			// Radius and scale both fall to zero over _roundTime * 1.5 = 1.2 seconds. For example,
			// with _radius 225 the radius drops 187.5 per second and passes 20 after about 1.09
			// seconds.
			this._tblIconPos[i].radius -= ((float)_radius / (_roundTime * 1.5f)) * deltaTime;

			// Reaching 20 hides the icon and returns at once, so the remaining icons are not moved
			// this frame. End is reported only when every icon has started and the last one has
			// finished.
			if(this._tblIconPos[i].radius <= 20)
			{
				_tblIconPos[i].scaleMagni.x = 0;
				_tblIconPos[i].scaleMagni.y = 0;
				_tblIconPos[i].alpha = 0.0f;
				_tblIconPos[i].moveEnd = true;
				
				if(_roundIconCount >= _iconCount && _tblIconPos[_iconCount-1].moveEnd)
					return Result.End;
				return Result.Do;
				
				
      		}
			
			else
			{
				// The next icon starts once the newest started icon has turned 720 / _iconCount
				// degrees past its start, which is two ring steps. With 4 icons that is 180
				// degrees, about 0.4 seconds.
				if(_tblIconPos[_roundIconCount-1].angle < (_tblIconPos[_roundIconCount-1].targetAngle - (720.0f / _iconCount))
				   && _roundIconCount < _iconCount)
					_roundIconCount++;
				
				this._tblIconPos[i].pos.x = (float)(cos * _tblIconPos[i].radius);
				this._tblIconPos[i].pos.y = (float)(sin * _tblIconPos[i].radius);
				this._tblIconPos[i].pos.z = 0;
				
				float scale = _calcScale[i];
				if(scale > 1.0f)
					scale = 1.0f;
				
				this._tblIconPos[i].scaleMagni.x = scale;
				this._tblIconPos[i].scaleMagni.y = scale;
				_tblIconPos[i].alpha = scale;

			}
		}
		// None means no icon finished during this frame.
		return Result.None;
	}

	//-------------------------------------------------
	// アイコン中心点移動時の演算値を返す
	//-------------------------------------------------
	public Vector2 GetIconMovePos()
	{
		return _iconMove;
	}
  
	//-------------------------------------------------
	// エフェクト座標の演算値を返す
	//-------------------------------------------------
	public _IconInfo GetEffectPos(int index)
	{
		// Returns a copy of the struct, so changing the result does not affect the animation.
		return this._tblIconPos[index];
	}
  
	//-------------------------------------------------
	// ディグリーからラジアンに（内部用）
	//-------------------------------------------------
	protected double toRadian(float dgree){
		return dgree * System.Math.PI / 180;
	}
}
