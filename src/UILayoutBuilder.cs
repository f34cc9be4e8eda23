/*
 * Builds a UI panel from a flat list of part descriptions. buildUILayout creates a panel and an
 * offset object. It then walks the parts in order and asks the GUI manager singleton to create a
 * sprite, sliced sprite, button, label, text area or popup for each one, according to the part's
 * type property. Part classes hold plain position, depth and sprite data. Atlas choices are
 * indices into the atlas table passed with the list, and buttons and popups are given the receiver
 * object.
 */
using UnityEngine;

/// <summary>
/// UILayoutBuilder
/// パーツをデータベースで記述する時の構造クラス
/// XMLからもバイナリからも読み込みに利用できる。
/// </summary>
public class UILayoutBuilder
{
	/// <summary>
	/// パーツ配置一覧を渡して、crateBG, すべてのパーツを配置する。
	/// </summary>
	public GameObject buildUILayout( UIPartsItem[] partsItem, UIAtlas[] atlasTable, GameObject btnReceiver )
	{
		GUIManager gm = Singleton<GUIManager>.GetInstance();
		UIPanel panel = gm.CreatePanel("HomePanel", null);
		GameObject mainBGobj = panel.gameObject;
		mainBGobj.transform.localPosition = new Vector3(0, 0, 0.5f);

		//	パーツ配置用のオフセット
		// px<->dsp 変換用に 640x960 風に (640/2)*2f=640). 
		GameObject uiOffsetObj = gm.CreateObject( "uiOffset", mainBGobj );
		// Shifting by half of a 640 by 960 area moves the origin to that area's top-left corner;
		// together with the negated y in UIPartsItem.position, a part at x 100, y 50 lands at
		// (-220, 430) in panel space.
		uiOffsetObj.transform.localPosition = new Vector3( -320f, 480f, 0f );
		uiOffsetObj.transform.localScale 	= Vector3.one;

		// 順に配置します
		foreach( UIPartsItem pi in partsItem )
		{
			// Each case casts the part to the class whose type property returns that value, so the
			// property and the class must agree.
			switch( pi.type )
			{
			case UIPartsItem.Type.Sprite_e	:
				{
					UIPartsSprite st = pi as UIPartsSprite;
					// atlasIdx must be a valid index into atlasTable, otherwise the lookup throws.
					UISprite tmp_spr = gm.CreateSprite<UISprite>(pi.name, uiOffsetObj, atlasTable[ st.atlasIdx ],
																 st.spriteName, pi.position, UIWidget.Pivot.TopLeft );
					tmp_spr.depth = st.depth;
				}
				break;
			case UIPartsItem.Type.Sliced_e	:
				{
					UIPartsSliced st  = pi as UIPartsSliced;
					UISprite spr = gm.CreateSprite<UISlicedSprite>(pi.name, uiOffsetObj, atlasTable[ st.atlasIdx ],
																					st.spriteName, pi.position, UIWidget.Pivot.TopLeft );
					spr.depth = st.depth;
					// The sliced sprite's size comes from its scale, built from the part's width
					// and height.
					spr.transform.localScale = st.scale;
				}
				break;
			case UIPartsItem.Type.Button_e	:
				{
					UIPartsButton bt  = ( pi as UIPartsButton );
					GameObject buttonObj = gm.CreateButton( pi.name, uiOffsetObj, btnReceiver, bt.methodName, 
						                                    atlasTable[ bt.atlasIdx ],
															bt.sprNameNormal, bt.sprNamePress, string.Empty );
					// Depth is applied to the sprite on the child named Background rather than to
					// the button object itself.
					UISprite spr = buttonObj.transform.Find("Background").GetComponent<UISprite>();
					buttonObj.transform.localPosition = pi.position;
					spr.depth = pi.depth;
				}
				break;
			case UIPartsItem.Type.Text_e	:
				{
					UIPartsText txt = ( pi as UIPartsText );
					UILabel lbl = gm.CreateLabel( pi.name, uiOffsetObj, pi.position, string.Empty, UIWidget.Pivot.TopLeft );
					lbl.color = txt.textColor;
					lbl.text = txt.defaultText;
				}
				break;
			case UIPartsItem.Type.TextArea_e :
				{
					UIPartsTextArea ta = ( pi as UIPartsTextArea );
					//	空オブジェクト
					GameObject areaObj = gm.CreateObject(pi.name, uiOffsetObj);
					areaObj.transform.localPosition = pi.position;
					
					//	背景
					UISprite areaSpr = gm.CreateSprite<UISlicedSprite>( "Background", 
																		areaObj, 
																		atlasTable[ ta.atlasIdx ],
																		ta.spriteName, Vector3.zero, 
																		UIWidget.Pivot.TopLeft );
					areaSpr.depth = ta.depth;
					areaSpr.transform.localScale = ta.scale;
					
					//	文章
					UILabel lbl = gm.CreateLabel("Label", areaObj, Vector3.zero, string.Empty,
												 UIWidget.Pivot.TopLeft );
					lbl.color = ta.textColor;
					lbl.gameObject.transform.localPosition = new Vector3(4, -4, 0);
				}
				break;
			case UIPartsItem.Type.Popup_e :
				{
					//	ポップアップ（ボタン）
					UIPartsPopup pop = ( pi as UIPartsPopup );
					// The popup receives bgSprName for both of its last two sprite arguments.
					GameObject popupObj = gm.CreatePopup( pi.name, uiOffsetObj, btnReceiver, atlasTable[ pop.atlasIdx ],
														  pop.spriteName, pop.bgSprName, pop.bgSprName ); 
					popupObj.transform.localPosition = pi.position;
				}
				break;
			}
			
		}
		// The caller receives the panel's GameObject, not the offset object holding the parts.
		return mainBGobj;
	}
	

