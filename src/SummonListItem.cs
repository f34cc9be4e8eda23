/*
 * Builds and drives one entry of a summon scroll list: a banner, a possession label, a block of
 * gacha buttons, and a rotating topic monster with an aura and a status panel. Setup must run
 * first to provide the shared button prefab, material and shader, and the initComponent override
 * then finds the item's child transforms. After that, BuildLayout or BuildLayoutSimple positions
 * everything for one Gacha.Series and returns the grown frame height. UpdateItem is called each
 * frame; it ticks the buttons and moves to the next topic monster once the current entry's
 * displaySec has passed. Frame, banner and info-button clicks go to the ISummonScrollView, and
 * static fields hold state shared by every item, including a model-load counter that triggers
 * asset unloading.
 */
using System;
using System.IO;
using UnityEngine;
using ObneRix;

public class SummonListItem : ComponentBase
{

	/// <summary>
	/// Number of model loads, counted across all items, after which dispTopicMonster resets the
	/// counter and asks ResourceManager to unload assets before the next load.
	/// </summary>
	private const int UNLOAD_EXEC_COUNT = 6;

	private ISummonScrollView				scrollView;

	private Gacha.Series						seriesInfo;

	private UISlicedSprite				frameSprite;

	private UILabel						possessionLabel;
	private UILabel						topMessageLabel;
	private UILabel						bottomMessageLabel;

	private Transform					uiRoot;
	private Transform					bannerRoot;
	private Transform					modelRoot;
	private Transform					statusRoot;
	private Transform					buttonRoot;
	private Transform					iButtonRoot;
	private Transform					monsterPos;
	private Transform					auraPos;

	/// <summary>
	/// Index into seriesInfo.gachaList whose topic group supplies topicMonsterList; BuildLayout
	/// sets it to -1, which initTopicMonster clamps to 0.
	/// </summary>
	private int							currentGacha				= 0;
	/// <summary>
	/// Index of the shown entry in topicMonsterList, or -1 when nothing is cycling; SetNextMonster,
	/// updateTopicMonster and onClick_MonsterChange do nothing while it is negative.
	/// </summary>
	private int							topicMonsterIndex			= -1;
	private GachaTopicMonsterData.Info[]	topicMonsterList			= null;
	private SummonTopicMonster			monsterModel				= null;
	private SummonTopicMonsterAura		monsterAura					= null;
	/// <summary>
	/// Seconds since the current monster appeared, compared against that entry's displaySec to
	/// decide when to advance.
	/// </summary>
	private float						dispMonsterDeltaTime		= 0;
	private float						animDeltaTime				= 0;

	private SummonListItem_Status		topicStatus					= null;
	private SummonListItem_Button		gachaButton					= null;

	/// <summary>
	/// Both start as the Background sprite's local scale in initComponent; the layout methods
	/// overwrite frameHeight with the grown height.
	/// </summary>
	private float						frameWidth					= 0;
	private float						frameHeight					= 0;

	/// <summary>
	/// Static, so loads from every list item count toward the same unload threshold.
	/// </summary>
	private static	int					loadModelCount				= 0;

	private static GameObject			buttonPrefab				= null;

	private static Material				drawAreaMat					= null;

	private static Shader				bannerShader				= null;

	/// <summary>
	/// Must run before layout: createButtons returns 0 without a prefab, and the layout methods
	/// then return 0. The material and shader are created only once, and later calls only replace
	/// the prefab.
	/// </summary>
	public static void Setup( GameObject prefab )
	{
		SummonListItem.buttonPrefab = prefab;

		if ( null == SummonListItem.drawAreaMat )
		{
			SummonListItem.drawAreaMat					= new Material( Shader.Find( "Mobile/solmelix/FillDepth_Far" ) );
		}

		if ( null == SummonListItem.bannerShader )
		{
			SummonListItem.bannerShader					= Shader.Find( "Mobile/solmelix/UI/Texture Transparent" );
		}
	}

	/// <summary>
	/// The material is destroyed because Setup created it with new Material, while the shader came
	/// from Shader.Find and is only dropped. Until Setup runs again, new items get no DrawArea
	/// material and a null banner shader.
	/// </summary>
	public static void Shutdown()
	{
		if ( null != SummonListItem.drawAreaMat )
		{
			UnityEngine.Object.Destroy( SummonListItem.drawAreaMat );
			SummonListItem.drawAreaMat = null;
		}

		SummonListItem.buttonPrefab = null;

		SummonListItem.bannerShader = null;
	}

