// Stand-in for NGUI's UILabel: a widget showing text in a UIFont; keeps the text, colour, effect and line settings and measures the text, nothing is drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
	}

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] bool mPassword = false;
	[SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Vector2 mEffectDistance = Vector2.one;

	bool mTextChanged = true;
	string mProcessedText;
	Vector2 mSize = Vector2.zero;
	float mLastScale = 1f;

	void MarkTextChanged() { mTextChanged = true; mChanged = true; }

	/// <summary>Text to show. "\n" written out as two characters breaks the line too.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText != value)
			{
				mText = value;
				MarkTextChanged();
			}
		}
	}

	public UIFont font
	{
		get { return mFont; }
		set
		{
			if (mFont != value)
			{
				mFont = value;
				MarkTextChanged();
			}
		}
	}

	/// <summary>Largest width of a line in pixels (0 = no limit).</summary>
	public int lineWidth
	{
		get { return mMaxLineWidth; }
		set { if (mMaxLineWidth != value) { mMaxLineWidth = value; MarkTextChanged(); } }
	}

	/// <summary>Whether "[RRGGBB]" colour tags are read (and not shown).</summary>
	public bool supportEncoding
	{
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; MarkTextChanged(); } }
	}

	public bool multiLine
	{
		get { return mMaxLineCount != 1; }
		set { if ((mMaxLineCount != 1) != value) { mMaxLineCount = value ? 0 : 1; MarkTextChanged(); } }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(value, 0); MarkTextChanged(); } }
	}

	public bool password
	{
		get { return mPassword; }
		set { if (mPassword != value) { mPassword = value; MarkTextChanged(); } }
	}

	public UIFont.SymbolStyle symbolStyle
	{
		get { return mSymbols; }
		set { if (mSymbols != value) { mSymbols = value; MarkTextChanged(); } }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; mChanged = true; } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; mChanged = true; } }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { if (mEffectDistance != value) { mEffectDistance = value; mChanged = true; } }
	}

	/// <summary>The font's material unless one was set on the label.</summary>
	public override Material material
	{
		get
		{
			if (mMat != null) return mMat;
			return (mFont != null) ? mFont.material : null;
		}
		set { base.material = value; }
	}

	/// <summary>The text as shown: line breaks applied and wrapped to lineWidth.</summary>
	public string processedText
	{
		get
		{
			UpdateText();
			return mProcessedText;
		}
	}

	/// <summary>Size of the text in units of the label's scale (the font size): x = widest line, y = height of the lines.</summary>
	public override Vector2 relativeSize
	{
		get
		{
			if (mFont == null) return Vector2.one;
			UpdateText();
			return mSize;
		}
	}

	void UpdateText()
	{
		float scale = cachedTransform.localScale.x;
		if (!mTextChanged && scale == mLastScale && mProcessedText != null) return;
		mTextChanged = false;
		mLastScale = scale;

		string s = mText.Replace("\\n", "\n");
		if (mPassword)
		{
			s = new string('*', (mFont != null && mEncoding) ? NGUITools.StripSymbols(s).Length : s.Length);
		}
		if (mFont == null)
		{
			mProcessedText = s;
			mSize = Vector2.one;
			return;
		}
		if (scale <= 0f) scale = 1f;
		if (mMaxLineWidth > 0 || mMaxLineCount > 0)
		{
			// The line width is in pixels; the font measures in its own size, which the scale maps to pixels.
			float width = (mMaxLineWidth > 0) ? mMaxLineWidth / scale * mFont.size : 0f;
			s = mFont.WrapText(s, width, mMaxLineCount, mEncoding, mSymbols);
		}
		mProcessedText = s;
		mSize = !string.IsNullOrEmpty(s) ? mFont.CalculatePrintedSize(s, mEncoding, mSymbols) : Vector2.one;
		// As wide as the line limit at least, and one line high.
		mSize.x = Mathf.Max(mSize.x, (scale > 1f) ? mMaxLineWidth / scale : 1f);
		mSize.y = Mathf.Max(mSize.y, 1f);
	}

	/// <summary>Scale to the font's pixel size and round the position.</summary>
	public override void MakePixelPerfect()
	{
		if (mFont != null)
		{
			float pixelSize = (mFont.atlas != null) ? mFont.atlas.pixelSize : 1f;
			Vector3 scale = cachedTransform.localScale;
			scale.x = mFont.size * pixelSize;
			scale.y = scale.x;
			scale.z = 1f;
			cachedTransform.localScale = scale;

			Vector3 pos = cachedTransform.localPosition;
			pos.x = Mathf.RoundToInt(pos.x);
			pos.y = Mathf.RoundToInt(pos.y);
			pos.z = Mathf.RoundToInt(pos.z);
			cachedTransform.localPosition = pos;
			mTextChanged = true;
		}
		else base.MakePixelPerfect();
	}
}
