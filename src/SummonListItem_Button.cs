/*
 * Builds one button per gacha in a series that is in session at the current adjusted UTC time,
 * stacks the buttons downward from a start Y, and returns the height they use. Per-gacha state is
 * kept in a dictionary keyed by gacha id, and each button object is named with that id so a tap
 * can be mapped back to its entry. Create must run before UpdateContents, which cycles each
 * gacha's comment lines every DISP_CHANGE_SEC seconds by rewriting its label.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ObneRix;
using DateTime = System.DateTime;

public partial class SummonListItem_Button : ComponentBase
{
	/// <summary>
	/// Seconds each comment line stays shown before UpdateContents moves to the next.
	/// </summary>
	private const	float	DISP_CHANGE_SEC	= 2.0f;
	/// <summary>
	/// Marker placed in a comment list in place of text; setGachaComment swaps it for the remaining
	/// time each time it is shown, so the time is current on every redraw.
	/// </summary>
	private const	string	COMMENT_REMAIN_TIME	= "REMAIN_TIME";	// 残り時間用取得名
	
	/// <summary>
	/// Its result becomes the tap handler's result, so returning false reports the tap as not
	/// handled.
	/// </summary>
	public delegate bool	OnSelectGacha( GachaList.Info info );
	
	private OnSelectGacha	selectEvent;
	/// <summary>
	/// Keyed by gachaId; a later gacha with the same id replaces the earlier entry.
	/// </summary>
	private Dictionary<uint,CurrentGachaInfo>	gachaDic	= new Dictionary<uint,CurrentGachaInfo>();
	
	private class CurrentGachaInfo
	{
		public GachaList.Info	info;
		
		// 終了時間
		public DateTime	endDate;
		
		// 特殊設定パラメータ
		public string	exParam;
		
		// 更新用ラベル.
		public UILabel	label;
		
		// コメントリスト
		public List<string>	comments;
		/// <summary>
		/// Index into comments of the line shown now; stays below comments.Count because it wraps
		/// with a modulo.
		/// </summary>
		public int			dispCount;
		/// <summary>
		/// Seconds since the last switch; reset to zero on each switch.
		/// </summary>
		public float		dispTimer;
	}
	
	// 座標計算委譲.
	private delegate void	SetButtonDelegate( Gacha.Series series, int index, Vector3 size, float startPosY, Vector3 offsetPos, ref float height, ref Vector3 pos );
	
	// サイズ、表示位置算出.
	public float	Create( Gacha.Series series, OnSelectGacha callback, GameObject prefab, UIMessageRoot messRoot, float startPosY, ref Vector3 firstButtonSize )
	{
		// With no series, list or prefab, nothing is built and zero height is returned.
		if( series == null || series.gachaList == null || null == prefab ) return 0f;
		
		float	height	= 0f;
		
		SetButtonDelegate	setPos	= new SetButtonDelegate(setButtonPos_Vertical);
		
		Vector3	offsetPos	= Vector3.zero;

		selectEvent = callback;

		Vector3 scale = prefab.transform.localScale;


		// ここでは一覧から追加情報用のボタン生成・情報付加
		{
			// One "now" value is used for every session check, so all gachas are judged against
			// the same moment.
			DateTime	dateNow	= ObneRix.DateTime.AdjustUtcNow;
			DateTime    endDate;
			string      exParam;
			int	i = 0;
			foreach( GachaList.Info gachaInfo in series.gachaList )
			{
				if( null == gachaInfo ) continue;

				// Gachas outside their session get no button and no dictionary entry.
				if (!gachaInfo.IsInSession(ref dateNow, out endDate, out exParam))
				    continue;
				
				CurrentGachaInfo	gachaInfo2	= new CurrentGachaInfo();
				gachaInfo2.info			= gachaInfo;
				gachaInfo2.endDate		= endDate;
				gachaInfo2.exParam		= exParam;
				
				gachaDic[gachaInfo.gachaId]	= gachaInfo2;


				GameObject buttonObj	= Instantiate(prefab) as GameObject;
				// The click handler parses this name back into the id, so it must stay the plain
				// number.
				buttonObj.name	= gachaInfo.gachaId.ToString();
				
				setLayer( buttonObj, gameObject.layer );
				
				Transform button	= buttonObj.transform;
				// The prefab's scale is applied again after parenting so the button keeps the
				// prefab's scale.
				button.parent	= this.transform;
				button.localScale = scale;

				Vector3	buttonSize;
				Vector3	offsetSize;
				
				if( !initGachaButton( buttonObj, gachaInfo2, out buttonSize, out offsetSize ) )
				{
					continue;
				}
				
				// 最初のボタン情報を保持（ボタンメッセージがなくても一番先頭のボタンサイズを知るため）.
				if( i == 0 )
				{
					// i counts only buttons that initialised, so this is the size of the first one
					// actually placed.
					firstButtonSize	= buttonSize;
				}

				
				// 縦リスト配置は連続でZ軸合わせないからZはタイプ毎に決められんな.
				setPos( series, i, buttonSize, startPosY, offsetSize, ref height, ref offsetPos );
				button.localPosition	= offsetPos;
				
				++i;
			}
		}
		
		
		// ボタンをタップされた時のメッセージの受け取り設定（これはボタンメッセージがない時ＵＩ全体へのメッセージ処理になる（何が取られるか不定）なのでAll指定はしないこと）.
		UIMessageManager.BindButtonMessage<ImageButton>(
			messRoot						,	// メッセージルート.
			gameObject						,	// 登録用.
			buttonClickDelegate				,	// 登録用関数ポインタ.
			null							,	// viewMessage.
			null							,	// friendMessage.
			null							,	// oldMessage.
			0								);	// opt.
		
		// このオブジェクトの高さ返す.
		return height;
	}
	
	// 見た目の更新.
	public void UpdateContents( float dt )
	{
		// Entries with no comment list, or an empty one, keep their label untouched.
		foreach( CurrentGachaInfo gachaInfo in gachaDic.Values )
		{
			if( null == gachaInfo.comments ) continue;
			
			if( gachaInfo.comments.Count <= 0 ) continue;
			
			
			// 切り替え判定.
			gachaInfo.dispTimer += dt;
			
			// Leftover time past the limit is dropped, as the timer restarts at zero rather than
			// carrying over.
			if( gachaInfo.dispTimer < DISP_CHANGE_SEC ) continue;
			
			
			gachaInfo.dispTimer	= 0.0f;
			
			
			// 一つ進めて０で戻る.
			gachaInfo.dispCount	= ( gachaInfo.dispCount + 1 ) % gachaInfo.comments.Count;
			
			// 切り替えたので書き直す.
			setGachaComment( gachaInfo );
		}
	}
	

	/// <summary>
	/// The title text comes from SummonListItem and is written to the button's "string" label.
	/// </summary>
	private void setTitle( Transform button, GachaList.Info info, float adjustSize )
	{
		string	str	= SummonListItem.getGachaButtonTitle(info);

		setLabel( button, "string", str, adjustSize );
	}


	// 費用関連の表示（費用、無料、ポイント交換、ガチャチケットの日有効、クリスタル又はミノ、）.
	private void setPrice( Transform button, GachaList.Info info, float adjustSize )
	{
		UILabel	label	=	findObject<UILabel>( button, "price" );
		Transform	icon	= null;
		
		// The discounted cost, if any, replaces the list cost for every branch below.
		uint	useCost	= info.cost;
		Gacha.Ticket	ticket;
		
		string	priceStr	= string.Empty;
		
		// 割引設定は幾つもあるからこちらの方が見た目踏まえて簡単.
		if( info.isDiscount )
		{
			useCost	= (uint)info.discountCost;
		}

		// ボタン内のラベルいなかったら処理しない.
		if( null == label )
		{
			return;	
		}
		
		// A cost of zero shows the free text whatever the cost type.
		if( 0 >= useCost )
		{
			priceStr	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaFreeUnitFormatWithCost" );
		}
		else
		{
			// 0 shows a point price, 1 a crystal or mino price with the price icon, 2 the ticket's
			// name plus its unit text; any other type, or a missing ticket, leaves the text empty.
			switch( info.costType )
			{
			case 0:	priceStr	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaPointPriceWithCost" ), useCost );
				break;
			case 1:
				icon = findObject<Transform>(button, "gacha_rare/icon_price");
				priceStr	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaCrystalMinoPriceWithCost" ), useCost );
				break;
			case 2:
				ticket	= info.GetTicket();
				
				if( null != ticket )
				{
					string	priceUnitStr	= string.Format( ticket.UnitFormat, useCost );
					priceStr	= string.Format( "{0}{1}", ticket.Name, priceUnitStr );
				}
				break;
			default:priceStr	= string.Empty;
				break;
			}
		}
		
		label.text	= priceStr;

		Transform	transform		= label.transform;
		Vector3	pos	= transform.localPosition;
		float	lastLength	= 0.0f;
		float	iconSize	= 0.0f;

		// ラベルの長さ調べてposを半分にすると左端が出るから
		float textWidth			= ObneRix.Utility.GetTextWidthIn(label, out lastLength );

		if( icon != null)
		{
			iconSize = icon.localScale.x;
		}

		// Centres text plus icon together; with textWidth 100 and iconSize 20 the half width is
		// 60, the label goes to x -40 and the icon to x -60.
		lastLength = textWidth + iconSize;
		lastLength *= 0.5f;
		
		pos	= transform.localPosition;
		pos.x	= -( lastLength - iconSize);
		transform.localPosition	= pos;

		if( icon != null)
		{
			pos.x -= iconSize;
			icon.localPosition = pos;
		}
		
		// Width fitting only runs for a positive size; setGachaStepNum passes zero to the step
		// label to skip it.
		if( 0.0f < adjustSize )
		{
			// 横幅サイズを合わせる.
			ObneRix.Utility.AdjustTextWidth( label, adjustSize );
		}
	}
	
	// ガチャコメントを作る.
	private void	initGachaComment( CurrentGachaInfo cgi )
	{
		GachaList.Info	info	= cgi.info;
		
		// Comments are added in order: discount lines, stock, then remaining time; UpdateContents
		// shows them in that order.
		cgi.comments	= new List<string>();
		
		// 割引コメント
		{
			if( info.isDiscount )
			{
				if( info.isDiscount )
				{
					StringBuilder	builder	= new StringBuilder();

					// A reset count line is its own comment; the user count and the cost
					// comparison share one combined line.
					if( 0 < info.resetType )
					{
						cgi.comments.Add( string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithResetCount" ), info.discountCount ) );
					}
					
					// 回数制.
					if( 0 < info.discountUserCount )
					{
						builder.AppendFormat( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithUserDiscountCount" ), info.discountUserCount );
					}
					
					builder.AppendFormat( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithDiscountCostWithCost" ), info.GetCostWithUnit( false ), info.GetCostWithUnit( true ) );
					
					cgi.comments.Add( builder.ToString() );
				}
			}
		}

		// 在庫数
		{
			// A stock line appears only for a limited stock, showing the user's remaining count.
			if( 0 < info.stock )
			{
				string	str	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "salesSystemMessWithStock" ), info.userStockCount );
				
				cgi.comments.Add( str );
			}
		}

		// 残り時間
		{
			// ステップだと見辛いので.
			// default のDateTimeMaxの比べは置いておく.
			if( string.IsNullOrEmpty( info.stepGroup ) && cgi.endDate < DateTime.MaxValue )
			{
				cgi.comments.Add( COMMENT_REMAIN_TIME );
			}
		}
	}
	
	// 現在データを表示.
	private void	setGachaComment( CurrentGachaInfo cgi )
	{
		StringBuilder	builder		= new StringBuilder();
		GachaList.Info	info		= cgi.info;
		
		if( null != cgi.comments && 0 < cgi.comments.Count )
		{
			// Needs cgi.label already assigned; the current comment is wrapped in a colour tag and
			// followed by a newline so the sales comment sits on the next line.
			string	str		= cgi.comments[cgi.dispCount];

			builder.Append( "[FF8888]" );

			if( COMMENT_REMAIN_TIME == str )
			{
				str = CommonUtility.ConvertRemain( cgi.endDate );
			}
			builder.Append( str );
			builder.Append( "[FFFFFF]\n" );
		}
		
		if( !string.IsNullOrEmpty( info.salesComment ) ) builder.Append( info.salesComment );
		
		cgi.label.text	= builder.ToString();
	}
	
	// ガチャステップ番号の表示（複数あるステップの内のどれか）.
	private void	setGachaStepNum( Transform button, GachaList.Info info )
	{
		StringBuilder	builder		= new StringBuilder();
		
		// 黄色
		builder.Append( "[FFFF00]" );
		
		builder.AppendFormat( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "stepupGachaWithStepNum" ), info.stepNumber );

		setLabel( button, "step", builder.ToString(), 0.0f );
	}

	// 残り時間（終了時間かも知れない）.
	private void	setGachaCountDown( Transform button, GachaList.Info info )
	{
		UILabel	label			= findObject<UILabel>( button, "countdown" );
		string str              = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "summonTopWithLimitTimeOver");
		string dayFormat        = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "summonTopWithLimitTime");

		// Each call adds a new CountDownSummonTime to the label, which counts toward the gacha's
		// limitDate using the two texts.
		CountDownSummonTime	comp		= label.gameObject.AddComponent<CountDownSummonTime>();

		comp.Init(dayFormat, str, info.limitDate);
	}
	
	// 垂直配置.
	private void	setButtonPos_Vertical( Gacha.Series series, int index, Vector3 buttonSize, float startPosY, Vector3 offsetPos, ref float height, ref Vector3 pos )
	{
		// Buttons are anchored by their centre: with startPosY 0, height 100 and offset 10, the
		// first centre is y -50 and height becomes 110, the second centre is -160 and height 220.
		pos.x	= buttonSize.x * 0.5f;
		pos.y	= startPosY - height - buttonSize.y * 0.5f;
		
		// 正の値方向、開始位置を上限にして高さを加算.
		height += ( buttonSize.y + offsetPos.y );
	}
	
	private bool buttonClickDelegate( UIMessage instance, object param )
	{
		if( null == instance || null == selectEvent ) return false;
		
		// The tapped object is a child of the button root, whose name holds the gacha id.
		if( null == instance.transform.parent )	return false;
		
		uint	gachaId	= 0;
		
		if( !uint.TryParse( instance.transform.parent.name, out gachaId ) ) return false;
		
		CurrentGachaInfo	gachaInfo	= null;
		
		// Ids without an entry in gachaDic are ignored and reported as not handled.
		if( !gachaDic.TryGetValue( gachaId, out gachaInfo ) ) return false;
		
		
		// 選択処理のデリゲートコールバック.
		if( !selectEvent( gachaInfo.info ) ) return false;
		
		return true;
	}
}
