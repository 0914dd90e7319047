// Stands in for the NGUI library: UIFont with its bitmap font data (BMFont, BMGlyph). Text is measured
// and wrapped from the glyph advances; a font without glyph data treats every printable character
// as half the line height wide.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BMGlyph
{
	public int index;
	public int x, y, width, height;
	public int offsetX, offsetY;
	public int advance;
}

[System.Serializable]
public class BMFont
{
	[SerializeField] int mSize = 32;
	Dictionary<int, BMGlyph> mDict = new Dictionary<int, BMGlyph>();

	public int charSize { get { return mSize; } set { mSize = value; } }

	public int glyphCount { get { return mDict.Count; } }

	public BMGlyph GetGlyph(int index, bool createIfMissing)
	{
		BMGlyph glyph;
		if (mDict.TryGetValue(index, out glyph)) return glyph;
		if (!createIfMissing) return null;
		glyph = new BMGlyph();
		glyph.index = index;
		mDict.Add(index, glyph);
		return glyph;
	}

	public BMGlyph GetGlyph(int index)
	{
		BMGlyph glyph;
		if (mDict.TryGetValue(index, out glyph)) return glyph;
		if (mDict.Count == 0 && index >= ' ')
		{
			glyph = new BMGlyph();
			glyph.index = index;
			glyph.width = glyph.advance = Mathf.Max(1, mSize / 2);
			glyph.height = mSize;
			return glyph;
		}
		return null;
	}
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle
	{
		None,
		Uncolored,
		Colored,
	}

	[SerializeField] Material mMat;
	[SerializeField] BMFont mFont = new BMFont();
	[SerializeField] int mSpacingX = 0;
	[SerializeField] int mSpacingY = 0;
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] UIFont mReplacement;

	public BMFont bmFont { get { return (mReplacement != null) ? mReplacement.bmFont : mFont; } }

	public int size { get { return (mReplacement != null) ? mReplacement.size : mFont.charSize; } }

	public int horizontalSpacing { get { return (mReplacement != null) ? mReplacement.horizontalSpacing : mSpacingX; } set { mSpacingX = value; } }

	public int verticalSpacing { get { return (mReplacement != null) ? mReplacement.verticalSpacing : mSpacingY; } set { mSpacingY = value; } }

	public UIAtlas atlas
	{
		get { return (mReplacement != null) ? mReplacement.atlas : mAtlas; }
		set { if (mReplacement != null) mReplacement.atlas = value; else mAtlas = value; }
	}

	public Material material
	{
		get
		{
			if (mReplacement != null) return mReplacement.material;
			return (mAtlas != null) ? mAtlas.spriteMaterial : mMat;
		}
		set { if (mReplacement != null) mReplacement.material = value; else mMat = value; }
	}

	public UIFont replacement
	{
		get { return mReplacement; }
		set { mReplacement = (value == this) ? null : value; }
	}

	// Length of a colour code ([RRGGBB] or [-]) starting at index, or 0 when there is none.
	static public int ParseSymbol(string text, int index)
	{
		if (index + 2 < text.Length && text[index] == '[')
		{
			if (text[index + 1] == '-' && text[index + 2] == ']') return 3;
			if (index + 7 < text.Length && text[index + 7] == ']')
			{
				for (int i = 1; i < 7; ++i)
					if (System.Uri.IsHexDigit(text[index + i]) == false) return 0;
				return 8;
			}
		}
		return 0;
	}

	int GlyphAdvance(char ch)
	{
		BMGlyph glyph = bmFont.GetGlyph(ch);
		return (glyph != null) ? glyph.advance + horizontalSpacing : 0;
	}

	// Width of one line in font pixels, colour codes left out when encoding is on.
	public int LineWidth(string line, bool encoding)
	{
		int width = 0;
		for (int i = 0; i < line.Length; ++i)
		{
			if (encoding)
			{
				int skip = ParseSymbol(line, i);
				if (skip > 0) { i += skip - 1; continue; }
			}
			width += GlyphAdvance(line[i]);
		}
		return width;
	}

	// Printed size relative to the font size: x is the widest line, y the height of all lines.
	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle, out float height, out float heightPadding)
	{
		height = 0f;
		heightPadding = 0f;
		if (string.IsNullOrEmpty(text) || size <= 0) return Vector2.zero;
		string[] lines = text.Split('\n');
		int maxWidth = 0;
		for (int i = 0; i < lines.Length; ++i) maxWidth = Mathf.Max(maxWidth, LineWidth(lines[i], encoding));
		float lineHeight = size + verticalSpacing;
		heightPadding = (lines.Length - 1) * verticalSpacing / (float)size;
		height = (lines.Length * lineHeight - verticalSpacing) / size;
		return new Vector2(maxWidth / (float)size, height);
	}

	// Breaks text into lines no wider than maxWidth (in units of the font size), at spaces where it
	// can; maxLineCount above 0 drops the lines past it.
	public string WrapText(string text, float maxWidth, int maxLineCount, bool encoding)
	{
		if (string.IsNullOrEmpty(text)) return text;
		int limit = Mathf.RoundToInt(maxWidth * size);
		StringBuilder result = new StringBuilder();
		int lineCount = 0;
		string[] paragraphs = text.Split('\n');
		for (int p = 0; p < paragraphs.Length; ++p)
		{
			string rest = paragraphs[p];
			do
			{
				string line = rest;
				if (limit > 0 && LineWidth(rest, encoding) > limit)
				{
					int cut = 0, lastSpace = -1, width = 0;
					while (cut < rest.Length)
					{
						int skip = encoding ? ParseSymbol(rest, cut) : 0;
						if (skip > 0) { cut += skip; continue; }
						int w = GlyphAdvance(rest[cut]);
						if (width + w > limit && cut > 0) break;
						if (rest[cut] == ' ') lastSpace = cut;
						width += w;
						++cut;
					}
					if (lastSpace > 0 && cut < rest.Length) cut = lastSpace;
					line = rest.Substring(0, cut);
					rest = rest.Substring(cut).TrimStart(' ');
				}
				else rest = string.Empty;

				if (maxLineCount > 0 && lineCount >= maxLineCount) return result.ToString();
				if (lineCount > 0) result.Append('\n');
				result.Append(line);
				++lineCount;
			}
			while (rest.Length > 0);
		}
		return result.ToString();
	}
}
