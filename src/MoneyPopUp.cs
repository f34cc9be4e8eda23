/*
 * Shows a money amount label above a monster model. It maps the model's top position from the main
 * camera into centred screen coordinates, fades the label, coin and times widgets in and out over
 * the longest tween duration, and keeps the popup below the top of the inner screen. AwakePop must
 * run before Init, UpdatePop or Reposition, because it finds the child widgets and caches the
 * shared GUI manager and screen settings.
 */
using UnityEngine;

public class MoneyPopUp : MonoBehaviour {
	UnityEngine.Camera mainCamera;
	private MonsterModel model;
	private float duration;
	private float procTime;
	public bool IsComplete{
		// SetVisible(false) sets procTime to 1000, which marks the popup complete for any duration
		// below that.
		get{ return duration <= procTime; }
	}

	private TweenPosition[] tpList;
	private UILabel label;

	private Vector2 screenSize = Vector2.zero;

	private UIWidget[] widgetList;

	private float fadeRate = 5f;
	
	private bool isAwake;

	private float add_x;

	private UnityEngine.Transform objectTrs;

	private static GUIManager guiMng;
	private static ScreenSetting screenSetting;
	
	public void setFadeRate(float rate){
		this.fadeRate = rate;
	}

	public void AwakePop(UnityEngine.Camera cam, Vector2 vec2){
		AwakeTweener();
		AwakeTweenPos();
		mainCamera = cam;
		screenSize = vec2;
		label = this.transform.Find("object/number").GetComponent<UILabel>();
		label_default_width = label.transform.localScale.x * label.relativeSize.x;

		widgetList = new UIWidget[3];
		this.widgetList[0] = label;
		this.widgetList[1] = this.transform.Find("object/coin").GetComponent<UISprite>();
		this.widgetList[2] = this.transform.Find("object/times").GetComponent<UILabel>();

		if(null == guiMng) {
			guiMng = Singleton<GUIManager>.GetInstance();
		}
		if(null == screenSetting) {
			screenSetting = AccessInstance<Configure>.access().GetComponent<ScreenSetting>();
		}
		
		this.objectTrs = this.transform.Find("object");

		isAwake = true;
	}

	public void UpdatePop(){
		if(!isAwake){
			return;
		}

		if(IsComplete) {
			return;	
		}

		procTime += Time.deltaTime;

		Reposition();
	}

	public void Init(MonsterModel m, uint value){
		float temp_add = 0f;
		model = m;
		
		SetMoney(value);
		// Width at awake minus the width after the new text: 40 minus 60 gives -20. Only negative
		// results are kept, so wider text shifts the popup left and narrower text gives 0.
		temp_add = label_default_width - (label.transform.localScale.x * label.relativeSize.x);
		add_x = temp_add < 0 ? temp_add : 0;
		Reposition();
	}
	
	float label_default_width = 0f;
	
	public void Reposition(){
		Vector3 pos = mainCamera.WorldToViewportPoint(model.GetTopPosition());
		if(pos.z < 0){
			SetVisible(false);
		}
		// Viewport x from 0 to 1 becomes an offset from the centre; x 0.75 on an 800-wide screen
		// gives 600 - 400 = 200, plus add_x.
		pos.x *= screenSize.x;
		pos.x += add_x;
		pos.x -= screenSize.x / 2;
		
		// Viewport y is scaled into the battle field height above its bottom.
		pos.y = BattleQuest.battle_bottom_y + BattleQuest.battleField_y * pos.y;
		pos.z = 0;
		this.transform.localPosition = pos;
	}
	
	public void SetMoney(uint value){
		label.text = value.ToString();
	}
	
	private void AwakeTweener(){
		float duration_local = 0;
		UITweener[] uts = VersionUtility.GetComponentsInChildren<UITweener>(this);
		for(int i = 0; i < uts.Length; i++){
			if(duration_local < uts[i].duration){
				duration_local = uts[i].duration;
			}
		}
		// The longest tweener duration, or 0 when there are none, in which case LateUpdate skips
		// its fade.
		duration = duration_local;
	}
	
	private void AwakeTweenPos(){
		tpList = VersionUtility.GetComponentsInChildren<TweenPosition>(this);
	}
	
	public void SetVisible(bool flg){
		VersionUtility.SetActive(gameObject, flg);
		if(flg){
			procTime = 0f;
			foreach(TweenPosition tp in tpList){
				tp.Reset();
				tp.Play(true);
			}
		} 
		else
		{
			procTime = 1000f;
			foreach(TweenPosition tp in tpList) {
				tp.enabled = false;
			}
		}
	}

	void LateUpdate() {
		if(0f >= fadeRate || 0f >= this.duration || null == this.widgetList) {
			return;
		}

		float rate = Mathf.Clamp01(this.procTime / this.duration);
		float alpha;

		// Alpha rises over the first half and falls over the second. With fadeRate 5 it is full
		// from rate 0.2 to 0.8, and rate 0.1 gives 0.5.
		if(0.5f > rate) {
			alpha = Mathf.Min(rate * this.fadeRate, 1f);
		} else {
			alpha = Mathf.Min((1f - rate) * fadeRate, 1f); 
		}

		float maxHeight = 0;
		foreach(UIWidget widget in this.widgetList) {
			if(null == widget) {
				continue;
			}
			widget.alpha = alpha;

			if(maxHeight < widget.cachedTransform.localScale.y) {
				maxHeight = widget.cachedTransform.localScale.y;
			}
		}

		Camera cam = guiMng.UiMainCamera;
		if(null == cam || null == this.objectTrs || null == screenSetting) {
			return;
		}
		Vector3 origin = this.objectTrs.position;

		// Half of the inner screen height minus the tallest widget scale gives the highest allowed
		// point in UI camera space; the object is moved down only when it is above that point.
		Vector3 upVec = Vector3.up * (screenSetting.InnerScreenSize.y - maxHeight) * (1f / 2f);

		Vector3 upVecPos = cam.transform.TransformPoint(upVec);

		if(origin.y > upVecPos.y) {
			origin.y = upVecPos.y;
			this.objectTrs.position = origin;
		}
	}
}
