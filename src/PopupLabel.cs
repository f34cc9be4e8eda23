/*
 * Animates one UILabel as a popup. After StartPopup it shows the target value with an optional
 * suffix, slides the label between two positions during COUNT_TIME, fades it in during ALPHA_TIME,
 * grows its scale until SCALE_TIME, and hides it after DISP_TIME. The owner must call PopupUpdate
 * every frame; the label's GameObject is shown and hidden through VersionUtility.
 */
using UnityEngine;

public class PopupLabel {

	private readonly Vector3 DEFUALT_LABEL_SCALE = new Vector3(29f, 29f ,0f);

	private const float DEFAULT_SCALER = 29f;
	private const float COUNT_TIME = 0.5f;
	private const float ALPHA_TIME = 0.5f;
	private const float SCALE_TIME = 0.8f;
	private const float DISP_TIME = 1.5f;

	private Color labelColor = Color.red;

	private float countTime = COUNT_TIME, procTime = 0;
	
	private UILabel label;
	private Transform trn;

	private Vector3 formVec3 = Vector3.zero;
	private Vector3 toVec3 = Vector3.zero;
	private uint toValue;

	private float progress = 0;
	private float toScale;

	private bool active;

	public Vector3 Position {
		get{ return trn.localPosition; }
		set{ trn.localPosition = value; }
	}
	public Vector3 Scale {
		get{ return trn.localScale; }
		set{ trn.localScale = value; }
	}
	public bool Active{
		get{ return active; }
	}

	public PopupLabel(UILabel _label, UILabel.Effect _effect, Color _effectColor){
		label = _label;
		label.effectStyle = _effect;
		label.effectColor = _effectColor;
		trn = label.transform;
	}

	bool isPause = false;

	string mAddMessage = string.Empty;

	public void PopupUpdate() {
		// procTime advances outside the pause check, and the hide after DISP_TIME is also outside
		// it.
		this.procTime += Time.deltaTime;
		if(!isPause) {
			if(active) {
				// At procTime 0.25, progress is 0.5, which puts the label halfway from formVec3 to
				// toVec3.
				if(this.procTime < countTime) {
					this.progress = Mathf.Min(this.procTime / countTime, 1);
					this.label.text = this.toValue.ToString();
					if(mAddMessage.Length > 0) {
						this.label.text += mAddMessage;
					}
					Position = new Vector3(Mathf.Lerp(this.formVec3.x, this.toVec3.x, this.progress),
					                       Mathf.Lerp(this.formVec3.y, this.toVec3.y, this.progress),
					                       Mathf.Lerp(this.formVec3.z, this.toVec3.z, this.progress));
					
				}
				else
				{
					this.label.text = this.toValue.ToString();
					if(mAddMessage.Length > 0) {
						this.label.text += mAddMessage;
					}
				}
				if(this.procTime < ALPHA_TIME)
				{
					this.progress = Mathf.Min(this.procTime / ALPHA_TIME, 1);
					labelColor.a = this.progress;
					this.label.color = labelColor;
				}
				else
				{
					labelColor.a = 1f;
					this.label.color = labelColor;
				}
				
				// Scale grows from 29 to 29 × toScale between 0.5 and 0.8 seconds; toScale 2 at
				// 0.65 seconds gives 43.5.
				if(this.countTime < this.procTime && this.procTime <= (SCALE_TIME))
				{
					this.progress = Mathf.Min((this.procTime - this.countTime) / (SCALE_TIME - this.countTime), 1);
					Scale = new Vector3(
						Mathf.Lerp(DEFAULT_SCALER, DEFAULT_SCALER * this.toScale, this.progress),
						Mathf.Lerp(DEFAULT_SCALER, DEFAULT_SCALER * this.toScale, this.progress),
						1);	
				}
			}

		}
		// After 1.5 seconds the label is hidden and marked inactive.
		if(DISP_TIME < this.procTime) {
			this.active = false;
			VersionUtility.SetActive(this.label.gameObject, false);
		}
	}
	
	public void StartPopup(uint _fromValue, uint _toValue, Vector3 _formVec3, Vector3 _toVec3, Color color, float _toScale) {
		StartPopup(_fromValue, _toValue, _formVec3, _toVec3, color, _toScale, string.Empty);
	}


	public void StartPopup(uint _fromValue, uint _toValue, Vector3 _formVec3, Vector3 _toVec3, Color color, float _toScale, string addMsg) {
		this.active = true;
		VersionUtility.SetActive(this.label.gameObject, true);
		// Each start resets the scale to 29, so a restarted popup grows again from the default
		// size.
		this.Scale = this.DEFUALT_LABEL_SCALE;
		this.toValue = _toValue;
		this.formVec3 = _formVec3;
		this.toVec3 = _toVec3;
		this.labelColor = color;
		this.label.color = this.labelColor;
		this.procTime = 0;
		this.progress = 0;
		this.toScale = _toScale;
		this.countTime = COUNT_TIME;		
		mAddMessage = addMsg;
	}
	public void Cancel() {
		this.active = false;
		VersionUtility.SetActive(this.label.gameObject, false);
	}
	
	public void DestroyPopup(){
		if( this.label != null ){
			GameObject.Destroy( this.label.gameObject );	
		}
	}
}