	/// <summary>
	/// Localized text 800 for the gacha name wins, and only an empty result falls back to a format
	/// key picked by cost type. Any dischargeNumber other than 1 uses the "WithCount" key; for
	/// example, a ticket gacha drawing 10 formats gachaButtonDefaultWithCount with 10. Unknown cost
	/// types use an empty key.
	/// </summary>
	public static string getGachaButtonTitle( GachaList.Info info )
	{
		if ( null == info )
		{
			return string.Empty;
		}

		string	title;
		string	key;

		title		= LocalizedData.GetText( 800, info.name, true );
		switch ( info.costType )
		{
			case (int)GachaList.CostType.freePoint_e	:
				key			= ( 1 != info.dischargeNumber ) ? "gachaButtonDefaultWithCount" : "gachaButtonFreeDefault";
				break;

			case (int)GachaList.CostType.paidPoint_e	:
				key			= ( 1 != info.dischargeNumber ) ? "gachaButtonDefaultWithCount" : "gachaButtonPaidDefault";
				break;

			case (int)GachaList.CostType.gachaTicket_e	:
				key			= ( 1 != info.dischargeNumber ) ? "gachaButtonDefaultWithCount" : "gachaButtonTicketDefault";
				break;

			default :
				key			= string.Empty;
				break;
		}
		return ( string.IsNullOrEmpty( title ) )
				? string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, key ), info.dischargeNumber )
				: title;
	}

	public ISummonScrollView ScrollView
	{
		set { scrollView = value; }
	}

	public float FrameWidth
	{
		get { return frameWidth; }
	}

	public float FrameHeight
	{
		get { return frameHeight; }
	}

	/// <summary>
	/// Returns the new frame height, or 0 without changing frameHeight when no buttons were built.
	/// Example: frame scale y 400, banner 150, buttons 200 and bottom message 40 give 400 + 200 +
	/// 150 + 40 = 790.
	/// </summary>
	public float BuildLayout( Gacha.Series series, Texture2D banner, UIMessageRoot messRoot )
	{
		float				bottomHeight	= 0;
		float				offsetY			= 11;
		float				bottomMsgHeight	= 0;
		Vector3				btnSize			= Vector3.zero;


		seriesInfo		= series;

		// The initial 11 is always replaced here; offsetY becomes the banner height, or 0 without
		// a banner.
		offsetY			 = BuildLayoutBanner( banner, series.bannerFile, messRoot );


		// The result is ignored here, unlike in BuildLayoutSimple, so a visible possession label
		// adds no offset.
		SetCostLabel( series );

		if ( null != modelRoot )
		{
			offsetPosition( modelRoot, 0, -offsetY, 0 );
		}

		if ( null != buttonRoot )
		{
			offsetPosition( buttonRoot, 0, -offsetY, 0 );
		}

		if ( null != statusRoot )
		{
			offsetPosition( statusRoot, 0, -offsetY, 0 );
		}

		if ( null != possessionLabel )
		{
			offsetPosition( possessionLabel.transform, 0, -offsetY, 0 );
		}

		if ( null != bottomMessageLabel )
		{
			offsetPosition( bottomMessageLabel.transform, 0, -offsetY, 0 );
		}
		bottomHeight	= createButtons( series, messRoot, 0, out btnSize );
		if ( bottomHeight <= 0 )
		{
			return 0;
		}

		// The -1 is clamped to 0 by initTopicMonster, so cycling starts with the first gacha of
		// the series.
		currentGacha		= -1;
		if ( initTopicMonster() )
		{
			dispTopicMonster( topicMonsterList[topicMonsterIndex] );
		}

		if ( null != iButtonRoot )
		{
			VersionUtility.SetActive( iButtonRoot.gameObject, false );
		}

		if ( null != topMessageLabel )
		{
			topMessageLabel.text	= series.topMessage;
		}

		if ( null != bottomMessageLabel )
		{
			// The bottom message moves twice, first by the banner height and then by the button
			// height, which places it below the buttons.
			offsetPosition( bottomMessageLabel.transform, 0, -bottomHeight, 0 );
			bottomMessageLabel.text	= series.bottomMessage;

			// Scale times relativeSize gives the label's drawn height in local units, and that
			// height is added to the frame.
			bottomMsgHeight			= bottomMessageLabel.transform.localScale.y * bottomMessageLabel.relativeSize.y;
		}

		if ( null != frameSprite )
		{
			UnityEngine.Transform	trans;
			Vector3					vctBase;

			trans						= frameSprite.transform;
			vctBase						= trans.localScale;
			frameHeight					= vctBase.y + bottomHeight + offsetY + bottomMsgHeight;
			vctBase.y					= frameHeight;
			trans.localScale			= vctBase;
			// Registers with messRoot the UIMessage that initComponent added to the frame with the
			// monster-change click handler.
			UIMessage				mess	= frameSprite.gameObject.GetComponent<UIMessage>();
			if ( null != mess )
			{
				messRoot.AddMessage( mess );
			}
		}
		return frameHeight;
	}
	
	/// <summary>
	/// Compact variant: it starts no topic monster and hides the status panel, a shown possession
	/// label adds 32, buttons start at 286, and the info button opens details. This path uses
	/// statusRoot and iButtonRoot directly, so both children must exist. Example: banner 150 plus a
	/// label gives offsetY 182, then 182 − 286 = −104, so frameHeight is scale y + buttons − 104.
	/// </summary>
	public float BuildLayoutSimple( Gacha.Series series, Texture2D banner, UIMessageRoot messRoot )
	{
		float				bottomHeight	= 0;
		float				offsetY			= 11;
		Vector3				btnSize			= Vector3.zero;

		seriesInfo		= series;

		offsetY			 = BuildLayoutBanner( banner, series.bannerFile, messRoot );

		if ( SetCostLabel( series ) )
		{
			offsetY	+= 32;
		}

		if ( null != modelRoot )
		{
			offsetPosition( modelRoot, 0, -offsetY, 0 );
		}

		if ( null != buttonRoot )
		{
			offsetPosition( buttonRoot, 0, -offsetY, 0 );
		}

		if ( null != statusRoot )
		{
			offsetPosition( statusRoot, 0, -offsetY, 0 );
		}

		if ( null != possessionLabel )
		{
			// Moves the label by offsetY − 286; with offsetY 182 that is −(−104), so it moves up
			// by 104.
			offsetPosition( possessionLabel.transform, 0, -(offsetY - 286), 0 );
		}

		if ( null != bottomMessageLabel )
		{
			offsetPosition( bottomMessageLabel.transform, 0, -offsetY, 0 );
		}
		bottomHeight	= createButtons( series, messRoot, 286, out btnSize );
		if ( bottomHeight <= 0 )
		{
			return 0;
		}
		VersionUtility.SetActive( statusRoot.gameObject, false );
		// The 286 passed as the button start is taken back off before the frame height is summed.
		offsetY	-= 286;
		UIMessageManager.BindButtonMessage<ImageButton>( messRoot,iButtonRoot.gameObject, this.onClick_ShowDetail, null, null, null, 0);

		if ( null != topMessageLabel )
		{
			topMessageLabel.text	= series.topMessage;
		}

		if ( null != frameSprite )
		{
			UnityEngine.Transform	trans;
			Vector3					vctBase;

			trans						= frameSprite.transform;
			vctBase						= trans.localScale;
			frameHeight					= vctBase.y + bottomHeight + offsetY;
			vctBase.y					= frameHeight;
			trans.localScale			= vctBase;
			UIMessage mess = frameSprite.gameObject.GetComponent<UIMessage>();
			if ( null != mess )
			{
				messRoot.AddMessage( mess );
			}
		}
		return frameHeight;
	}
	
	/// <summary>
	/// Steps to the next entry of topicMonsterList; past the end it asks findNextTopicMonsterGroup
	/// for the next gacha with a list. Example: with 3 entries at index 2, the next index 3 wraps.
	/// </summary>
	public void SetNextMonster()
	{
		if ( null == seriesInfo || null == topicMonsterList )
		{
			return ;
		}

		if ( topicMonsterIndex < 0 )
		{
			return ;
		}

		int				checkTopicIndex		= topicMonsterIndex + 1;
		
		if ( checkTopicIndex >= topicMonsterList.Length )
		{
			checkTopicIndex					= 0;
			if ( !findNextTopicMonsterGroup() )
			{
				return;
			}
		}
		
		// After a wrap, this overwrites the index chosen by initTopicMonster with 0, so a new
		// group always starts at its first entry.
		topicMonsterIndex = checkTopicIndex;
		
		dispTopicMonster( topicMonsterList[topicMonsterIndex] );
	}
	
	public void UpdateItem( float dt )
	{
		updateGachaButton( dt );
		updateTopicMonster( dt );
	}

	/// <summary>
	/// Aura scale is size × 0.1 in x and y, so ortho size 5 gives 0.5; the monster itself is not
	/// scaled.
	/// </summary>
	public void SetOrthoSize( float size )
	{
		float			monsterTblSize	= size * 0.1f;
		Vector3			orthoVct;

		orthoVct.x						= monsterTblSize;
		orthoVct.y						= monsterTblSize;
		orthoVct.z						= 1.0f;
		if ( null != auraPos )
		{
			auraPos.localScale 			= orthoVct;
		}
	}

	/// <summary>
	/// Size comes from the transform's local scale; a null widget yields 0 × 0 and false.
	/// </summary>
	protected bool getSpriteSize( Component widget, out float width, out float height )
	{
		if ( null == widget )
		{
			width			= height	= 0;
			return false;
		}

		UnityEngine.Transform transform		= widget.transform;

		width			= transform.localScale.x;
		height			= transform.localScale.y;
		return true;
	}
	
	/// <summary>
	/// Returns the banner height, which offsets everything below it, or 0 without a texture, and
	/// registers the banner's click UIMessage with messRoot.
	/// </summary>
	protected float BuildLayoutBanner( Texture2D banner, string texName, UIMessageRoot messRoot )
	{
		float					bannerHeight			= 0;
		if ( null != banner )
		{
			bannerHeight = createBanner( banner, texName );
			if ( bannerHeight < 0 )
			{
				bannerHeight	= 0;
			}

			if ( null != this.bannerRoot )
			{
				UIMessage	mess	= bannerRoot.gameObject.GetComponentInChildren<UIMessage>();
				if ( null != mess )
				{
					messRoot.AddMessage( mess );
				}
			}
		}
		return bannerHeight;
	}
	
	/// <summary>
	/// Uses only the first gacha's cost type: free points show the user's balance and tickets show
	/// their stock. Paid points or unknown types leave the label unchanged and return false.
	/// </summary>
	protected bool SetCostLabel( Gacha.Series series )
	{
		bool				result		= false;
		
		if ( series.gachaList.Count > 0 )
		{
			GachaList.Info	info		= series.gachaList[0];
			string			costName	= null;
			string			costCount	= null;

			switch ( info.costType )
			{
				case (int)GachaList.CostType.freePoint_e	:
					costName	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "freePointName" );
					costCount	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "gachaPtUnitFormatWithCost" ), UserData.FreePoint );
					break;

				case (int)GachaList.CostType.paidPoint_e	:
					break;

				case (int)GachaList.CostType.gachaTicket_e	:
					Gacha.Ticket		result3		= info.GetTicket();
					if ( null != result3 )
					{
						costName	= result3.Name;
						costCount	= string.Format( result3.UnitFormat, result3.stockCount );
					}
					break;

				default :
					break;
			}

			if ( null != costName && null != costCount )
			{
				possessionLabel.text = string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.GachaMenuLib, "possessionWithNameWithCount" ), costName, costCount );

				ObneRix.Utility.AdjustTextWidth( possessionLabel, 320f );
				result		= true;
			}
		}

		return result;
	}

	/// <summary>
	/// Adds a child named texName under bannerRoot, sized to the texture, with a top-pivot
	/// UITexture, a collider and a click handler that opens the monster list. A texture wider than
	/// frameWidth is set to 606 wide with its height kept, so 700×150 on a 600 frame becomes
	/// 606×150. Returns the texture height.
	/// </summary>
	protected float createBanner( Texture2D texture, string texName )
	{
		GameObject		bannerObj;
		UnityEngine.Transform		trans;
		UITexture		secTex;
		Vector3			scale		= Vector3.one;
		float			x;
		float			y;

		if ( null == bannerRoot || null == texture )
		{
			return 0;
		}

		bannerObj		= createChildObject( texName, bannerRoot );
		trans			= bannerObj.transform;
		
		x			 	= texture.width;
		y			 	= texture.height;
		if ( x > frameWidth )
		{
			x			= 606f;
		}
		scale.x			= x;
		scale.y			= y;

		trans.localScale= scale;
		
		secTex	 				= bannerObj.AddComponent<UITexture>() as UITexture;
		secTex.shader			= SummonListItem.bannerShader;
		secTex.mainTexture		= texture;
		secTex.pivot			= UIWidget.Pivot.Top;
		
		BoxCollider		collider	= secTex.gameObject.AddComponent<BoxCollider>();
		// The default unit box centred at y −0.5 spans local 0 to −1, which after scaling covers
		// the texture hanging down from its top pivot.
		collider.center				= new Vector3( 0, -0.5f, 0 );

		UIMessage				mess	= secTex.gameObject.AddComponent<UIMessage>();
		mess.SetEventHandler(UIMessage.Event.OnClick, this.onClick_DrawMonsterList);

		return y;
	}

	/// <summary>
	/// Makes a new model object under monsterPos on each call; callers clear the old one through
	/// destroyMonster first. CallInitialize runs before MonsterId is assigned.
	/// </summary>
	protected SummonTopicMonster createMonster( uint monsterId )
	{
		if ( null == monsterPos )
		{
			Debug.Log( "monsterPos is null" );
			return null;
		}


		GameObject				obj			= createChildObject( "monster", monsterPos );
		SummonTopicMonster		cmp			= obj.AddComponent<SummonTopicMonster>();
		cmp.CallInitialize();

		cmp.MonsterId	 = monsterId;

		return cmp;
	}

	/// <summary>
	/// Called once from initComponent; later code only requests effects on this one aura.
	/// </summary>
	protected SummonTopicMonsterAura createAura()
	{
		if ( null == auraPos )
		{
			Debug.Log( "auraPos is null" );
			return null;
		}


		GameObject						obj			= createChildObject( "aura", auraPos );
		SummonTopicMonsterAura			cmp			= obj.AddComponent<SummonTopicMonsterAura>();
		cmp.CallInitialize();

		return cmp;
	}

	/// <summary>
	/// Adds a new SummonListItem_Button to buttonRoot on each call and returns the height that
	/// Create reports. Returns 0 when the series, list, buttonRoot or shared prefab is missing.
	/// </summary>
	protected float createButtons( Gacha.Series series, UIMessageRoot messRoot, float startPosY, out Vector3 firstButtonSize )
	{
		firstButtonSize		= Vector3.zero;

		if ( null == series || null == series.gachaList )
		{
			return 0;
		}

		if ( null == this.buttonRoot || null == SummonListItem.buttonPrefab )
		{
			return 0;
		}


		gachaButton							= this.buttonRoot.gameObject.AddComponent<SummonListItem_Button>();
		gachaButton.CallInitialize();
		float	result						= gachaButton.Create( series, onButtonEventHandler, SummonListItem.buttonPrefab, messRoot, startPosY, ref firstButtonSize );

		return result;
	}


	private bool onButtonEventHandler( GachaList.Info info )
	{
		if ( null == info || null == scrollView )
		{
			return false;
		}

		return scrollView.OnSelectGacha( info );
	}

	/// <summary>
	/// Frame click: acts only while a monster is cycling. It advances at once, which restarts the
	/// display timer inside dispTopicMonster, then plays the OK sound and notifies the scroll view.
	/// </summary>
	private bool onClick_MonsterChange( UIMessage instance, object param )
	{
		if ( null == instance || null == seriesInfo || null == topicMonsterList )
		{
			return false;
		}

		if ( currentGacha < 0 || topicMonsterIndex < 0 )
		{
			return false;
		}

		SetNextMonster();
		SoundManager.PlaySE( SoundManager.SEID.ok_e, 1f, 1f, 0f );

		if ( null != scrollView )
		{
			scrollView.OnInputEvent( UIMessage.Event.OnClick, this );
		}
		return	true;
	}

	/// <summary>
	/// Always reports the series' first gacha, whichever gacha's monster is currently shown.
	/// </summary>
	private bool onClick_DrawMonsterList( UIMessage instance, object param )
	{
		if ( null == instance || null == seriesInfo || null == seriesInfo.gachaList || seriesInfo.gachaList.Count <= 0 || null == scrollView )
		{
			return false;
		}

		return scrollView.OnSelectBanner( seriesInfo.gachaList[0] );
	}

	/// <summary>
	/// Bound to the info button only in BuildLayoutSimple.
	/// </summary>
	private bool onClick_ShowDetail( UIMessage instance, object param )
	{
		if ( null == instance || null == seriesInfo || null == seriesInfo.gachaList || seriesInfo.gachaList.Count <= 0 || null == scrollView )
		{
			return false;
		}

		return scrollView.OnSelectInformation( seriesInfo.gachaList[0] );
	}

	/// <summary>
	/// frameWidth and frameHeight are read here, so this must run before createBanner's width check
	/// and before either layout method. Any UIPanel on the item itself is removed.
	/// </summary>
	protected override void initComponent()
	{
		UIPanel panel = gameObject.GetComponent<UIPanel>();
		if ( panel != null ) Destroy( panel );

		frameSprite		= findObject<UISlicedSprite>( transform, "Background");
		getSpriteSize( frameSprite, out frameWidth, out frameHeight );

		if ( null != frameSprite )
		{
			UIMessage						mess	= frameSprite.gameObject.AddComponent<UIMessage>();
			mess.SetEventHandler( UIMessage.Event.OnClick, this.onClick_MonsterChange );
		}
		uiRoot			= findObject<Transform>( transform, "UIBase" );
		bannerRoot		= findObject<Transform>( transform, "UIBase/BannerBase" );
		statusRoot		= findObject<Transform>( transform, "UIBase/StatusBase" );
		if ( null != statusRoot )
		{
			topicStatus		= statusRoot.gameObject.AddComponent<SummonListItem_Status>();
			topicStatus.CallInitialize();
		}

		buttonRoot		= findObject<Transform>( transform, "UIBase/ButtonBase" );
		iButtonRoot		= findObject<Transform>( transform, "UIBase/iButtonBase" );

		modelRoot		= findObject<Transform>( transform, "ModelBase" );
		if ( null != modelRoot )
		{
			monsterPos		= modelRoot.Find( "MonsterPos" );
			auraPos			= modelRoot.Find( "AuraPos" );

			monsterAura		= createAura();


			// DrawArea gets the shared material from Setup only if that material exists.
			Transform	area	= modelRoot.Find( "DrawArea" );
			if ( null != area && null != SummonListItem.drawAreaMat )
			{
				Renderer	drawRender	= area.gameObject.renderer;
				drawRender.sharedMaterial 	= SummonListItem.drawAreaMat;
			}
		}
		// These labels are searched under uiRoot, not under the item root.
		possessionLabel		= findObject<UILabel>( uiRoot, "possession_point" );
		topMessageLabel		= findObject<UILabel>( uiRoot, "TopMessage" );
		bottomMessageLabel	= findObject<UILabel>( uiRoot, "BottomMessage" );
	}

	protected override void destroyComponent()
	{
	}

	/// <summary>
	/// The UI subtree's active state follows this component's enable state.
	/// </summary>
	private void OnEnable()
	{
		if ( null != uiRoot && !VersionUtility.IsActive( uiRoot.gameObject ) )
		{
			VersionUtility.SetActive( uiRoot.gameObject, true );
		}
	}

	private void OnDisable()
	{
		if ( null != uiRoot && VersionUtility.IsActive( uiRoot.gameObject ) )
		{
			VersionUtility.SetActive( uiRoot.gameObject, false );
		}
	}

	/// <summary>
	/// Tries each gacha after currentGacha in turn, wrapping, until initTopicMonster succeeds, for
	/// at most Count tries. From gacha 1 of 3 it checks 2, then 0, then 1, so a single-gacha series
	/// reloads its own list. When every try fails, topicMonsterIndex is left at -1 and cycling
	/// stops.
	/// </summary>
	private bool findNextTopicMonsterGroup()
	{
		if ( null == seriesInfo )
		{
			return false;
		}

		int			topicGroupCount	= seriesInfo.gachaList.Count;
		if ( topicGroupCount == 0 )
		{
			return false;
		}

		for ( int cnt = 0, max = topicGroupCount ; cnt < max ; cnt ++ )
		{
			currentGacha		= (currentGacha + 1) % topicGroupCount;
			if ( initTopicMonster() )
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Clamps currentGacha into range, so -1 becomes 0 and 5 becomes 2 with 3 gachas, then loads
	/// that gacha's topic list. It returns true for any non-null list, even an empty one, and
	/// resets both timers.
	/// </summary>
	private bool initTopicMonster()
	{
		topicMonsterIndex	= -1;

		if ( null == seriesInfo )
		{
			return false;
		}

		int					topicGroupCount	= seriesInfo.gachaList.Count;
		if ( 0 == topicGroupCount )
		{
			return false;
		}

		currentGacha			= Mathf.Clamp( currentGacha, 0, (topicGroupCount - 1) );

		GachaList.Info			gachaInfo			= seriesInfo.gachaList[currentGacha];
		topicMonsterList		= GachaTopicMonsterData.GetGachaTopicMonster( gachaInfo.topicGroup );

		if ( null == topicMonsterList )
		{
			return false;
		}
		
		
		if ( 0 < topicMonsterList.Length )
		{
			int				maxSortNum		= GachaTopicMonsterData.GetGachaTopicMonsterSortNum( gachaInfo.topicGroup, 0 );

			if ( 2 > maxSortNum )
			{
				topicMonsterIndex	= 0;
			}
			else
			{
				// Integer Random.Range excludes the upper bound, so a maxSortNum of 4 gives 0 to
				// 3.
				topicMonsterIndex	= UnityEngine.Random.Range( 0, maxSortNum );
			}
		}

		dispMonsterDeltaTime		= 0;
		animDeltaTime				= 0;

		setTopicMonsterLabelVisble( false );

		return true;
	}

	private void updateGachaButton( float dt )
	{
		if ( null == gachaButton )
		{
			return;
		}

		gachaButton.UpdateContents( dt );
	}

	private void updateTopicMonster( float dt )
	{
		if ( topicMonsterIndex < 0 )
		{
			return;
		}

		GachaTopicMonsterData.Info		topicInfo				= topicMonsterList[topicMonsterIndex];

		animDeltaTime	+= dt;
		// While a model exists, the counter wraps back to 0 once it reaches 3 seconds.
		if ( null != monsterModel && animDeltaTime >= 3.0f)
		{
			animDeltaTime				= 0;
		}

		dispMonsterDeltaTime	+= dt;
		float					dispSec				= (float)topicInfo.displaySec;
		// Example: displaySec 5 with 0.016-second frames advances after 313 frames.
		if ( dispMonsterDeltaTime < dispSec )
		{
			return;
		}
		SetNextMonster();
	}

	/// <summary>
	/// Always clears the previous model, aura and status first, so a null topic or unknown monster
	/// leaves the slot empty.
	/// </summary>
	private void dispTopicMonster( GachaTopicMonsterData.Info topicInfo )
	{
		destroyMonster();

		if ( null == topicInfo )
		{
			return;
		}

		MonsterData.Info		monsterInfo			= MonsterData.GetMonster( topicInfo.monsterId );
		if ( null == monsterInfo )
		{
			return;
		}
		// After six displays the count is 6; on the seventh display it resets and assets unload
		// before the model loads.
		if( SummonListItem.UNLOAD_EXEC_COUNT <= SummonListItem.loadModelCount )
		{
			SummonListItem.loadModelCount = 0;
			ResourceManager.GetInstance().UnloadAssets();
		}
		monsterModel					= createMonster( monsterInfo.monsterId );

		if ( null != monsterAura )
		{
			monsterAura.ReqAuraEffect( monsterInfo );
		}

		if ( null != topicStatus )
		{
			topicStatus.SetStatus( topicInfo );
		}

		setTopicMonsterCountLabel();

		dispMonsterDeltaTime	= 0;
		animDeltaTime			= 0;
		// The counter increments even when createMonster returned null.
		SummonListItem.loadModelCount++;
	}

	/// <summary>
	/// Adds to the current local position, so calling a layout method twice on one item moves its
	/// parts again.
	/// </summary>
	private void offsetPosition( UnityEngine.Transform trans, float xoffs, float yoffs, float zoffs )
	{
		Vector3		pos		= trans.localPosition;
		pos.x				+= xoffs;
		pos.y				+= yoffs;
		pos.z				+= zoffs;
		trans.localPosition	= pos;
	}

	private void setTopicMonsterCountLabel()
	{
	}

	private void setTopicMonsterLabelVisble( bool visble )
	{
	}

	/// <summary>
	/// Destroys only the model; the shared aura stays and is sent a null request, and the status
	/// panel is reset.
	/// </summary>
	private void destroyMonster()
	{
		if ( null != monsterModel )
		{
			UnityEngine.Object.Destroy( monsterModel.gameObject );
			monsterModel			= null;
		}

		if ( null != monsterAura )
		{
			monsterAura.ReqAuraEffect( null );
		}

		if ( null != topicStatus )
		{
			topicStatus.InitStatus();
		}
	}
}
