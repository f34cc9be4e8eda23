/*
 * Queues damage, recovery, text and coin popups as Buffer entries and starts each one on a pooled
 * label or coin object once its delay runs out. The Popup* methods only add to the queue. Each
 * computes a delay from the labels still running and the entries already queued at the same
 * target, so popups on one model or screen column are staggered rather than stacked. UpdateMng
 * must be called every frame: it advances and hides finished labels and coin objects, then
 * UpdateBuffer ages the queue and hands due entries to StartPopup. Init must run before anything
 * starts, because new labels are cloned from the child it finds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupLabelManager : MonoBehaviour
{
	private const int FIRST_CREATE = 8;

	/// <summary>
	/// One queued popup: how it is placed (mode), what it shows (type, values, msg), where it goes
	/// (a model or from/to) and how long it waits before starting, measured by timeElapsed against
	/// waitTime.
	/// </summary>
	private class Buffer
	{
		public PopupLabelManager.Mode mode;

		public PopupLabelManager.Type type;

		public ulong fValue;

		public ulong tValue;

		public MonsterModel mModel;

		/// <summary>
		/// When true, UpdateBuffer starts the entry on its next call, whatever its waitTime or the
		/// model's IsWait.
		/// </summary>
		public bool force;

		public Vector3 from = Vector3.zero;

		public Vector3 to = Vector3.zero;

		public string msg = string.Empty;

		public float timeElapsed;

		public float waitTime = 0.2f;

		public float scaleMagni = 1f;

		/// <summary>
		/// Every other constructor chains here, so each entry starts with timeElapsed 0 and
		/// waitTime 0.3, which replaces the 0.2 field initializer; callers that skip their wait
		/// calculation keep 0.3.
		/// </summary>
		public Buffer(PopupLabelManager.Mode mo, PopupLabelManager.Type t, ulong fv, ulong tv, MonsterModel mm, Vector3 fromVec3, Vector3 toVec3, string ms, bool b)
		{
			this.mode = mo;
			this.type = t;
			this.fValue = fv;
			this.tValue = tv;
			this.mModel = mm;
			this.from = fromVec3;
			this.to = toVec3;
			this.msg = ms;
			this.force = b;
			this.timeElapsed = 0f;
			this.waitTime = 0.3f;
		}

		/// <summary>
		/// Absolute-position form: it has no model, force is false, and only text popups later use
		/// the scale factor.
		/// </summary>
		public Buffer(PopupLabelManager.Mode mo, PopupLabelManager.Type t, ulong fv, ulong tv, Vector3 fromVec3, Vector3 toVec3, string ms, float magni = 1f) : this(mo, t, fv, tv, null, fromVec3, toVec3, ms, false)
		{
			this.scaleMagni = magni;
		}

		public Buffer(PopupLabelManager.Mode mo, PopupLabelManager.Type t, ulong fv, ulong tv, MonsterModel mm, string ms) : this(mo, t, fv, tv, mm, Vector3.zero, Vector3.zero, ms, false)
		{
		}

		public Buffer(PopupLabelManager.Mode mo, PopupLabelManager.Type t, ulong fv, ulong tv, MonsterModel mm, string ms, bool b) : this(mo, t, fv, tv, mm, Vector3.zero, Vector3.zero, ms, b)
		{
		}
	}

	/// <summary>
	/// StartPopup handles only relative_e and absolute_e, so a stop_e entry leaves the queue
	/// without showing anything.
	/// </summary>
	public enum Mode
	{
		stop_e,
		relative_e,
		absolute_e
	}

	public enum Type
	{
		stop_e,
		dNormal_e,
		dGood_e,
		dBad_e,
		recovery_e,
		text_e,
		object_e
	}

	/// <summary>
	/// Delay constants for relative popups: the base delay, the minimum delay while a label for the
	/// same model is still running, and the spacing added after each queued entry for it. The _ABS
	/// set below does the same for absolute popups grouped by x position.
	/// </summary>
	public const float WAIT_TIME = 0.2f;

	public const float WAIT_TIME_LABEL = 0.6f;

	public const float WAIT_TIME_BUFFER = 0.6f;

	public const float WAIT_TIME_ABS = 0f;

	public const float WAIT_TIME_LABEL_ABS = 0.1f;

	public const float WAIT_TIME_BUFFER_ABS = 0.4f;

	private Camera mainCamera;

	private Vector2 screenSize = Vector2.zero;

	private int designWidth = 640;

	private int designHeight = 960;

	private ResourceManager resMng;

	private GameObject sample;

	/// <summary>
	/// Screen-space start and end points. Hero and enemy differ in x by 440, far more than the
	/// 1-unit match in GetCalcWaitTimeByAbsolute, so their popups never delay each other.
	/// </summary>
	private readonly Vector3 HERO_POP_FROM = new Vector3(-220f, 360f, 40f);

	private readonly Vector3 HERO_POP_TO = new Vector3(-220f, 440f, 40f);

	private readonly Vector3 ENEMY_POP_FROM = new Vector3(220f, 360f, 40f);

	private readonly Vector3 ENEMY_POP_TO = new Vector3(220f, 440f, 40f);

	private readonly Vector3 CENTER_POP_FROM = new Vector3(0f, 440f, 40f);

	private readonly Vector3 CENTER_POP_TO = new Vector3(0f, 440f, 40f);

	/// <summary>
	/// Offset passed with every relative popup to place it above its model.
	/// </summary>
	private readonly Vector3 MODEL_POP_TO = new Vector3(0f, 6f, 0f);

	/// <summary>
	/// Pools: idle objects are reused, and the lists only grow; DestroyLabels is the only place
	/// that clears one.
	/// </summary>
	private List<PopupLabel2> labels = new List<PopupLabel2>();

	private List<PopupLabelManager.Buffer> buffer = new List<PopupLabelManager.Buffer>();

	private List<MoneyPopUp> money = new List<MoneyPopUp>();

	/// <summary>
	/// Local scale of sample, captured in Init and handed to every new label.
	/// </summary>
	private Vector3 defScale = Vector3.zero;

	/// <summary>
	/// Sample is looked up as a child named "Sample"; if it is missing, the .gameObject access
	/// throws a NullReferenceException. Camera, screen size and design size are stored only to pass
	/// on to new labels and coin objects.
	/// </summary>
	public void Init(Camera cam, Vector2 vec2, int dWidth, int dHeight)
	{
		this.sample = base.transform.Find("Sample").gameObject;
		this.resMng = Singleton<ResourceManager>.GetInstance();
		this.defScale = this.sample.transform.localScale;
		this.mainCamera = cam;
		this.screenSize = vec2;
		this.designWidth = dWidth;
		this.designHeight = dHeight;
	}

	/// <summary>
	/// Finished labels and coin objects are hidden but stay in their pools for reuse; the queue is
	/// processed last.
	/// </summary>
	public void UpdateMng()
	{
		foreach (PopupLabel2 current in this.labels)
		{
			current.UpdateLabel();
			if (current.IsComplete)
			{
				current.SetVisible(false);
			}
		}
		foreach (MoneyPopUp current2 in this.money)
		{
			current2.UpdatePop();
			if (current2.IsComplete)
			{
				current2.SetVisible(false);
			}
		}
		this.UpdateBuffer();
	}

	/// <summary>
	/// Adds a damage popup tied to a model. With waitFlag false, the entry keeps the constructor's
	/// 0.3-second wait instead of a delay computed from other popups on the same model.
	/// </summary>
	public void PopupDamage(ulong damage, ulong preDamage, MonsterModel model, string addMsg, bool waitFlag = true)
	{
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.relative_e, PopupLabelManager.Type.dNormal_e, damage, preDamage, model, addMsg);
		if (waitFlag)
		{
			buffer.waitTime = this.GetCalcWaitTimeByModel(model, WAIT_TIME, WAIT_TIME_LABEL, WAIT_TIME_BUFFER);
		}
		this.buffer.Add(buffer);
	}

	public void PopupRecovery(ulong recovery, MonsterModel model, string addmsg, bool waitFlag = true)
	{
		// Both values carry the recovery amount; StartRelative reads tValue.
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.relative_e, PopupLabelManager.Type.recovery_e, recovery, recovery, model, addmsg);
		if (waitFlag)
		{
			buffer.waitTime = this.GetCalcWaitTimeByModel(model, WAIT_TIME, WAIT_TIME_LABEL, WAIT_TIME_BUFFER);
		}
		this.buffer.Add(buffer);
	}

	public void PopupDamageAbsolute(ulong damage, Vector3 from, Vector3 to, string msg)
	{
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.absolute_e, PopupLabelManager.Type.dNormal_e, damage, damage, from, to, msg, 1f);
		// Absolute damage popups always take their delay from other absolute popups at the same x,
		// using the _ABS constants with no extra buffer count.
		buffer.waitTime = this.GetCalcWaitTimeByAbsolute(to, WAIT_TIME_ABS, WAIT_TIME_LABEL_ABS, WAIT_TIME_BUFFER_ABS, 0);
		this.buffer.Add(buffer);
	}

	public void PopupRecoveryAbsolute(ulong recovery, Vector3 from, Vector3 to, string msg)
	{
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.absolute_e, PopupLabelManager.Type.recovery_e, recovery, recovery, from, to, msg, 1f);
		buffer.waitTime = this.GetCalcWaitTimeByAbsolute(to, WAIT_TIME_ABS, WAIT_TIME_LABEL_ABS, WAIT_TIME_BUFFER_ABS, 0);
		this.buffer.Add(buffer);
	}

	public void PopupMoney(MonsterModel model, uint value)
	{
		// Coin popups are marked force, so they skip the wait and start on the next UpdateBuffer.
		// The uint value is widened to ulong here and narrowed back in StartRelative, so nothing
		// is lost.
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.relative_e, PopupLabelManager.Type.object_e, (ulong)value, (ulong)value, model, string.Empty, true);
		this.buffer.Add(buffer);
	}

	public void PopupText(string text, MonsterModel model, bool waitFlag = true)
	{
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.relative_e, PopupLabelManager.Type.text_e, 0uL, 0uL, model, text);
		if (waitFlag)
		{
			buffer.waitTime = this.GetCalcWaitTimeByModel(model, WAIT_TIME, WAIT_TIME_LABEL, WAIT_TIME_BUFFER);
		}
		this.buffer.Add(buffer);
	}

	/// <summary>
	/// waitABSMode selects the _ABS delay constants instead of the relative ones, and
	/// addWaitBufferCount adds that many buffer intervals on top. With the _ABS set, a count of 2
	/// and nothing else at that x, the delay is 0 + 2 × 0.4 = 0.8 seconds. With waitFlag false the
	/// entry keeps 0.3.
	/// </summary>
	public void PopupTextAbsolute(string text, Vector3 from, Vector3 to, bool waitFlag = true, bool waitABSMode = false, int addWaitBufferCount = 0, float scaleMagni = 1f)
	{
		PopupLabelManager.Buffer buffer = new PopupLabelManager.Buffer(PopupLabelManager.Mode.absolute_e, PopupLabelManager.Type.text_e, 0uL, 0uL, from, to, text, scaleMagni);
		if (waitFlag)
		{
			if (waitABSMode)
			{
				buffer.waitTime = this.GetCalcWaitTimeByAbsolute(to, WAIT_TIME_ABS, WAIT_TIME_LABEL_ABS, WAIT_TIME_BUFFER_ABS, addWaitBufferCount);
			}
			else
			{
				buffer.waitTime = this.GetCalcWaitTimeByAbsolute(to, WAIT_TIME, WAIT_TIME_LABEL, WAIT_TIME_BUFFER, addWaitBufferCount);
			}
		}
		this.buffer.Add(buffer);
	}

	/// <summary>
	/// Runs in two passes, both from the end of the list, so RemoveAt never shifts an entry that
	/// has not been visited yet.
	/// </summary>
	public void UpdateBuffer()
	{
		for (int i = this.buffer.Count - 1; i >= 0; i--)
		{
			// An entry whose model reports IsWait does not age, so its countdown pauses while the
			// model waits.
			if (this.buffer[i].mModel != null && this.buffer[i].mModel.IsWait)
			{
				continue;
			}
			this.buffer[i].timeElapsed += Time.deltaTime;
			if (this.buffer[i].waitTime <= this.buffer[i].timeElapsed)
			{
				this.StartPopup(this.buffer[i]);
				this.buffer.RemoveAt(i);
			}
		}
		// The second pass starts every remaining forced entry at once, including those the first
		// pass held back because their model reported IsWait.
		for (int j = this.buffer.Count - 1; j >= 0; j--)
		{
			if (this.buffer[j].force)
			{
				this.StartPopup(this.buffer[j]);
				this.buffer.RemoveAt(j);
			}
		}
	}

	/// <summary>
	/// Only hides labels. Queued entries and coin objects are untouched, so queued popups still
	/// start later.
	/// </summary>
	public void Cancel()
	{
		foreach (PopupLabel2 current in this.labels)
		{
			current.SetVisible(false);
		}
	}

	/// <summary>
	/// Leaves labels and sample null, so UpdateMng and any popup start must not run after this
	/// call.
	/// </summary>
	public void DestroyLabels()
	{
		if (this.labels.Count != 0)
		{
			for (int i = this.labels.Count - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(this.labels[i]);
			}
			this.labels.Clear();
		}
		this.sample = null;
		this.labels = null;
	}

	public void PopupHeroDamage(ulong damage, string addMessage = "")
	{
		this.PopupDamageAbsolute(damage, this.HERO_POP_FROM, this.HERO_POP_TO, addMessage);
	}

	public void PopupHeroRecovery(ulong recovery)
	{
		this.PopupRecoveryAbsolute(recovery, this.HERO_POP_FROM, this.HERO_POP_TO, string.Empty);
	}

	public void PopupHeroText(string text)
	{
		this.PopupTextAbsolute(text, this.HERO_POP_FROM, this.HERO_POP_TO, true, false, 0, 1f);
	}

	/// <summary>
	/// CENTER_POP_FROM and CENTER_POP_TO are equal, so adding the same offset keeps both endpoints
	/// equal.
	/// </summary>
	public void PopupCenterText(string text, Vector3 offset, bool waitABSMode, int addWaitBufferCount, float scaleMagni = 1f)
	{
		this.PopupTextAbsolute(text, this.CENTER_POP_FROM + offset, this.CENTER_POP_TO + offset, true, waitABSMode, addWaitBufferCount, scaleMagni);
	}

	public void PopupEnemyDamage(ulong damage, string addMessage = "")
	{
		this.PopupDamageAbsolute(damage, this.ENEMY_POP_FROM, this.ENEMY_POP_TO, addMessage);
	}

	public void PopupEnemyRecovery(ulong recovery)
	{
		this.PopupRecoveryAbsolute(recovery, this.ENEMY_POP_FROM, this.ENEMY_POP_TO, string.Empty);
	}

	/// <summary>
	/// Returns the first pooled label that reports IsStop and clones a new one from sample when
	/// none is idle, so the pool grows to the largest number of labels shown at once.
	/// </summary>
	private PopupLabel2 GetStopLabel()
	{
		if (this.labels.Count == 0)
		{
			return this.CreateLabel();
		}
		foreach (PopupLabel2 current in this.labels)
		{
			if (current.IsStop)
			{
				return current;
			}
		}
		return this.CreateLabel();
	}

	/// <summary>
	/// True if a running label or a queued entry belongs to a model with the same PostTag. It
	/// returns false for a null model or an empty label pool, even when matching entries are
	/// queued.
	/// </summary>
	private bool CheckUseModelLabel(MonsterModel mm)
	{
		if (this.labels.Count == 0 || mm == null)
		{
			return false;
		}
		foreach (PopupLabel2 current in this.labels)
		{
			if (!current.IsStop)
			{
				if (current.Model == null)
				{
					continue;
				}
				if (current.Model.PostTag == mm.PostTag)
				{
					return true;
				}
			}
		}
		foreach (PopupLabelManager.Buffer current2 in this.buffer)
		{
			if (current2.mModel == null)
			{
				continue;
			}
			if (current2.mModel.PostTag == mm.PostTag)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Delay for a new entry on model mm, matched by name. A running label on that model raises the
	/// delay to at least waitLabel, and each queued entry on it raises the delay to at least that
	/// entry's waitTime plus waitBuffer. With the defaults, a running label and queued entries
	/// waiting 0.2 and 0.8 give max(0.2, 0.6, 0.8, 1.4) = 1.4 seconds. A null model returns wait
	/// unchanged.
	/// </summary>
	private float GetCalcWaitTimeByModel(MonsterModel mm, float wait = WAIT_TIME, float waitLabel = WAIT_TIME_LABEL, float waitBuffer = WAIT_TIME_BUFFER)
	{
		if (mm == null)
		{
			return wait;
		}
		foreach (PopupLabel2 current in this.labels)
		{
			if (!current.IsStop)
			{
				if (current.Model == null)
				{
					continue;
				}
				if (current.Model.name.Equals(mm.name))
				{
					wait = Mathf.Max(wait, waitLabel);
					break;
				}
			}
		}
		foreach (PopupLabelManager.Buffer current2 in this.buffer)
		{
			if (current2.mModel == null)
			{
				continue;
			}
			if (current2.mModel.name.Equals(mm.name))
			{
				wait = Mathf.Max(wait, current2.waitTime + waitBuffer);
			}
		}
		return wait;
	}

	/// <summary>
	/// Same staggering for absolute popups. It matches running labels and queued entries in
	/// absolute mode whose end x is within 1 unit of to.x, ignoring y, then adds addWaitBufferCount
	/// more waitBuffer intervals. With the _ABS constants, a queued entry at the same x waiting 0.4
	/// gives max(0, 0.8) = 0.8, plus 0.4 for each extra count.
	/// </summary>
	private float GetCalcWaitTimeByAbsolute(Vector3 to, float wait = WAIT_TIME_ABS, float waitLabel = WAIT_TIME_LABEL_ABS, float waitBuffer = WAIT_TIME_BUFFER_ABS, int addWaitBufferCount = 0)
	{
		foreach (PopupLabel2 current in this.labels)
		{
			if (!current.IsStop)
			{
				if (current.mode != PopupLabelManager.Mode.absolute_e)
				{
					continue;
				}
				if (Mathf.Abs(current.ToPos.x - to.x) > 1f)
				{
					continue;
				}
				wait = Mathf.Max(wait, waitLabel);
				break;
			}
		}
		foreach (PopupLabelManager.Buffer current2 in this.buffer)
		{
			if (current2.mode != PopupLabelManager.Mode.absolute_e)
			{
				continue;
			}
			if (Mathf.Abs(current2.to.x - to.x) > 1f)
			{
				continue;
			}
			wait = Mathf.Max(wait, current2.waitTime + waitBuffer);
		}
		return wait + (float)addWaitBufferCount * waitBuffer;
	}

	/// <summary>
	/// Same pooling as GetStopLabel, except that a coin object counts as free once it reports
	/// IsComplete.
	/// </summary>
	private MoneyPopUp GetMoenyPop()
	{
		if (this.money.Count == 0)
		{
			return this.CreateMoneyPop();
		}
		foreach (MoneyPopUp current in this.money)
		{
			if (current.IsComplete)
			{
				return current;
			}
		}
		return this.CreateMoneyPop();
	}

	private PopupLabel2 CreateLabel()
	{
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(this.sample);
		PopupLabel2 component = gameObject.GetComponent<PopupLabel2>();
		component.transform.parent = base.transform;
		component.AwakeLabel(this.defScale, this.mainCamera, this.screenSize, this.designWidth, this.designHeight);
		this.labels.Add(component);
		return component;
	}

	/// <summary>
	/// Coin objects come from a prefab loaded through ResourceManager, not from sample. After
	/// parenting, every transform in the prefab is put on layer 8 and its scale is reset to one.
	/// </summary>
	private MoneyPopUp CreateMoneyPop()
	{
		GameObject gameObject = this.resMng.CreateObject("Prefabs/UI/Battle/", "GetCoin");
		MoneyPopUp component = gameObject.GetComponent<MoneyPopUp>();
		gameObject.transform.parent = base.transform.transform;
		Transform[] componentsInChildren = VersionUtility.GetComponentsInChildren<Transform>(gameObject);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Transform transform = componentsInChildren[i];
			transform.gameObject.layer = 8;
		}
		gameObject.transform.localScale = Vector3.one;
		component.AwakePop(this.mainCamera, this.screenSize);
		this.money.Add(component);
		return component;
	}

	private void StartPopup(PopupLabelManager.Buffer buf)
	{
		switch (buf.mode)
		{
		case PopupLabelManager.Mode.relative_e:
			this.StartRelative(buf);
			break;
		case PopupLabelManager.Mode.absolute_e:
			this.StartAbsolute(buf);
			break;
		}
	}

	/// <summary>
	/// Absolute popups support only damage, recovery and text; entries of any other type are
	/// dropped without showing.
	/// </summary>
	private void StartAbsolute(PopupLabelManager.Buffer buf)
	{
		switch (buf.type)
		{
		case PopupLabelManager.Type.dNormal_e:
			this.StartDamageAbsolute(buf.fValue, buf.from, buf.to, buf.msg);
			break;
		case PopupLabelManager.Type.recovery_e:
			this.StartRecoveryAbsolute(buf.fValue, buf.from, buf.to, buf.msg);
			break;
		case PopupLabelManager.Type.text_e:
			this.StartTextAbsolute(buf.msg, buf.from, buf.to, buf.scaleMagni);
			break;
		}
	}

	private void StartRecoveryAbsolute(ulong recovery, Vector3 from, Vector3 to, string msg)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.PopupRecoveryAbsolute(recovery, from, to, msg, 1f, 0.5f);
		stopLabel.SetVisible(true);
	}

	private void StartDamageAbsolute(ulong damage, Vector3 from, Vector3 to, string msg)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.PupupDamageAbsolute(damage, from, to, msg, 1f, 0.5f);
		stopLabel.SetVisible(true);
	}

	/// <summary>
	/// The scale factor is set on the label before its popup starts.
	/// </summary>
	private void StartTextAbsolute(string text, Vector3 from, Vector3 to, float scaleMagni = 1f)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.SetScaleMagni(scaleMagni);
		stopLabel.PopupTextAbsolute(text, from, to, 1.5f, 0.5f);
		stopLabel.SetVisible(true);
	}

	/// <summary>
	/// dGood_e and dBad_e share the normal damage popup; recovery passes tValue, and object_e goes
	/// to the coin pool instead of a label.
	/// </summary>
	private void StartRelative(PopupLabelManager.Buffer buf)
	{
		switch (buf.type)
		{
		case PopupLabelManager.Type.dNormal_e:
		case PopupLabelManager.Type.dGood_e:
		case PopupLabelManager.Type.dBad_e:
			this.StartDamageRelative(buf.fValue, buf.tValue, buf.mModel, buf.msg);
			break;
		case PopupLabelManager.Type.text_e:
			this.StartTextRelative(buf.msg, buf.mModel);
			break;
		case PopupLabelManager.Type.recovery_e:
			this.StartRecoveryRelative(buf.tValue, buf.mModel, buf.msg);
			break;
		case PopupLabelManager.Type.object_e:
			this.StartMoneyRelative(buf.mModel, (uint)buf.tValue);
			break;
		}
	}

	private void StartDamageRelative(ulong damage, ulong preDamage, MonsterModel model, string msg)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.PupupDamage(damage, preDamage, model, this.MODEL_POP_TO, msg, 0.5f, 0.8f);
		stopLabel.SetVisible(true);
	}

	private void StartTextRelative(string text, MonsterModel model)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.PupupText(text, model, this.MODEL_POP_TO, 1.5f, 0.5f);
		stopLabel.SetVisible(true);
	}

	private void StartRecoveryRelative(ulong recovery, MonsterModel model, string msg)
	{
		PopupLabel2 stopLabel = this.GetStopLabel();
		stopLabel.PupupRecovery(recovery, model, this.MODEL_POP_TO, msg, 0.5f, 0.8f);
		stopLabel.SetVisible(true);
	}

	/// <summary>
	/// Coin popups take an object from the MoneyPopUp pool and initialise it with the model and
	/// amount.
	/// </summary>
	private void StartMoneyRelative(MonsterModel model, uint value)
	{
		MoneyPopUp moenyPop = this.GetMoenyPop();
		moenyPop.Init(model, value);
		moenyPop.SetVisible(true);
	}
}
