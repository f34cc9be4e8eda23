// Stand-in for NGUI's UIFont: a bitmap font's info (size, atlas, sprite, material) and the printed size/wrapping of text; nothing is drawn.
using System.Text;
using UnityEngine;

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored,
	}

	// The game's fonts are 28 pt; a font loaded without its data measures as that.
	const int DefaultSize = 28;

	[SerializeField] Material mMat;
	[SerializeField] BMFont mFont = new BMFont();
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] UIAtlas mAtlas;

	/// <summary>The font data. A font whose data did not load (a placeholder) has the default size.</summary>
	public BMFont bmFont
	{
		get
		{
			if (mFont == null) mFont = new BMFont();
			if (mFont.charSize <= 0 && !mFont.isValid) mFont.charSize = DefaultSize;
			return mFont;
		}
	}

	/// <summary>Pixel height of a line.</summary>
	public int size { get { return bmFont.charSize; } }

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public Material material
	{
		get
		{
			if (mAtlas != null) return mAtlas.spriteMaterial;
			return mMat;
		}
		set { mMat = value; }
	}

	/// <summary>Name of the font's sprite within its atlas.</summary>
	public string spriteName
	{
		get { return bmFont.spriteName; }
		set { bmFont.spriteName = value; }
	}

	/// <summary>Pixel advance of one character. Without glyph data, half a line for ASCII and a full line for other (full-width) characters.</summary>
	int Advance(char c)
	{
		if (bmFont.isValid)
		{
			BMGlyph g = mFont.GetGlyph(c);
			return (g != null) ? g.advance + mSpacingX : 0;
		}
		int fs = size;
		bool narrow = c < 0x80 || (c >= 0xFF61 && c <= 0xFF9F);
		return (narrow ? (fs + 1) / 2 : fs) + mSpacingX;
	}

	/// <summary>Size of the printed text, in units of the font size (x = widest line, y = lines).</summary>
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
	{
		Vector2 v = Vector2.zero;
		if (string.IsNullOrEmpty(text)) return v;
		if (encoding) text = NGUITools.StripSymbols(text);

		int fs = size;
		int lineHeight = fs + mSpacingY;
		int maxX = 0, x = 0, y = 0;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\n')
			{
				if (x > maxX) maxX = x;
				x = 0;
				y += lineHeight;
				continue;
			}
			if (c < ' ') continue;
			x += Advance(c);
		}
		float scale = (fs > 0) ? 1f / fs : 1f;
		v.x = scale * ((x > maxX) ? x : maxX);
		v.y = scale * (y + lineHeight);
		return v;
	}

	/// <summary>Breaks the text into lines no wider than lineWidth pixels (0 = no limit), at most maxLineCount lines (0 = any).</summary>
	public string WrapText(string text, float lineWidth, int maxLineCount, bool encoding, SymbolStyle symbolStyle)
	{
		if (string.IsNullOrEmpty(text)) return text;
		if (lineWidth <= 0f && maxLineCount <= 0) return text;

		StringBuilder sb = new StringBuilder();
		int lines = 1;
		int x = 0;
		int lastSpace = -1;			// index in sb of the last space on the current line
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\n')
			{
				if (maxLineCount > 0 && lines >= maxLineCount) break;
				sb.Append(c);
				++lines;
				x = 0;
				lastSpace = -1;
				continue;
			}
			// Colour tags take no room.
			if (encoding && c == '[')
			{
				int len = NGUITools.ParseSymbolLength(text, i);
				if (len > 0)
				{
					sb.Append(text, i, len);
					i += len - 1;
					continue;
				}
			}
			int w = (c < ' ') ? 0 : Advance(c);
			if (lineWidth > 0f && x + w > lineWidth && x > 0)
			{
				if (maxLineCount > 0 && lines >= maxLineCount) break;
				++lines;
				if (c == ' ')
				{
					sb.Append('\n');
					x = 0;
					lastSpace = -1;
					continue;
				}
				if (lastSpace >= 0)
				{
					// Break at the last space and carry the rest of the word over.
					sb[lastSpace] = '\n';
					x = 0;
					for (int k = lastSpace + 1; k < sb.Length; ++k) x += (sb[k] < ' ') ? 0 : Advance(sb[k]);
				}
				else
				{
					sb.Append('\n');
					x = 0;
				}
				lastSpace = -1;
			}
			if (c == ' ') lastSpace = sb.Length;
			sb.Append(c);
			x += w;
		}
		return sb.ToString();
	}
}
