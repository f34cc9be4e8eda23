/*
 * Builds the look of one summon button from its gacha info. It picks the point or rare skin by
 * cost type and measures the shown collider in this object's space. Title and price widths come
 * from that size. It then fills the rotating comment, the step count and the countdown, and
 * reports extra vertical space when the countdown stays visible.
 */
using UnityEngine;

public partial class SummonListItem_Button
{
	private const	string	BUTTON_POINT	= "gacha_point";	// ポイントガチャの見た目
	private const	string	BUTTON_RARE		= "gacha_rare";		// クリスタル・チケットガチャの見た目
	private const	float	TITLE_WIDTH_RATE	= 0.8f;			// ボタン幅に対するタイトル幅
	private const	float	PRICE_WIDTH_RATE	= 0.5f;			// ボタン幅に対する値段幅

	// ボタン一つ分の表示を作る. 大きさが分からない(当たり判定が無い)ボタンはfalse.
	private bool	initGachaButton( GameObject buttonObj, CurrentGachaInfo cgi, out Vector3 buttonSize, out Vector3 offsetSize )
	{
		buttonSize	= Vector3.zero;
		offsetSize	= Vector3.zero;

		Transform		button	= buttonObj.transform;
		GachaList.Info	info	= cgi.info;

		// 費用の種類で見た目を切り替える（ポイントは青、クリスタル・チケットはガチャ用）.
		bool	isRare	= ( 0 != info.costType );
		Transform	point	= button.Find( BUTTON_POINT );
		Transform	rare	= button.Find( BUTTON_RARE );
		if( null != point )	VersionUtility.SetActive( point.gameObject, !isRare );
		if( null != rare )	VersionUtility.SetActive( rare.gameObject, isRare );

		Transform	icon	= button.Find( BUTTON_RARE + "/icon_price" );
		// The price icon inside the rare skin shows only for cost type 1, so other non-zero cost
		// types use the rare skin without it.
		if( null != icon )	VersionUtility.SetActive( icon.gameObject, 1 == info.costType );

		// 大きさは表示中のボタンの当たり判定から.
		Transform	sizeRoot	= isRare ? rare : point;
		BoxCollider	box	= ( null != sizeRoot ) ? sizeRoot.GetComponent<BoxCollider>() : null;
		if( null == box )
		{
			// This is the fallback when the chosen skin is missing or carries no collider of its
			// own.
			box	= buttonObj.GetComponentInChildren<BoxCollider>();
		}
		if( null == box )
		{
			return false;
		}
		// 当たり判定の大きさを、このオブジェクト(ボタンの親)から見た大きさにする.
		buttonSize	= box.size;
		// Multiplies the local scales from the collider up to, but not including, this object. For
		// example, a size of 200 under scales 0.5 then 2 stays 200. If this object is not an
		// ancestor, the loop climbs to the root.
		for( Transform trs = box.transform; null != trs && trs != transform; trs = trs.parent )
		{
			buttonSize	= Vector3.Scale( buttonSize, trs.localScale );
		}

		setTitle( button, info, buttonSize.x * TITLE_WIDTH_RATE );
		setPrice( button, info, buttonSize.x * PRICE_WIDTH_RATE );

		// 切り替わるコメント（割引、在庫、残り時間）.
		cgi.label	= findObject<UILabel>( button, "comment" );
		cgi.dispCount	= 0;
		cgi.dispTimer	= 0.0f;
		if( null != cgi.label )
		{
			initGachaComment( cgi );
			setGachaComment( cgi );
		}
		else
		{
			cgi.comments	= null;
		}

		// ステップガチャは段数と次までの期限.
		UILabel	stepLabel	= findObject<UILabel>( button, "step" );
		if( !string.IsNullOrEmpty( info.stepGroup ) )
		{
			setGachaStepNum( button, info );
		}
		else if( null != stepLabel )
		{
			VersionUtility.SetActive( stepLabel.gameObject, false );
		}

		UILabel	countLabel	= findObject<UILabel>( button, "countdown" );
		if( null != countLabel )
		{
			if( null != info.limitDate )
			{
				setGachaCountDown( button, info );
			}
			else
			{
				VersionUtility.SetActive( countLabel.gameObject, false );
			}
			// 期限表示はボタンの下に出るので、その分を次のボタンとの間に空ける.
			if( countLabel.gameObject.activeSelf )
			{
				offsetSize.y	= countLabel.transform.localScale.y;
			}
		}

		return true;
	}
}