	/// <summary>
	/// 共通UIパーツ
	/// </summary>
	public abstract  class UIPartsItem
	{
		/// <summary>
		/// パーツクラス一種類一アイテム
		/// </summary>
		public enum Type
		{
			Sprite_e,
			Sliced_e,
			Button_e,
			Text_e,
			TextArea_e,
			Popup_e,
		}
		/// <summary>
		/// パーツ配置
		/// </summary>
		public string name;
		/// <summary>
		/// Coordinates in a top-left based space where y grows downward.
		/// </summary>
		public float x;
		public float y;
		public float z;
		/// <summary>
		/// Drawing depth for the part's sprite.
		/// </summary>
		public int depth;
		/// <summary>
		/// Each subclass returns its own constant; buildUILayout switches on this value to decide
		/// the cast and the widgets built.
		/// </summary>
		abstract public Type type { get;}
		
		public UIPartsItem( string _name,
		                    float  _x,
		                    float  _y,
		                    float  _z,
							int    _depth )
		{
			name = _name;
			x = _x;
			y = _y;
			z = _z;
			depth = _depth;
		}
		public Vector3 position
		{
			// y is negated because the layout grows downward while Unity's y axis points up; x 10,
			// y 20, z 0 becomes (10, -20, 0).
			get{ return new Vector3( x, -y, z ); } 
		}
	}
	/// <summary>
	/// UISprite 用
	/// </summary>
	public class UIPartsSprite: UIPartsItem
	{
		public int    atlasIdx;
		public string spriteName;
		
		public UIPartsSprite( string _name,
		                      float  _x,
		                      float  _y,
		                      float  _z,
							  int    _depth,
		                      int    _idx,
		                      string _spriteName )
			:base( _name, _x, _y, _z, _depth )
		{
			atlasIdx = _idx;
			spriteName = _spriteName;
		}
		override public UIPartsItem.Type type{ get{ return Type.Sprite_e;} }
	}
	/// <summary>
	/// UISlicedSprite 用
	/// </summary>
	public class UIPartsSliced: UIPartsSprite
	{
		/// <summary>
		/// Width and height become the x and y scale of the sliced sprite; z scale stays 1.
		/// </summary>
		public int w;
		public int h;
		
