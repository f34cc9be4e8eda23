/*
 * Shows one shop product as a list row. AwakeItem finds the labels and sprites by child name and
 * sets up the collider and the tap handler. InitProductInfo then writes the name and price text,
 * adds purchase-limit or reset-time text, and for sales stretches an outline sprite to the width
 * of the standard price. UpdateItem checks the product end date on each update and, once it has
 * passed, disables the buy button and shows the out-of-period text. The format strings are static
 * and shared, so InitLocalization must run before InitProductInfo. Taps on the child named "buy"
 * are forwarded to BuyButtonDelegate.
 */
using System;
using UnityEngine;
using ObneRix;
using ObneRix.DataStream.ServerData.Shop;

public class BuyMinoListItem : ListViewItem
{
	#region 定義
	/* UISprite setting */
	private const float ITEM_NAME_LABEL_WIDTH = 362f; // Item名称文字列のWidth
	private const float PRICE_LABEL_WIDTH     = 146f; // 価格文字列のWidth

	private UILabel				itemNameLabel;
	private UILabel				priceTag;
	private UILabel				priceLabel;
	private UISlicedSprite		outlineSpr;
	private UISprite			baseSpr;
	private float				fontCharSize;
	private float				fontScale;
	private GameObject			badgeSale		= null;
	private bool				isEnd			= false;
	private ProductDataDetail	productData		= null;
	#endregion


