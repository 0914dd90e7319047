// Stands in for the NGUI library: UILabel, a widget showing text in a UIFont. Nothing is drawn; the
// label keeps its text and settings and wraps the text to its line width for measurement.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Glow,
	}

	public delegate void OnValueChanged(UILabel label);

	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] bool mEncoding = true;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] Effect mEffectStyle = Effect.None;
	[SerializeField] Color mEffectColor = Color.black;
	[SerializeField] Color mGlowFontColor = Color.white;
	[SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;

	// Project extensions: a callback when the text changes, and a scale-check flag kept for the caller.
	public OnValueChanged onValueChanged;
	public bool CheckScale = false;

	bool mShouldBeProcessed = true;
	float mLastScale = 1f;
	string mProcessedText;
	Vector2 mSize = Vector2.zero;
	float mLastLineWidth = 0f;
	float mMaxWidth = 0f;

	public UIFont font
	{
		get { return mFont; }
		set
		{
			if (mFont != value)
			{
				mFont = value;
				material = (mFont != null) ? mFont.material : null;
				Invalidate();
			}
		}
	}

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText != value)
			{
				mText = value;
				Invalidate();
				if (onValueChanged != null) onValueChanged(this);
			}
		}
	}

	public bool supportEncoding
	{
		get { return mEncoding; }
		set { if (mEncoding != value) { mEncoding = value; Invalidate(); } }
	}

	public UIFont.SymbolStyle symbolStyle
	{
		get { return mSymbols; }
		set { if (mSymbols != value) { mSymbols = value; Invalidate(); } }
	}

	public int lineWidth
	{
		get { return mMaxLineWidth; }
		set { if (mMaxLineWidth != value) { mMaxLineWidth = value; Invalidate(); } }
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { if (mMaxLineCount != value) { mMaxLineCount = Mathf.Max(value, 0); Invalidate(); } }
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { if (mEffectStyle != value) { mEffectStyle = value; MarkAsChanged(); } }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { if (mEffectColor != value) { mEffectColor = value; if (mEffectStyle != Effect.None) MarkAsChanged(); } }
	}

	public Color glowFontColor
	{
		get { return mGlowFontColor; }
		set { if (mGlowFontColor != value) { mGlowFontColor = value; MarkAsChanged(); } }
	}

	public string processedText
	{
		get { Process(); return mProcessedText; }
	}

	public override Vector2 relativeSize
	{
		get { Process(); return mSize; }
	}

	// Width of the last printed line, and the widest a line may be, both in font pixels.
	public float LastLineWidth
	{
		get { Process(); return mLastLineWidth; }
	}

	public float MaxLineWidth
	{
		get { Process(); return mMaxWidth; }
	}

	public override Material material
	{
		get
		{
			Material mat = base.material;
			if (mat == null && mFont != null) mat = mFont.material;
			return mat;
		}
		set { base.material = value; }
	}

	// Sets the alpha of the text and of its effect colour together.
	public void SetColorAlpha(float a)
	{
		Color c = color;
		c.a = a;
		color = c;
		Color e = mEffectColor;
		e.a = a;
		effectColor = e;
	}

	// Processes the text at once instead of on first use.
	public void Initialize()
	{
		mShouldBeProcessed = true;
		Process();
	}

	void Invalidate()
	{
		mShouldBeProcessed = true;
		MarkAsChanged();
	}

	void Process()
	{
		float scaleX = Mathf.Max(cachedTransform.localScale.x, 0.0001f);
		if (!mShouldBeProcessed && scaleX == mLastScale) return;
		mShouldBeProcessed = false;
		mLastScale = scaleX;
		mProcessedText = mText.Replace("\\n", "\n");
		if (mFont == null || mFont.size <= 0)
		{
			mSize = Vector2.one;
			mLastLineWidth = mMaxWidth = 0f;
			return;
		}
		if (mMaxLineWidth > 0)
			mProcessedText = mFont.WrapText(mProcessedText, mMaxLineWidth / scaleX, mMaxLineCount, mEncoding);
		else if (mMaxLineCount > 0)
			mProcessedText = mFont.WrapText(mProcessedText, 100000f, mMaxLineCount, mEncoding);

		float height, padding;
		mSize = string.IsNullOrEmpty(mProcessedText) ? Vector2.one : mFont.CalculatePrintedSize(mProcessedText, mEncoding, mSymbols, out height, out padding);
		int lastBreak = mProcessedText.LastIndexOf('\n');
		mLastLineWidth = mFont.LineWidth(lastBreak < 0 ? mProcessedText : mProcessedText.Substring(lastBreak + 1), mEncoding);
		mMaxWidth = (mMaxLineWidth > 0) ? mMaxLineWidth / scaleX * mFont.size : mSize.x * mFont.size;
	}

	// A pixel-perfect label has a scale of one font size.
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
			mShouldBeProcessed = true;
		}
		base.MakePixelPerfect();
	}
}
