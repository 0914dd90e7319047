// Stands in for the NGUI library: UISprite, a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	protected UIAtlas.Sprite mSprite;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas != value)
			{
				mAtlas = value;
				mSprite = null;
				material = (mAtlas != null) ? mAtlas.spriteMaterial : null;
				MarkAsChanged();
			}
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName != value)
			{
				mSpriteName = value;
				mSprite = null;
				MarkAsChanged();
			}
		}
	}

	public override Material material
	{
		get
		{
			Material mat = base.material;
			if (mat == null && mAtlas != null) mat = mAtlas.spriteMaterial;
			return mat;
		}
		set { base.material = value; }
	}

	public UIAtlas.Sprite GetAtlasSprite()
	{
		if (mSprite == null && mAtlas != null) mSprite = mAtlas.GetSprite(mSpriteName);
		return mSprite;
	}

	// The sprite's rectangle in atlas pixels; empty when the atlas has no such sprite.
	public Rect outer
	{
		get { UIAtlas.Sprite sp = GetAtlasSprite(); return (sp != null) ? sp.outer : new Rect(); }
	}

	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = GetAtlasSprite();
		if (sp != null)
		{
			float pixelSize = (mAtlas != null) ? mAtlas.pixelSize : 1f;
			Vector3 scale = cachedTransform.localScale;
			scale.x = Mathf.RoundToInt(sp.outer.width * pixelSize);
			scale.y = Mathf.RoundToInt(sp.outer.height * pixelSize);
			scale.z = 1f;
			cachedTransform.localScale = scale;
		}
		base.MakePixelPerfect();
	}
}
