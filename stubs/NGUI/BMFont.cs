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
	public int baseOffset = 0;
	public int texWidth = 0;
	public int texHeight = 0;
	public string spriteName;

	Dictionary<int, BMGlyph> mDict = new Dictionary<int, BMGlyph>();

	public bool isValid { get { return mDict.Count != 0; } }
	public int glyphCount { get { return mDict.Count; } }

	public BMGlyph GetGlyph(int index, bool createIfMissing)
	{
		BMGlyph glyph;
		if (!mDict.TryGetValue(index, out glyph) && createIfMissing)
		{
			glyph = new BMGlyph();
			glyph.index = index;
			mDict.Add(index, glyph);
		}
		return glyph;
	}

	public BMGlyph GetGlyph(int index) { return GetGlyph(index, false); }
}
