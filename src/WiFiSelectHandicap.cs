/*
 * Lets a player pick a handicap from 0 to 4 by touching one of five star sprites, and draws the
 * stars lit up to the chosen one. postInitComponent collects each star's transform, collider and
 * sprite. UpdateHandicap, which WiFiPlayerListItem calls while the own row is waiting, follows one
 * touching finger and ray-casts it against the star colliders. The Handicap setter repaints the
 * stars whenever the value changes.
 */
using UnityEngine;

/// <summary>
/// WiFiメニュー シーン専用 ハンデ選択クラス
/// </summary>
public class WiFiSelectHandicap : InputProcess {
	protected const int MAX_HANDICAP = 5;
	protected const string SPR_HANDICAP_ON = "icon_guts_on";
	protected const string SPR_HANDICAP_OFF = "icon_guts_off";

	#region local class
	private struct HandicapObject {	// 少しでもデータ構成がわかりやすい様に下に移動
		public Transform transform;
		public Collider collider;
		public UISprite sprite;
	}
	/// <summary>
	/// One slot per star, indexed to match Sprite_star0 to Sprite_star4. Missing stars leave null
	/// members that later loops skip.
	/// </summary>
	private HandicapObject[] handicapObj = new HandicapObject[MAX_HANDICAP];
	#endregion

	#region Field
	/// <summary>
	/// -1 means no finger is being tracked.
	/// </summary>
	private int fingerId	= -1;
	private int handicap	= 0;
	#endregion

	#region Property
	public int Handicap {
		get {
			return handicap;
		}
		set {
			// Equal values return early, so the sprites are only rewritten on a change.
			if(value == handicap) {
				return;
			}
			handicap = value;
			// change sprite.
			for(int i = 0; i < MAX_HANDICAP; ++i) {
				if(null == handicapObj[i].sprite) {
					continue;
				}
				// Stars up to and including value are on. For example, value 2 lights stars 0, 1
				// and 2 and turns stars 3 and 4 off, while value 0 still lights one star.
				handicapObj[i].sprite.spriteName = ((i > value) ? SPR_HANDICAP_OFF : SPR_HANDICAP_ON);
			}
		}
	}
	#endregion

	//=========================================================================//
	// defaultから使用している関数
	//=========================================================================//
	#region InputProcess method
	protected override void postInitComponent() {
		// The component's own collider becomes the touch area.
		inputArea = collider;

		for( int i = 0; i < MAX_HANDICAP; ++i ) {
			Transform trs = cachedTrs.Find( string.Format( "Sprite_star{0}", i ) );
			if( null == trs ) {
				continue;
			}
			handicapObj[i].transform = trs;
			handicapObj[i].collider = trs.collider;
			handicapObj[i].sprite = trs.GetComponent<UISprite>();
		}
	}
	#endregion


	//=========================================================================//
	// 固有の関数
	//=========================================================================//
	#region InputProcess method

	public void UpdateHandicap()	{
		if(!enabled) 	{
			return;
		}
		//タッチ中の指が無いときはIDを-1にセット
		var _finger = 0 <= fingerId ? getFingerAtId( fingerId ) : getFingerAtFirst();
		if( null == _finger ) {
			fingerId = -1;
			return;
		}
		//指情報の更新
		fingerId = _finger.fingerId;
		// hit check
		int index = getHandicapIndex( _finger );
		// A touch that hits no star leaves the value unchanged.
		if(0 <= index) {
			Handicap = index;
		}
	}
	#endregion

	private int getHandicapIndex(InputProcess.FingerInfo finger) {
		for(int i = 0; i < MAX_HANDICAP; ++i) {
			// Stars are tested in index order, so if the ray hits several, the lowest index wins.
			Collider col = handicapObj[i].collider;
			if( null == col ) {
				continue;
			}
			RaycastHit	hit;
			if(false == col.Raycast(finger.ray, out hit, Mathf.Infinity)) {
				continue;
			}
			return i;
		}
		return -1;
	}
}
