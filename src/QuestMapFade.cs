/*
 * Fades this object's material alpha toward a target over time and hides the MeshRenderer once
 * alpha reaches zero. SetFade starts a fade by resetting the timer, and Update then steps the fade
 * each frame until the timer reaches the duration.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class QuestMapFade : InitializedObjectBase {

  public bool IsVisible {
    get {
      return this.renderer.enabled;
    }
    set {
      this.renderer.enabled = value;
    }
  }

  /// <summary>
  /// This is already true before any SetFade call, because both timers start at zero.
  /// </summary>
  public bool IsFadeEnd {
    get {
      return this.procTime >= this.fadeTime;
    }
  }

  public float NowAlpha {
    get {
      return this.color.a;
    }
  }

  public void SetRect(Rect rect) {

    this.transform.localPosition = new Vector3(rect.x, rect.y, 0.0f);
    this.transform.localScale = new Vector3(rect.width*0.5f, rect.height * 0.5f, 1.0f);
  
  }

  public void SetFade(float startAlpha, float targetAlpha, float duration) {
    this.procTime = 0.0f;
    this.fadeTime = duration;
    this.srcAlpha = startAlpha;
    this.dstAlpha = targetAlpha;
  }

  /// <summary>
  /// The fade starts from the current alpha, so a fade can be redirected part-way without a jump.
  /// </summary>
  public void SetFade(float targetAlpha, float duration) {
    this.SetFade(this.color.a, targetAlpha, duration);
  }

  protected override void InitializeObject() {

    // Reading renderer.material gives this object its own material instance, so changing its color
    // leaves other renderers alone.
    this.material = this.renderer.material;
    this.color.a = 0.0f;
  }
  
	// Update is called once per frame
	void Update () {
    if (this.procTime >= this.fadeTime) {
      return;
    }

    // Time runs at twice real speed, so SetFade(0, 1, 1.0) reaches alpha 1 after about 0.5
    // seconds. A zero duration returns above and never changes the color.
    this.procTime = Mathf.Min(this.procTime + Time.deltaTime*2.0f, this.fadeTime);
    this.color.a = Mathf.Lerp(this.srcAlpha, this.dstAlpha, this.procTime/this.fadeTime);
    this.material.color = this.color;

    this.renderer.enabled = this.color.a > 0.0f;

	}

  private void OnDestroy() {
    this.material = null;
  }

  private Material material;
  private float procTime;
  private float fadeTime;

  private float srcAlpha;
  private float dstAlpha;

  private Color color = Color.black;
}
