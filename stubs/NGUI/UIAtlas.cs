// Stands in for the NGUI library: UIAtlas, a material with a list of named sprites. A reference atlas
// (replacement set) forwards everything to its replacement.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
		public float paddingLeft = 0f;
		public float paddingRight = 0f;
		public float paddingTop = 0f;
		public float paddingBottom = 0f;
	}

	[SerializeField] Material material;
	[SerializeField] List<Sprite> sprites = new List<Sprite>();
	[SerializeField] float mPixelSize = 1f;
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial
	{
		get { return (mReplacement != null) ? mReplacement.spriteMaterial : material; }
		set { if (mReplacement != null) mReplacement.spriteMaterial = value; else material = value; }
	}

	public List<Sprite> spriteList
	{
		get { return (mReplacement != null) ? mReplacement.spriteList : sprites; }
		set { if (mReplacement != null) mReplacement.spriteList = value; else sprites = value; }
	}

	public float pixelSize
	{
		get { return (mReplacement != null) ? mReplacement.pixelSize : mPixelSize; }
		set { if (mReplacement != null) mReplacement.pixelSize = value; else mPixelSize = value; }
	}

	public UIAtlas replacement
	{
		get { return mReplacement; }
		// Only a direct self-reference is refused here; NGUI's setter also clears a replacement
		// that points back at this atlas and marks widgets for rebuild.
		set { mReplacement = (value == this) ? null : value; }
	}

	// Project extension: the names of all sprites, for membership tests.
	public List<string> SpriteNames
	{
		get
		{
			List<Sprite> list = spriteList;
			List<string> names = new List<string>(list.Count);
			for (int i = 0; i < list.Count; ++i) names.Add(list[i].name);
			return names;
		}
	}

	public Sprite GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		List<Sprite> list = spriteList;
		for (int i = 0; i < list.Count; ++i)
			if (list[i].name == name) return list[i];
		return null;
	}
}