		public UIPartsSliced( string _name,
		                      float  _x,
		                      float  _y,
		                      float  _z,
							  int    _depth,
		                      int    _idx,
		                      string _spriteName,
		                      int    _w,
		                      int    _h )
			:base( _name, _x, _y, _z, _depth, _idx, _spriteName )
		{
			w = _w;
			h = _h;
		}
		/// <summary>
		/// Overrides the sprite value inherited from UIPartsSprite so the builder takes the sliced
		/// branch.
		/// </summary>
		override public UIPartsItem.Type type{ get{ return Type.Sliced_e;} }
		public Vector3 scale
		{
			get{ return new Vector3( (float)w,(float)h,1f ); } 
		}
	}
	/// <summary>
	/// UIButton 用
	/// </summary>
	public class UIPartsButton: UIPartsItem
	{
		public int atlasIdx;
		public string sprNameNormal;
		public string sprNamePress;
		/// <summary>
		/// Passed with the receiver object to CreateButton.
		/// </summary>
		public string methodName;
		
		public UIPartsButton( string _name,
		                      float  _x,
		                      float  _y,
		                      float  _z,
							  int    _depth,
		                      int    _idx,
		                      string _normalName,
		                      string _pressName,
		                      string _methodName )
			:base( _name, _x, _y, _z, _depth )
		{
			atlasIdx = _idx;
			sprNameNormal = _normalName;
			sprNamePress = _pressName;
			methodName = _methodName;
		}
		override public UIPartsItem.Type type{ get{ return Type.Button_e;} }
	}
	/// <summary>
	/// UILabel 用
	/// </summary>
	public class UIPartsText: UIPartsItem
	{
		public Color textColor;
		/// <summary>
		/// Set as the label's text at build time.
		/// </summary>
		public string defaultText;
		
		public UIPartsText( string _name,
		                    float  _x,
		                    float  _y,
		                    float  _z,
							int    _depth,
		                    Color  _color,
		                    string _text )
			:base( _name, _x, _y, _z, _depth )
		{
			textColor = _color;
			defaultText = _text;
		}
		override public UIPartsItem.Type type{ get{ return Type.Text_e;} }
	}
	/// <summary>
	/// UILabel 付き UISlicedSprite 用
	/// </summary>
	public class UIPartsTextArea: UIPartsSliced
	{
		/// <summary>
		/// Applied to the label inside the text area; the area is built with no initial text.
		/// </summary>
		public Color textColor;
		public UIPartsTextArea( string _name,
		                        float  _x,
		                        float  _y,
		                        float  _z,
								int    _depth,
		                        int    _idx,
		                        string _spriteName,
		                        int    _w,
		                        int    _h,
		                        Color  _color )
			:base( _name, _x, _y, _z, _depth, _idx, _spriteName, _w, _h )
		{
			textColor = _color;
		}
		/// <summary>
		/// Overrides the sliced value so text areas get a container, background and label.
		/// </summary>
		override public UIPartsItem.Type type{ get{ return Type.TextArea_e;} }
	}
	/// <summary>
	/// UIButton + UIlabel（埋め込みテスト）
	/// </summary>
	public class UIPartsPopup: UIPartsSprite
	{
		public string bgSprName;
		public UIPartsPopup( string _name,
		                     float  _x,
		                     float  _y,
		                     float  _z,
							 int    _depth,
		                     int    _idx,
		                     string _spriteName,
		                     string _bgSprName )
			:base( _name, _x, _y, _z, _depth, _idx, _spriteName )
		{
			bgSprName = _bgSprName;
		}
		/// <summary>
		/// Popups also derive from UIPartsSprite, so this override is what sends them to the popup
		/// branch.
		/// </summary>
		override public UIPartsItem.Type type{ get{ return Type.Popup_e;} }
	}
}
