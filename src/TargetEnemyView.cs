/*
 * Turns taps on the battle screen into enemy targeting. The hit test first tries a row of five
 * monster-model slots, then a row of HP-bar slots whose count comes from SetEnemyNum, and records
 * the matched enemy index and touch type. A click forwards both values to the battle scene, but
 * only while the main object allows skill input, and it reads what the hit test stored. The second
 * class maps taps in a vertical strip to one of five character icons.
 */
using UnityEngine;

//=================================================================================
/**
 * 敵ターゲット.
*/
//=================================================================================
public class TargetEnemyView : ClickableView {
	
	const	int			MAX_ENEMY_NUM = 5;
	public	const	int TOUCH_MONSTER_MODEL = 0;
	public	const	int TOUCH_HP_BAR = 1;

	int						mTouchEnemy;
	int						mTouchEnemyMax;
	int						mTouchType;
	ObnerixMain				mMain;
	
	//=================================================================================
	/**
	初期化.
	@param hold 収集個数のコンテナ
	@param obj 所属オブジェクト
	*/
	//=================================================================================
	public TargetEnemyView( ObnerixMain main, DRASANEX.ObnerixCore.TetriminoHold hold, GameObject obj ):base(main) {

		mMain = main;
		// -1 means no enemy is touched; a max of -1 keeps the HP-bar area disabled until
		// SetEnemyNum passes a positive count.
		mTouchEnemy = -1;
		mTouchEnemyMax = -1;
	}
	
	// メッセージハンドラ.
	public override bool	HandleMessage( int messageId, object pMessage ) {

		bool			ret = false;

		return ret;
	}
	
	/*--------------------------------------------------------------+
	 | Unity					                                    |
	 +--------------------------------------------------------------*/
	//=================================================================================
	/**
	更新.
	@param param	最新連鎖数.
	*/
	//=================================================================================
	public override void Update (int param) {

	}
	
	
	/*--------------------------------------------------------------+
	 | クラス関数                                                    |
	 +--------------------------------------------------------------*/
	//=====================================================================
	/**
	ヒットチェック
	@param x/y 調査座標
	@return true:ヒット false:ヒットせず
	*/
	//=====================================================================
	protected override bool	IsPointerHittingView(int x, int y) {

		Vector3		v3 = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y));
		Vector3		pos = ConvertWorldToBaseScreenPos(v3);
		
		// The assignment stores the result even on a miss, so a failed test resets the touched
		// enemy to -1.
		if( (mTouchEnemy = checkTouchEnemy( pos )) != -1 ) {
			return true;
		}
 
		return false;
	}

	/**
	クリック時の処理
	*/
	public override void			OnPointerClick() {

		if( mMain.CanUseSkillForInput() ) {

			mMain.sendBattleScene( ObnerixMain.PuzzleSendType.TargetEnemy_e, mTouchType, mTouchEnemy, 0, 0, 0 );
		}
	}

	public override void			OnPointerClickDown() {

		// 一時停止中は無視する.
		if( mMain.isPause && !mMain.isPauseCount ) {
		}
	}

	//=====================================================================
	int				checkTouchEnemy( Vector3 pos ) {
		
		int				result = -1;
		mTouchType = TOUCH_MONSTER_MODEL;
		
		//模型的な敵の押したエリアの判定
		result = checkArea( pos , 444 , 165 , 280 , 250 , MAX_ENEMY_NUM );
		
		// The model area spans x 304–584, y 40–290, and the HP-bar area spans x 360–640, y 70–320;
		// a point in the overlap resolves to a model slot because that area is checked first.
		if( result < 0 ) {
			//消すパネルの個数の判定
			mTouchType = TOUCH_HP_BAR;
			result = checkArea( pos , 500 , 195 , 280 , 250 , mTouchEnemyMax );
		}
		
		return result;
	}
	
	//=====================================================================
	int				checkArea( Vector3 pos , int x , int y , int w , int h , int max ) {
		
		int				result = -1;
		
		if( max > 0
		&&  ( pos.x >= ( x -w/2 ) && pos.x <= ( x+w/2 )  ) 
		&&  ( pos.y >= ( y-h/2 ) && pos.y <= ( y+h/2 )) ) {
			// Splits the area into max equal-width columns and reverses the index so the rightmost
			// column is 0. Example: model area, max 5, pos.x 400 gives hosei 96, haba 56, column
			// 1, and result 3.
			int				hosei = (int)pos.x - (x-w/2);
			int				haba = w/max;
			result  = ( int )( hosei/haba );
			//配列が左側から始まるため、クリックした位置と反転させて正しい値に変更する
			result = ( max -1 ) - result;
		}
		
		return result;
	}
	
	//=====================================================================
	/**
	敵の選択できる数
	*/
	//=====================================================================
	public void		SetEnemyNum( int num ) {
		
		mTouchEnemyMax = num;
	}

	public override bool		IsAllowPause() {

		return true;

	}
}


/**
 * WiFiキャラアイコングループView
 */
public class WiFiCharactorIconView : CharactorIconView
{
	private ObnerixMainWiFi	mMain;
	
	public WiFiCharactorIconView( ObnerixMainWiFi main, DRASANEX.ObnerixCore.TetriminoHold hold, GameObject obj )
		:base( main, hold, obj )
	{
		mMain = main;
	}
	
	public override void OnPointerClick()
	{
		mMain.ChangeWatchMode( mTouchIcon );
	}
	
	protected override int checkTouchIcon( Vector3 pos )
	{
		// Icons are 257 units tall, stacked upward from y 451 in a strip at x 0–110. Both edges
		// are inclusive, so a point on a boundary goes to the lower index. Example: y 800 falls in
		// 708–965, giving icon 1.
		int udY = 451;
		for ( int i = 0; i < 5; ++i )
		{
			if ( 0 <= pos.x && pos.x <= 110
			&&	 udY <= pos.y && pos.y <= udY + 256 + 1 )
			{
				return i;
			}
			udY += ( 256 + 1 );
		}
		return -1;
	}
}
