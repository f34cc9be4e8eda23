// Stand-in for NGUI's BMFont/BMGlyph: a bitmap font's size and glyph advances, as read by UIFont.
using System.Collections.Generic;

[System.Serializable]
public class BMGlyph
{
	public int index;
	public int x;
	public int y;
	public int width;
	public int height;
	public int offsetX;
	public int offsetY;
	public int advance;
}

[System.Serializable]
public class BMFont
{
	public int charSize = 0;
	public string spriteName;

	[System.NonSerialized] Dictionary<int, BMGlyph> mDict;

	Dictionary<int, BMGlyph> dict { get { if (mDict == null) mDict = new Dictionary<int, BMGlyph>(); return mDict; } }

	/// <summary>True when the font has glyphs.</summary>
	public bool isValid { get { return dict.Count != 0; } }

	public BMGlyph GetGlyph(int index, bool createIfMissing)
	{
		BMGlyph glyph;
		if (!dict.TryGetValue(index, out glyph) && createIfMissing)
		{
			glyph = new BMGlyph();
			glyph.index = index;
			dict.Add(index, glyph);
		}
		return glyph;
	}

	public BMGlyph GetGlyph(int index) { return GetGlyph(index, false); }
}