	#region 小道具
	public static void InitLocalization()
	{
		// Fills the static format strings shared by every item; until this runs they are null and
		// Price returns an empty string.
		localizePrice       = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "itemCurrencyUnitWithPrice");
		salePriceFormat     = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "salePriceFormat");
		outOfPeriod         = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "outOfPeriod");
		additionalLimitFormat = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "limitAdditional");
		additionalResetFormat = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "resetAdditional");
		resetTimeFormat     = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "resetTime");
	}
    #endregion


    #region プロパティ
	/// <summary>
	/// アイテムのID
	/// </summary>
	public string ProductId
	{
		get
		{
            // Returns null with no product, while ItemName returns an empty string instead.
            return this.productData == null
			     ? null
			     : this.productData.product_id;
		}
	}

	/// <summary>
	/// アイテム名
	/// </summary>
	public string ItemName
	{
		get { return this.productData == null ? string.Empty : this.productData.name; }
	}

	/// <summary>
	/// アイテム価格
	/// </summary>
	public string Price
	{
		get
		{
			if (this.productData == null
			 || localizePrice == null)
			{
				return string.Empty;
			}
			// The product price is the only format argument.
			return string.Format(localizePrice, this.productData.price);
		}
	}

	/// <summary>
	/// アイテムの変換数値(クリスタル系)
	/// </summary>
	public string ConversionName
	{
		get
		{
            // Returns the raw price number without the currency format.
            return this.productData == null
				 ? string.Empty
				 : this.productData.price.ToString();
		}
	}

	/// <summary>
	/// バッジ表示の有無
	/// </summary>
	public bool EnableBadge
	{
		set
		{
			// Ignored when the row has no badge_sale child.
			if(null == badgeSale) return;

			VersionUtility.SetActive(badgeSale, value);
		}
	}
	/// <summary>
	/// バッヂの明滅有無のスイッチ
	/// </summary>
	public bool EnableBadgeScale
	{
		set
		{
			if(null == badgeSale) return;

			// Toggles every TweenScale found under the badge.
			setEnableTweener<TweenScale>(badgeSale, value);
		}
	}

	/// <summary>
	/// True once InitProductInfo received null or the product's EndDate has passed.
	/// </summary>
	public bool IsEnd { get { return isEnd; } }
	public override UIWidget VisibleWidget { get { return baseSpr; } }
	public ListViewItem.EventHandler BuyButtonDelegate
	{
		get { return onClickHandler; }
		set { onClickHandler = value; }
	}
	public string DataCode { get { return (null != productData) ? productData.data_code : string.Empty; } }
	#endregion


	#region 内部実装
	/// <summary>
	/// アイテムのinit.
	/// </summary>
	public void InitProductInfo(
		  ProductDataDetail     product
		, ProductExData         exData
		, ProductDataDetail     standard
		, limitedBonusData      lbData)
	{
		// A null product marks the row ended and leaves all labels untouched.
		this.productData = product;
		if (this.productData == null)
		{
			this.isEnd = true;
			return;
		}

		string	__nameLabel    = this.ItemName;
		System.DateTime parseTime = System.DateTime.MinValue;
		int      monsterCount  = 0;
		int      leftCount     = 0;

		if (exData != null)
        switch ((ProductExData.ExType)exData.type)
        {
        case ProductExData.ExType.LIMITED_ADDITIONAL:
			// Remaining purchases are iParam4 minus the bonus count, clamped at zero: iParam4 5
			// with bonusCount 2 gives 3, and with bonusCount 7 gives 0.
			monsterCount = (null == lbData)
				? 0
				: lbData.bonusCount;
            leftCount    = (exData.iParam4 < monsterCount)
				? 0
				: exData.iParam4 - monsterCount;

			// The limit text is added only when iParam1 is positive and purchases remain.
			if (exData.iParam1 > 0 && leftCount > 0)
			{
				__nameLabel = ItemName + string.Format(additionalLimitFormat, exData.iParam1, leftCount);

				// sParam1 must parse as 24-hour HH:mm:ss; "21:00:00" passes hour 21 and minute 0
				// to the reset format, and a parse failure skips the suffix.
				if (string.IsNullOrEmpty(exData.sParam1) == false
				 && System.DateTime.TryParseExact(
						  exData.sParam1, "HH:mm:ss", null
						, System.Globalization.DateTimeStyles.None, out parseTime))
				{
					// 赫々然々デイリー数分購入できる、１日２回購入可能(21:00)
					__nameLabel += string.Format(additionalResetFormat
										, parseTime.Hour, parseTime.Minute);
				}
			}
            break;
        }

		// This branch requires exData to be null, so it never combines with the branch above; it
		// replaces the name with the name plus reset-time text.
		if (exData == null
		 && lbData != null
		 && lbData.isLimit == true
		 && !string.IsNullOrEmpty(lbData.resetTime)
		 && System.DateTime.TryParseExact(
				  lbData.resetTime, "HH:mm:ss", null
				, System.Globalization.DateTimeStyles.None, out parseTime))
		{
			// 赫々然々デイリー数分購入できる、１日２回購入可能(21:00)
			__nameLabel = ItemName + string.Format(resetTimeFormat
								, parseTime.Hour, parseTime.Minute);
		}

		this.itemNameLabel.text = __nameLabel;
		// Set to the plain price first; a standard product overwrites it with sale text below.
		this.priceLabel.text    = this.Price;

		if (standard != null)
		{
			// セール表示
			var __strProdPrice   = string.Format(localizePrice, standard.price);
			// Dividing by fontScale multiplies by fontCharSize; measured width 4 with charSize 20
			// gives 80, then times a label scale of 24/20 gives 96, which is the measured width
			// times the label's x scale.
			var __spriteCharSize = this.priceLabel.font.CalculatePrintedSize(__strProdPrice, true, this.priceLabel.symbolStyle) / this.fontScale;
			var __outlineScale   = this.outlineSpr.transform.localScale;

			__outlineScale.x = __spriteCharSize.x * (this.priceLabel.transform.localScale.x / this.fontCharSize);

			this.outlineSpr.enabled         = true;
			this.outlineSpr.transform.localScale     = __outlineScale;
			this.priceLabel.text            = string.Format(salePriceFormat, __strProdPrice, this.productData.price);
		}

		// Widths are adjusted after all text is final, so sale text is fitted too.
		Utility.AdjustTextWidth(this.itemNameLabel, ITEM_NAME_LABEL_WIDTH);
		Utility.AdjustTextWidth(this.priceLabel, PRICE_LABEL_WIDTH);
	}

	/// <summary>
	/// アイテムの初期化
	/// </summary>
	protected override void AwakeItem()
	{
		this.box = this.gameObject.GetComponent<BoxCollider>();
		this.createDragObject<ImageButton>();

		this.baseSpr        = this.findComponent<UISprite>("background");
		this.itemNameLabel  = this.findComponent<UILabel>("Label");
		this.priceTag       = this.findComponent<UILabel>("price_tag");
		this.priceLabel     = this.findComponent<UILabel>("price");
		// A non-positive charSize is treated as 1 so the reciprocal in fontScale never divides by
		// zero.
		this.fontCharSize   = this.priceLabel.font.bmFont.charSize <= 0 ? 1f : this.priceLabel.font.bmFont.charSize;
		this.fontScale      = 1f / this.fontCharSize;
		this.outlineSpr     = this.findComponent<UISlicedSprite>("cross_outline");
		// The outline stays hidden unless InitProductInfo is given a standard product.
		this.outlineSpr.enabled = false;

		Transform __trs = this.transform.Find("badge_sale");
		if (null != __trs)
		{
			this.badgeSale       = __trs.gameObject;
			// The badge tween is stopped and the badge hidden until EnableBadge or
			// EnableBadgeScale turn them on.
			this.EnableBadgeScale = false;
			VersionUtility.SetActive(this.badgeSale, false);
		}

		if (this.box == null)
		{
			var __itemSize = this.baseSpr.transform.localScale;
			// Used only when no BoxCollider exists; the background scale is truncated to int, so
			// 600.7 becomes 600.
			this.createCollision((int)__itemSize.x, (int)__itemSize.y, this.baseSpr.pivot);
		}

		this.createButtonMessage<ImageButton>(this.gameObject, itemTouchDelegate);
	}

	protected override void UpdateItem()
	{
		if (this.productData != null)
		{
			var __now = ObneRix.DateTime.AdjustUtcNow;
			// The priceLabel.enabled check makes the UI changes happen once, although isEnd is set
			// again on every later update.
			if (this.productData.EndDate <= __now)
			{
				// セール終了
				this.isEnd = true;
				if (this.priceLabel.enabled == true)
				{
					// Only the first ImageButton found among the children is disabled.
					var __imageBtn = this.gameObject.GetComponentInChildren<ImageButton>();
					if (__imageBtn != null)
					{
						__imageBtn.enabled = false;
					}
					this.priceLabel.enabled = false;
					this.outlineSpr.enabled = false;
					this.priceTag.text = outOfPeriod;
				}
			}
		}
	}

	protected override void DestroyItem()
	{
	}
	#endregion


	#region バインディング
	private static string localizePrice       = null;
	private static string salePriceFormat     = null;
	private static string outOfPeriod         = null;
	private static string additionalLimitFormat = null;
	private static string additionalResetFormat = null;
	private static string resetTimeFormat     = null;

	/* ハンドラ */
	private bool itemTouchDelegate(UIMessage instance, object obj)
	{
		var __object = instance.gameObject;
		bool __ret   = false;
		// Dispatches on the tapped object's name: only "buy" calls the handler, passing this row,
		// and everything else returns false.
		switch (__object.name)
		{
		case "buy":
			if (this.onClickHandler != null)
            {
				__ret = this.onClickHandler(instance, this);
			}
			break;
		}
		return __ret;
	}

	private void setEnableTweener<T>(GameObject parts, bool sw
		) where T : UITweener
	{
		var __Objs = parts.GetComponentsInChildren<T>();
		foreach (var __Obj in __Objs)
		{
			__Obj.enabled = sw;
		}
	}
	#endregion
}
