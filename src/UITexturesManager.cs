/*
 * Loads UI textures from Resources and counts references per Texture object, so an asset is
 * unloaded with Resources.UnloadAsset only when its count runs out. LoadTexture switches a
 * UITexture to a new texture, releasing its previous one and adding a reference to the new one;
 * UnloadTexture releases one reference. LogStats prints the current counts.
 */
using UnityEngine;
using System.Collections.Generic;

public static class UITexturesManager
{
	static Dictionary<Texture, int> texturesMap = new Dictionary<Texture, int>();

	public static Texture LoadTexture(UITexture texture, string path, string textureName, string substituteTextureName = null, bool bLogError = true)
	{
		// Path and name are joined directly, so path must end with its own separator. The
		// substitute is tried only when one is given.
		Texture loadedTexture = Resources.Load(path + textureName, typeof(Texture)) as Texture;
		if (loadedTexture == null && substituteTextureName != null)
		{
			if (textureName != null)
				Log.PrintWarning("Failed to load UI texture " + path + textureName + "! Attempting to load substite texture...");
			loadedTexture = Resources.Load(path + substituteTextureName, typeof(Texture)) as Texture;
		}
		
		// Don't load texture if it's the same.
		if (loadedTexture != null && loadedTexture == texture.material.mainTexture && texturesMap.ContainsKey(loadedTexture))
			return loadedTexture;
			
		if (loadedTexture != texture.material.mainTexture)
			UnloadTexture(texture); // Unload previous texture.
		
		// The widget is hidden when neither texture could be loaded.
		texture.Visible = (loadedTexture != null);
		if (loadedTexture != null)
		{
			texture.mainTexture = loadedTexture;
			AddTextureReference(loadedTexture);
		}
		else if(bLogError)
			Log.PrintWarning("Failed to load" + (substituteTextureName != null ? " substitute " : " ") + "UI texture " + path + textureName + "!");
		return loadedTexture;
	}
	
	public static void UnloadTexture(UITexture texture)
	{
		if (texture == null || texture.material == null)
			return;
		
		Texture textureToUnload = texture.material.mainTexture;
		texture.mainTexture = null;
		texture.material.mainTexture = null;
		RemoveTextureReference(textureToUnload);
	}
	
	public static void AddTextureReference(Texture texture)
	{
		if (texture == null)
			return;
		
		if (texturesMap.ContainsKey(texture))
			texturesMap[texture]++;
		else
			texturesMap.Add(texture, 1);
	}
	
	public static void RemoveTextureReference(Texture texture)
	{
		if (texture == null)
			return;
		
		if (texturesMap.ContainsKey(texture))
		{
			// A count of 2 drops to 1 and the asset stays loaded; a count of 1 removes the entry
			// and unloads it. An unregistered texture is also unloaded after the warning.
			int referencesLeft = texturesMap[texture] - 1;
			if (referencesLeft <= 0)
				texturesMap.Remove(texture);
			else
			{
				texturesMap[texture] = referencesLeft;
				return;
			}
		}
		else
			Log.PrintWarning("Warning! Texture " + texture.name + " was not registered in UITexturesManager!");
		Resources.UnloadAsset(texture);	
	}
	
	public static void SetPlatformScale(UITexture texture)
	{
		if (texture != null && texture.material.mainTexture != null)
		{
			// The pixel-perfect size is multiplied by the quality multiplier for power-of-two
			// textures.
			NGUITools.MakePixelPerfect(texture.cachedTransform);
			UITools.SetScaleXY(texture.cachedTransform,
				texture.cachedTransform.localScale.x * UIQuality.GetMultiplierForPOTTexture(),
				texture.cachedTransform.localScale.y * UIQuality.GetMultiplierForPOTTexture());
		}
	}
	
	public static void LogStats()
	{
		Log.Print(texturesMap.Count + " textures are loaded at the moment:");
		foreach (KeyValuePair<Texture, int> pair in texturesMap)
			Log.Print(pair.Key.name + " - " + pair.Value + " references");
	}
}
