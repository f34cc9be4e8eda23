/*
 * Shows one popup label over a battle scene: either a number that counts from one value to another
 * with an optional suffix, or a plain message. The label either follows a MonsterModel, projected
 * through the camera into the battle band, or slides between two fixed local positions. AwakeLabel
 * must run first to cache the UILabel, camera, screen sizes and scale tweens. Then one of the
 * Pupup/Popup methods arms it, UpdateLabel advances it each frame, and LateUpdate fades it using
 * the same progress fields. SetVisible(false) returns it to the stopped state so it can be reused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupLabel2 : MonoBehaviour
{
	public const int D_NORMAL = 1;
	public const int D_GOOD = 2;
	public const int D_BAD = 3;
	public const int RECoVERY = 4;
	public const int TEXT = 5;
	/// <summary>
	/// Key passed with 1300 to LocalizedData.GetText in SetDamageScale to fetch the damage-to-scale
	/// thresholds.
	/// </summary>
	protected const string DAMAGE_SCALE_KEY = "damage_scale";
	public PopupLabelManager.Mode mode;
	public PopupLabelManager.Type type;
	/// <summary>
	/// Seconds since Init; the three progress values below are all derived from it in
	/// UpdateProgress.
	/// </summary>
	public float timeElapsed;
	public float moveProgress;
	public float waitProgress;
	public float textProgress;
	private UILabel label;
	private MonsterModel target;
	/// <summary>
	/// Restored on Init and when hidden, so a reused label starts at its base scale.
	/// </summary>
	private Vector3 defScale = Vector3.one;
	private ulong fromValue;
	private ulong toValue;

	private string addMsg = string.Empty;
	private Vector3 fromVec3 = Vector3.zero;
	private Vector3 toVec3 = Vector3.zero;
	private float mTime;
	private float wTime;
	/// <summary>
	/// Any value other than 1 stops Init from replaying tweens and SetDamageScale from enlarging
	/// them.
	/// </summary>
	private float scaleMagni = 1.0f;
	private Vector2 screenSize = Vector2.zero;
	private Camera mainCamera;
	private int designHeight = 960;
	private int designWidth = 640;
	/// <summary>
	/// Multiplies alpha during fade. With 5, the fade-in completes at moveProgress 0.2. Zero or
	/// below leaves alpha untouched.
	/// </summary>
	private float fadeRate = 5f;

	//DamageLabelのtweenを高速化
	public UITweener[] tween;
	public TweenScale[] tweenScale;
	/// <summary>
	/// Keyed by each TweenScale's tweenGroup cast to Type. Init and SetDamageScale look up the
	/// current type here, so every type that is shown needs a matching group.
	/// </summary>
	public Dictionary<PopupLabelManager.Type, Vector3> fromScale;
	public Dictionary<PopupLabelManager.Type, Vector3> toScale;

	public bool IsStop { get { return mode == PopupLabelManager.Mode.stop_e; } }

	public bool IsMove { get { return moveProgress < 1f; } }

	/// <summary>
	/// Exact equality holds only after the clamp in UpdateProgress reaches 1, or when
	/// UpdateRelative forces it for an off-view target.
	/// </summary>
	public bool IsComplete { get { return waitProgress == 1.0f; } }

	public MonsterModel Model { get { return target; } }//戦闘結果で使用

	public void setFadeRate(float rate){
		fadeRate = rate;
	}

	public Vector3 ToPos { get { return toVec3; } }

	/// <summary>
	/// Must precede any popup call, since Init, UpdateText and CheckDisplay use the label, tweens
	/// and dictionaries set here.
	/// </summary>
	public void AwakeLabel(Vector3 scale, Camera cam, Vector2 vec2, int dWidth, int dHeight)
	{
		label = GetComponent<UILabel>();
		defScale = scale;
		transform.localScale = defScale;
		//pivot が六ける可能性があるので
		transform.localRotation = Quaternion.Euler (0, 0, 0);
		mainCamera = cam;
		screenSize = vec2;
		designWidth = dWidth;
		designHeight = dHeight;
		//DamageLabelのTweenを高速化
		tween = VersionUtility.GetComponentsInChildren<UITweener>(this);
		tweenScale = VersionUtility.GetComponentsInChildren<TweenScale>(this);
		fromScale = new Dictionary<PopupLabelManager.Type, Vector3> ();
		toScale = new Dictionary<PopupLabelManager.Type, Vector3> ();
		foreach (TweenScale ts in tweenScale) {
			// Dictionary.Add throws if two TweenScale components share a tweenGroup.
			fromScale.Add ((PopupLabelManager.Type)ts.tweenGroup, ts.from);
			toScale.Add ((PopupLabelManager.Type)ts.tweenGroup, ts.to);
		}
	}

	public void UpdateLabel()
	{
		switch (mode)
		{
		default:
		// Unknown modes fall through to stop, so the label stays frozen.
		case PopupLabelManager.Mode.stop_e:
		{
			return;
		}
		case PopupLabelManager.Mode.relative_e:
		{
			UpdateRelative();
		} break;
		case PopupLabelManager.Mode.absolute_e:
		{
			UpdateAbsolute();
		} break;
		}
	}

	public void PupupDamage(ulong damage, ulong preDamage, MonsterModel model, Vector3 to,
	                        string msg, float moveTime = 0.5f, float waitTime = 0.8f)
	{
		SetValue(preDamage, damage, Vector3.zero, to,  msg, moveTime, waitTime);
		target = model;
		mode = PopupLabelManager.Mode.relative_e;
		// Type must be set before SetDamageScale, which picks tweens by type.
		SetType(preDamage,damage);
		SetDamageScale (damage);
		Init();
	}

	public void PupupRecovery(ulong recevery, MonsterModel model, Vector3 to, string msg, float moveTime = 0.5f, float waitTime = 0.8f)
	{
		// Equal from and to values make the number static.
		SetValue (recevery, recevery, Vector3.zero, to, msg, moveTime, waitTime);
		target = model;
		mode = PopupLabelManager.Mode.relative_e;
		type = PopupLabelManager.Type.recovery_e;
		Init();
	}

	public void PupupDamageAbsolute(ulong damage, Vector3 from, Vector3 to, string msg, float moveTime = 1.0f, float waitTime = 0.5f)
	{
		SetValue(damage, damage, from, to, msg, moveTime, waitTime);
		target = null;
		mode = PopupLabelManager.Mode.absolute_e;
		type = PopupLabelManager.Type.dNormal_e;
		Init();
	}

	public void PopupRecoveryAbsolute (ulong recevery, Vector3 from, Vector3 to, string msg, float moveTime = 1.0f, float waitTime = 0.5f)
	{
		SetValue (recevery, recevery, from, to, msg, moveTime, waitTime);
		target = null;
		mode = PopupLabelManager.Mode.absolute_e;
		type = PopupLabelManager.Type.recovery_e;
		Init();
	}

	public void PupupText (string text, MonsterModel model, Vector3 to, float moveTime = 1.5f, float waitTime = 0.5f)
	{
		// Zero values are ignored because the text_e type makes UpdateText show only the message.
		SetValue (0ul, 0ul, Vector3.zero, to, text, moveTime, waitTime);
		target = model;
		mode = PopupLabelManager.Mode.relative_e;
		type = PopupLabelManager.Type.text_e;
		Init ();
	}

	public void PopupTextAbsolute (string text, Vector3 from, Vector3 to, float moveTime = 1.5f, float waitTime = 0.5f)
	{
		SetValue (0ul, 0ul, from, to, text, moveTime, waitTime);
		target = null;
		mode = PopupLabelManager.Mode.absolute_e;
		type = PopupLabelManager.Type.text_e;
		Init ();
		// Init skips tweens when scaleMagni is not 1, so this fixed scaled size is applied
		// instead.
		if (this.scaleMagni != 0f)
			this.label.transform.localScale = new Vector3 (this.defScale.x*this.scaleMagni, this.defScale.y*this.scaleMagni, this.defScale.z);
	}

	public void SetVisible(bool flg)
	{
		VersionUtility.SetActive(this.gameObject, flg);
		if (!flg)
		{
			foreach(UITweener tweenObj in tween)
			{
				tweenObj.enabled =false ;
			}
			this.scaleMagni = 1f;
			this.transform.localScale = defScale;

			//停止
			mode = PopupLabelManager.Mode.stop_e;
			type = PopupLabelManager.Type.stop_e;
		}
	}

	public void SetScaleMagni(float magni)
	{
		scaleMagni = magni;
	}

	//private
	private void Init()
	{
		timeElapsed = 0.0f;
		moveProgress = 0.0f;
		waitProgress = 0.0f;
		textProgress = 0.0f;

		transform.localScale = defScale;
		label.transform.localScale = defScale;
		// Resets every scale tween to the unscaled endpoints for the current type before playback.
		foreach (TweenScale ts in tweenScale){
			ts.from = this.fromScale [type];
			ts.to = this.toScale [type];
		}
		foreach (UITweener tweenObj in tween)
		{
			// Only tweens whose group equals the current type replay.
			if(tweenObj.tweenGroup == (int)type && this.scaleMagni == 1f )
			{
				tweenObj.Reset();
				tweenObj.Play(true);
			}

		}
	}

	private void SetValue(ulong fVal, ulong tVal, Vector3 fVec, Vector3 tVec, string msg, float moveTime, float waitTime)
	{
		fromValue = fVal;
		toValue = tVal;
		fromVec3 = fVec;
		toVec3 = tVec;
		addMsg = msg;
		mTime = moveTime;
		wTime = waitTime;
	}

	private void SetType(ulong fVal, ulong toVal)
	{
			// For example, 100 then 150 gives dGood_e, 150 then 100 gives dBad_e, and equal values
			// give dNormal_e.
			if (fVal < toVal)
			{
				type = PopupLabelManager.Type.dGood_e;

			}
			else if (fVal > toVal)
			{
				type = PopupLabelManager.Type.dBad_e;

			}
			else
			{
				type = PopupLabelManager.Type.dNormal_e;

			}
	}

	//damageの大きさを条件に何段階かで拡大するサイズをかける
	private void SetDamageScale(ulong damage)
	{
		string param = LocalizedData.GetText(1300, DAMAGE_SCALE_KEY, true);
		// Splits the localized string on '|' and '=' into key/value strings. Keys must parse as
		// ulong and values as float, or Parse throws.
		Dictionary<string, string> strParam = CommonUtility.decodeGeneralStrOptionParam(param, '|', '=');
		SortedList<ulong, float> damageMag = new SortedList<ulong, float>() ;
		foreach (KeyValuePair<string, string> pair in strParam) {
			ulong key = ulong.Parse(pair.Key);
			float magValue = float.Parse(pair.Value);
			damageMag.Add(key, magValue) ;
		}
		float mag = 1.0f;
		// Walks the thresholds in ascending order and keeps the value of the largest key strictly
		// below damage. With 100=1.2 and 1000=1.5, damage 500 gives 1.2, damage 100 stays 1.0, and
		// 1001 gives 1.5.
		foreach (KeyValuePair<ulong, float> pair in damageMag) {
			if (damage > pair.Key) {
				mag = pair.Value;
			} else {
				break;
			}
		}

		//x,y方向に対して、damageの大きさに大きくするための比較
		foreach (TweenScale ts in tweenScale) {
			ts.from =this.fromScale [type];
			ts.to = this.toScale [type];
			if (ts.tweenGroup == (int)type && this.scaleMagni == 1f)
			{
				// Bad damage enlarges the starting size, while the other types enlarge the final
				// size.
				if (type == PopupLabelManager.Type.dBad_e)
				{
					ts.from.x *= mag;
					ts.from.y *= mag;
				}
				else
				{
					ts.to.x *= mag;
					ts.to.y *= mag;
				}
			}
		}
	}

	private void UpdateProgress()
	{
		timeElapsed += Time.deltaTime;
		// With mTime 0.5 and wTime 0.8 at 0.9s: moveProgress 1, waitProgress 0.5, textProgress 1.
		moveProgress = Mathf.Min(timeElapsed / mTime, 1.0f);

		float time = Mathf.Max(timeElapsed - mTime, 0.0f);
		waitProgress = Mathf.Min(time / wTime, 1.0f);
		// The number finishes counting halfway through the wait.
		textProgress = Mathf.Min(time / (wTime / 2.0f), 1.0f);
	}

	private void UpdateRelative()
	{
		Vector3 pos;
		if(this.target != null)
		{
		// Offset grows linearly from the origin to toVec3 as the move progresses.
		Vector3 relPos = new Vector3(Mathf.Lerp(0f, toVec3.x, moveProgress), Mathf.Lerp(0f, toVec3.y, moveProgress), Mathf.Lerp(0f, toVec3.z, moveProgress));
		pos = target.GetTopTranslatePoint(relPos);


		pos = mainCamera.WorldToViewportPoint(pos);
		// Viewport x of 0 to 1 becomes pixels centred on zero: 0.5 maps to 0. Viewport y is mapped
		// into the battle field band above battle_bottom_y.
		pos.x *= screenSize.x;
		pos.x -= screenSize.x / 2.0f;
		pos.y = (BattleQuest.battle_bottom_y) + ((BattleQuest.battleField_y) * pos.y);
		pos.z = 0.0f;
		Vector3 cameraFront = mainCamera.transform.TransformDirection(Vector3.forward);
		Vector3 cameraToObject = mainCamera.transform.position - target.GetPosition();
		// cameraToObject points from the target toward the camera, so a target straight ahead
		// gives about 180 degrees.
		float cameraAngle = Vector3.Angle( cameraFront, cameraToObject );
		float angle = 180f - 40f;
			// Below 140 degrees the label ends immediately, without updating text or position.
			if (angle > cameraAngle)//視界から出たとき
			{

				waitProgress = 1f;
				return;
			}
		} else pos = transform.localPosition;
		UpdateProgress();
		UpdateText();
		transform.localPosition = pos;
		CheckDisplay();
	}

	private void UpdateAbsolute()
	{
		UpdateProgress();
		UpdateText();
		transform.localPosition = new Vector3(Mathf.Lerp(fromVec3.x, toVec3.x, moveProgress),
		                                      Mathf.Lerp(fromVec3.y, toVec3.y, moveProgress),
		                                      Mathf.Lerp(fromVec3.z, toVec3.z, moveProgress));
		CheckDisplay();
	}

	private void UpdateText()
	{
		if (type == PopupLabelManager.Type.text_e)
		{
			label.text = addMsg;
		}
		else
		{
			// Counts linearly in float: 100 to 150 at textProgress 0.5 shows 125.
			label.text = ((ulong)Mathf.Floor(Mathf.Lerp((float)fromValue, (float)toValue, textProgress))).ToString();
			if (addMsg.Length > 0)
			{
				label.text += addMsg;
			}
		}
	}

	void LateUpdate()
	{
		if ((null == label) || (0.0f >= fadeRate))
		{
			return;
		}

		float alpha;
		// While moving, waitProgress is 0, so alpha rises with moveProgress. Afterwards it falls,
		// and with fadeRate 5 it stays 1 until waitProgress reaches 0.8.
		if (0.0f >= waitProgress)//出現
		{
			//出現の消費時間はmoveProgress時間
			alpha = Mathf.Min(moveProgress * fadeRate, 1.0f);
		}
		else//消滅
		{
			alpha = Mathf.Min((1.0f - waitProgress) * fadeRate, 1.0f);
		}
		label.alpha = alpha;
	}

	private void CheckDisplay()
	{
		// Integer halves of the design size: 960 by 640 gives up 480, down 192, left -320, right
		// 320.
		float up = designHeight / 2;
		float down = up - 288f;
		float left = -(designWidth / 2);
		float right = designWidth / 2;

		float width, height, labelx, labely, labelleft, labelright, labelup, labeldown;

		width =label.relativeSize.x*label.transform.localScale.x;
		height =label.relativeSize.y*label.transform.localScale.y;
		labelx=this.transform.localPosition.x;
		labely=this.transform.localPosition.y;
		labelleft=labelx-(width/2f);
		labelright = labelx + (width/2f);
		labelup = labely - (height/2f);
		labeldown = labely + (height/2f);

		// labelup is the lower edge and labeldown the upper edge, so vertically the label moves
		// only when it lies wholly outside the band. It is then placed just inside.
		if (up < labelup) {
			this.transform.localPosition = new Vector3(this.transform.localPosition.x, up - (height/2f), this.transform.localPosition.z);
		} else if (labeldown < down) {
			this.transform.localPosition = new Vector3(this.transform.localPosition.x, down + (height/2f), this.transform.localPosition.z);
		}

		// Horizontally, any overhang snaps the label's edge onto the boundary.
		if (labelleft < left) {
			this.transform.localPosition = new Vector3( left + (width/2f),this.transform.localPosition.y, this.transform.localPosition.z);
		} else if (right < labelright) {
			this.transform.localPosition = new Vector3( right - (width/2f), this.transform.localPosition.y, this.transform.localPosition.z);
		}

	}
}
