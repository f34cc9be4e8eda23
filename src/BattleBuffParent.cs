/*
 * Lays out buff icons for the hero side and the enemy side of a battle, reusing icon objects
 * through a pool. Awake finds the two parent nodes and a template icon, which it initializes and
 * hides; the template is cloned only when the pool is empty. The Set methods filter TeamCondition
 * entries into CreateIconParam lists, sort them by a key built from turn and entry index, and pass
 * them to createBuffIcons. That method reuses the side's existing icons, takes extra ones from the
 * pool, places them in rows and returns surplus icons to the pool. Turn updates, Clear and the
 * alpha effect then act on the two live lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleBuffParent : MonoBehaviour
{
	/// <summary>
	/// Values carried from one condition entry to BattleBuffIcon.Create; sortOrder decides where
	/// the icon appears in the row.
	/// </summary>
	public class CreateIconParam
	{ // begin class
		public int		turn;
		public int		icon;
		public bool		turnType;
		public long		sortOrder;
        public CreateIconParam(int turn, int icon, bool turnType, long sortOrder)
		{
			this.turn		= turn;
			this.icon		= icon;
			this.turnType	= turnType;
			this.sortOrder	= sortOrder;
        }
	} // end class
	
    private const	int		ICON_MAX				= 30;
    private const	float	ICON_WIDTH				= 32f;
    private const	float	ICON_HEIGHT				= 32f;
    private const	int		DEFAULT_MAX_ICON		= 8;
    private const	int		LINE_LIMIT_ICON			= 15;
    /// <summary>
    /// Row width limit; createBuffIcons starts a new row once the scaled x offset reaches it.
    /// </summary>
    private const	float	BUFF_AREA_WIDTH			= 264f;

	private	BattleBuffIcon		iconOriginal					= null;
    private	Transform			cachedTransform					= null;
    private	Transform			heroIconNode					= null;
    private	Transform			enemyIconNode					= null;
	private	List<BattleBuffIcon>	heroIcon					= new List<BattleBuffIcon>(ICON_MAX);
	private	List<BattleBuffIcon>	enemyIcon					= new List<BattleBuffIcon>(ICON_MAX);
	/// <summary>
	/// Inactive icons parked under this object; getIconObjectFromPool takes from the front and
	/// releaseIconObjectForPool appends.
	/// </summary>
	private	List<BattleBuffIcon>	iconObjectPool				= new List<BattleBuffIcon>( );
	
	private void Awake()
	{
        cachedTransform = transform;
        heroIconNode = cachedTransform.Find("Node_heroicon");
        enemyIconNode = cachedTransform.Find("Node_enemyicon");
        
        Transform iconObj = cachedTransform.Find("Obj_icon");
        // Stays null when no "Obj_icon" child exists; getIconObjectFromPool clones this template.
        iconOriginal = null == iconObj ? null : iconObj.GetComponent<BattleBuffIcon>();
        
        if (iconOriginal != null) {
            iconOriginal.CallInitialize();
            // The template itself is hidden so only its clones are ever shown.
            VersionUtility.SetActive(iconOriginal.gameObject, false);
        }
	}

	/// <summary>
	/// True when at least one icon in either list reports CheckInvalid; two empty lists give false.
	/// </summary>
	public bool CheckInvalid()
	{
		int heroInvalidNum = 0;
		int enemyInvalidNum = 0;
		heroIcon.ForEach(x => { if (x.CheckInvalid()) { heroInvalidNum++; } });
		enemyIcon.ForEach(x => { if (x.CheckInvalid()) { enemyInvalidNum++; } });
		if (heroInvalidNum == 0 && enemyInvalidNum == 0) 
		{
			return false;
		}
		return true;
	}
	
	protected long calcIconSortOrder( int turn, int index )
	{
		// While index stays below ICON_MAX, a higher turn always gives a larger key: turn 3, index
		// 5 gives 95, and turn 2, index 29 gives 89.
		return ((long)turn*(long)ICON_MAX + index);
	}
	
	protected int evalSort( long sortOrder1, long sortOrder2 )
	{
		// Reversed comparison, so List.Sort puts larger keys first and icons with more turns lead
		// the row.
		if( sortOrder1 > sortOrder2 )
		{
			return -1;
		}
		else if( sortOrder1 < sortOrder2 )
		{
			return 1;
		}
		return 0;
	}
	
	#region setting

	/// <summary>
	/// 味方側アイコン生成
	/// </summary>
	public void SetHeroIcon(TeamCondition condition)
	{ // begin method
		List<CreateIconParam> list		= new List<CreateIconParam>();
		int length						= condition.GetConditionLength();

		for ( int i = 0; i < length; i++ )
		{ // begin for
			TeamCondition.Condition			work	= condition.GetCondition( i );
			// Keeps entries with pazzleCondi, icon and turn all set; the turn shown and sorted on
			// is pazzleTurn.
			if( work.pazzleCondi <= 0 )	continue;
			if( work.icon == 0 )		continue;
			if( work.turn <= 0 )		continue;

			list.Add( new CreateIconParam( work.pazzleTurn, work.icon, work.turnType, calcIconSortOrder(work.pazzleTurn,i) ) );
		} // end for
		createHeroIcons( list );
	} // end method
			
	/// <summary>
	/// 味方側アイコン生成(プレイ中用)
	/// </summary>
	public void SetHeroIconByBattle(TeamCondition condition)
	{ // begin method
		List<CreateIconParam> 	list	= new List<CreateIconParam>();
		int length						= condition.GetConditionLength();

		for ( int i = 0; i < length; i++ )
		{ // begin for
			TeamCondition.Condition			work	= condition.GetCondition( i );
			// This play-time version shows and sorts on work.turn and does not look at
			// pazzleCondi.
			if( work.turn <= 0 )		continue;
			if( work.icon == 0 )		continue;		
			if( work.turn <= 0 )		continue;
			
			list.Add( new CreateIconParam( work.turn, work.icon, work.turnType, calcIconSortOrder(work.turn,i) ) );
		} // end for
		createHeroIcons( list );
	} // end method

	/// <summary>
	/// 敵側アイコン生成
	/// </summary>
	public void SetEnemyIcon(TeamCondition condition)
	{ // begin method
		List<CreateIconParam>	list		= new List<CreateIconParam>()	;
		int length							= condition.GetConditionLength();

		for ( int i = 0; i < length; i++ )
		{ // begin for
			TeamCondition.Condition work	= condition.GetCondition( i );
			if( work.pazzleCondi <= 0 )	continue;
			if( work.icon == 0 )		continue;
			if( work.turn <= 0 )		continue;

			list.Add( new CreateIconParam( work.pazzleTurn, work.icon, work.turnType, calcIconSortOrder(work.pazzleTurn,i) ) );
		} // end for
		createEnemyIcons( list );
	} // end method
	
	/// <summary>
	/// 敵側アイコン生成(プレイ中用)
	/// </summary>
	public void SetEnemyIconByBattle(TeamCondition condition)
	{ // begin method
		List<CreateIconParam>	list	= new List<CreateIconParam>();
		int length						= condition.GetConditionLength();
		
		for ( int i = 0; i < length; i++ )
		{ // begin for
			TeamCondition.Condition	work	= condition.GetCondition( i );
			// Unlike the hero play-time version, this one also requires pazzleCondi above zero,
			// while still showing work.turn.
			if( work.pazzleCondi <= 0 )	continue;
			if( work.icon == 0 )		continue;		
			if( work.turn <= 0 )		continue;
			
			list.Add( new CreateIconParam( work.turn, work.icon, work.turnType, calcIconSortOrder(work.turn,i) ) );
		} // end for
		createEnemyIcons( list );
	} // end method
			
	/// <summary>
	/// 味方ターン数描画
	/// </summary>
	public void SetHeroLabel(int num, int turn)
	{ // begin method
		// num indexes heroIcon in its sorted display order, not the condition index; a value
		// outside the list throws ArgumentOutOfRangeException.
		heroIcon[num].SetTurn( turn );
	} // end method

	/// <summary>
	/// 敵ターン数描画
	/// </summary>
	public void SetEnemyLabel(int num, int turn)
	{ // begin method
		enemyIcon[num].SetTurn( turn );
	} // end method

	#endregion
	
	#region update
	
	/// <summary>
	/// 味方・敵ターン数更新
	/// </summary>
	public void UpdateTurn(int addTurn, bool turnType)
	{ // begin method
		// Each of the addTurn passes calls UpdateTurn once on every icon of the matching turnType
		// on both sides; zero or a negative addTurn changes nothing.
		for( int j=0; j<addTurn; ++j )
		{
			foreach (BattleBuffIcon bbi in heroIcon)
			{ // begin foreach
				if (bbi.TurnType == turnType)
				{
					bbi.UpdateTurn();
				}
			} // end foreach
			foreach (BattleBuffIcon bbi in enemyIcon)
			{ // begin foreach
				if (bbi.TurnType == turnType)
				{
					bbi.UpdateTurn();
				}
			} // end foreach
		}
	} // end method
	
	/// <summary>
	/// 味方ターン数更新
	/// </summary>
	public void UpdateHeroTurn(int addTurn, bool turnType)
	{ // begin method
		for( int j=0; j<addTurn; ++j )
		{
			foreach ( BattleBuffIcon bbi in heroIcon )
			{ // begin foreach
				if( bbi.TurnType == turnType )
				{
					bbi.UpdateTurn( );
				}
			} // end foreach
		}
	} // end method

	/// <summary>
	/// 敵ターン数更新
	/// </summary>
	public void UpdateEnemyTurn(int addTurn, bool turnType)
	{ // begin method
		for( int j=0; j<addTurn; ++j )
		{
			foreach (BattleBuffIcon bbi in enemyIcon)
			{ // begin foreach
				if (bbi.TurnType == turnType)
				{
					bbi.UpdateTurn();
				}
			} // end foreach
		}
	} // end method

	#endregion
	
	#region clear

	public void Clear()
	{
		ClearHero();
		ClearEnemy( );
	}
    
	public void ClearHero()
	{
		// Icons go back to the pool before the list is emptied, so the next layout reuses them
		// instead of cloning.
		heroIcon.ForEach( bbi => releaseIconObjectForPool(bbi) );
        heroIcon.Clear();
	}
    
	public void ClearEnemy()
	{
		enemyIcon.ForEach( bbi => releaseIconObjectForPool(bbi) );
        enemyIcon.Clear();
	}
	
	public void PlayChangeTurnAlpha( )
	{
		heroIcon.ForEach( bbi=>bbi.PlayChangeTurnAlpha( ) );
		enemyIcon.ForEach( bbi=>bbi.PlayChangeTurnAlpha( ) );
	}
	
	#endregion
	
	#region create アイコン生成処理
	
	/// <summary>
	/// 味方側アイコン表示作成
	/// </summary>
	protected void createHeroIcons( List<CreateIconParam> list )
	{
		list.Sort( ( x, y ) => { return evalSort( x.sortOrder, y.sortOrder ); });
        // direction -1 runs hero icons in negative x from their node; the enemy side uses +1.
        createBuffIcons( list, heroIcon, heroIconNode, -1 );
	}

	protected void createEnemyIcons( List<CreateIconParam> list )
	{
		list.Sort( ( x, y ) => { return evalSort( x.sortOrder, y.sortOrder ); });
        createBuffIcons( list, enemyIcon, enemyIconNode, +1 );
	}
	
    /// <summary>
    /// アイコンオブジェクトをプールから持ってくる
    /// </summary>
    protected BattleBuffIcon getIconObjectFromPool(Transform parent)
    {
		BattleBuffIcon icon;
        // Clone only when the pool is empty; CallInitialize runs once per clone, and pooled icons
        // are reused without it.
        if (0 >= iconObjectPool.Count) {
            GameObject obj	= UnityEngine.Object.Instantiate(iconOriginal.gameObject) as GameObject;
		    icon			= null == obj ? null : obj.GetComponent<BattleBuffIcon>();
		    icon.CallInitialize( );
        }else {
		    icon = iconObjectPool[0];
		    iconObjectPool.RemoveAt( 0 );
        }
		VersionUtility.SetActive(icon.gameObject, true);

		if (null != parent && null != icon) {
		    Transform trs	= icon.transform;
		    // The local transform is reset so the localPosition set by createBuffIcons is measured
		    // from the node.
		    trs.parent		= parent;
		    trs.localPosition	= Vector3.zero;
		    trs.localRotation	= Quaternion.identity;
		    trs.localScale		= Vector3.one;
        }
        return icon;
    }

    /// <summary>
    /// アイコンオブジェクトをプールに戻す
    /// </summary>
    protected void releaseIconObjectForPool(BattleBuffIcon bbi)
    {
        if (null == bbi) return;

        // The icon is reset, reparented under this object and hidden before pooling; "released"
        // marks it in the hierarchy.
        bbi.SetTurn(BattleBuffIcon.INVALID);
        bbi.Refresh();
		bbi.name			= "released";
        bbi.CachedTrs.parent = cachedTransform;
        VersionUtility.SetActive(bbi.gameObject, false);
        iconObjectPool.Add( bbi );
    }
        
	/// <summary>
	/// アイコン生成
	/// </summary>
	protected void createBuffIcons( List<CreateIconParam> paramList, List<BattleBuffIcon> iconList, Transform parent, int direction )
	{ // begin method
		BattleBuffIcon		icon				= null;
		Vector3				heroPos				= Vector3.zero;
		int					cnt					= 0;
		float				heroPosX			= 0f;
		float				heroPosY			= 0f;
		// Half an icon width with the side's sign, added in the row-wrap test.
		float				linePosMinX			= ICON_WIDTH * 0.5f * direction;
        int                 currentIconCount    = iconList.Count;
        
        Vector3             nodeScale;
		// scaleRatio and nodeScale are derived from the number of icons; nodeScale is applied to
		// the parent node below.
		float				scaleRatio			= calcScaleRatio( paramList.Count, out nodeScale );
		
		if( null != parent )
		{ // begin if
			parent.localScale	= nodeScale;
		} // end if
		
		// Starting offset grows as the scale shrinks: scaleRatio 0.75 gives ceil(0.25 * 32 * -1) =
		// -8, so y is -8 and x is +8 for the hero side or -8 for the enemy side; a ratio of 1 or
		// more gives 0.
		heroPosY	= Mathf.Ceil(Mathf.Clamp01( 1.0f - scaleRatio ) * ICON_WIDTH * -1.0f);
		heroPosX	= heroPosY * direction;
		
		heroPos.x	= heroPosX;
		heroPos.y	= heroPosY;
		
		foreach ( CreateIconParam work in paramList )
		{ // begin foreach
			// Icons already on this side are overwritten in order; only positions beyond them need
			// a pool icon.
			if( cnt < currentIconCount ) {
                 icon    = iconList[cnt];
            }else {
			    icon    = getIconObjectFromPool( parent );
                iconList.Add(icon);
            }
			if( null == icon )								continue;

			icon.name									= string.Format( "buff{0}", cnt );
			icon.Create( work.turn, work.icon, work.turnType );
			icon.CachedTrs.localPosition				= heroPos;

			// Each icon is 33 units after the last. With scaleRatio 1 and start x 0, after k icons
			// the test reads 33k + 16 >= 264, first true at k = 8, so rows hold 8 icons and the
			// next row starts 32 higher in y.
			heroPos.x	+= ( ICON_WIDTH + 1 ) * direction;

            if( BUFF_AREA_WIDTH <= Mathf.Abs( (heroPos.x + linePosMinX) * scaleRatio ) )
            {
				heroPos.x = heroPosX;
				heroPos.y += ICON_WIDTH;
            }
			cnt++;
		} // end foreach

        // Icons left over from a longer earlier layout are released from the back: 10 existing and
        // 6 params release indices 9 down to 6.
        for( int i=iconList.Count-1; i >= cnt; i-- ) {
            releaseIconObjectForPool(iconList[i]);
            iconList.RemoveAt(i);
        }
	} // end method
	
	#endregion

    /// <summary>
    /// Logs each side's heading, then every icon on that side through its own DebugShow.
    /// </summary>
    private void DebugShow( ) {
        Debug.Log( "Hero Icon" );
        foreach ( BattleBuffIcon bbi in heroIcon )
        { // begin foreach
            bbi.DebugShow();
        } // end foreach
        Debug.Log( "Enemy Icon" );
        foreach ( BattleBuffIcon bbi in enemyIcon )
        { // begin foreach
            bbi.DebugShow();
        } // end foreach
    }
}
