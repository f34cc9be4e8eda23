/*
 * Scrolls a localized text label upward with a TweenPosition tween. Awake localizes the label
 * first, so Play measures the translated text. SetOffsetY must run before Play, because Play reads
 * scrollTime and scrollDistance. IsEnd only becomes true when ScrollEnd is called.
 */
using UnityEngine;

public class PrologueRolling : MonoBehaviour
{	
	/// スクロール終了
	public bool IsEnd { get; set; }
	
	private float labelHeight;			//ラベルサイズ
	private TweenPosition tp;			//tween

	public float scrollTime = 20f;		//スクロール時間
	public float scrollDistance = 960f;	//移動距離
		
	//--------------------------------
	//ロカライズキー適用
	//--------------------------------
	private void Awake(){
		UILabel label = transform.Find("Text").GetComponent<UILabel>();
		UILocalize loca = label.GetComponent<UILocalize>();
		loca.Localize();		
	}

	//--------------------------------
	//Y方向のオフセット
	//--------------------------------
	public void SetOffsetY( float offsetY ){
		if( offsetY > 0 ){			//画面に対して小さい場合のみ実行
			// Stretches the time by the same ratio as the distance, so speed is unchanged.
			// Example: 20 s over 960 with offset 240 gives 25 s over 1200, which is 48 units per
			// second both times.
			scrollTime *= ( scrollDistance + offsetY ) / scrollDistance;
			scrollDistance += offsetY;
		}
	}

	
	//--------------------------------
	//スクロール終了
	//--------------------------------
	public void ScrollEnd(){
		IsEnd = true;
	}
	
	//--------------------------------
	//スクロール開始
	//--------------------------------
	public void Play(){
		UILabel label = transform.Find("Text").GetComponent<UILabel>();

		labelHeight = label.relativeSize.y * label.transform.localScale.y ;

		tp = label.GetComponent<TweenPosition>();
		tp.duration = scrollTime;
		// The target y is the label's scaled height plus half the distance, so the whole label
		// travels past.
		tp.to = new Vector3( tp.to.x, labelHeight + scrollDistance / 2, tp.to.z );
		tp.Play(true);
	}
	
	/////////////////////////////////////////////////////////
}
