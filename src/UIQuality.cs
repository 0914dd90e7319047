using UnityEngine;

/// <summary>
/// Texture quality of the UI. The layout is made for 2048x1536; textures and atlases come in two
/// qualities: "HD" for high-resolution screens (drawn 1:1) and "SD" (half size, drawn twice as big).
/// </summary>
public static class UIQuality
{
	public const string HighQualityPath = "HD";
	public const string LowQualityPath = "SD";
	public const string AtlasPath = "Atlases/";

	public const float ReferenceWidth = 2048f;
	public const float ReferenceHeight = 1536f;

	/// <summary>
	/// Screens larger than 1024x768 show the high-resolution textures.
	/// </summary>
	public static bool IsHighResolution
	{
		get
		{
			return Mathf.Max(Screen.width, Screen.height) > ReferenceWidth * 0.5f;
		}
	}

	public static bool IsWindows()
	{
		return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
	}

	/// <summary>
	/// Quality folder (and atlas suffix) of the textures, for large pictures (backgrounds, portraits,
	/// splash) or small ones (icons, atlases); both follow the screen resolution.
	/// </summary>
	public static string GetPath(bool bLargeTexture = true)
	{
		return IsHighResolution ? HighQualityPath : LowQualityPath;
	}

	public static string GetAtlasPath()
	{
		return AtlasPath;
	}

	/// <summary>
	/// UI units per texture (and screen) pixel: 1 in HD, 2 in SD.
	/// </summary>
	public static float GetMultiplier(bool bLargeTexture = true)
	{
		return GetPath(bLargeTexture) == HighQualityPath ? 1f : 2f;
	}

	public static float GetInvertedMultiplier()
	{
		return 1f / GetMultiplier();
	}

	/// <summary>
	/// Scale that brings a pixel-perfect texture loaded from GetPath() to layout size.
	/// </summary>
	public static float GetMultiplierForPOTTexture()
	{
		return GetMultiplier();
	}

	/// <summary>
	/// With flexible scaling the root is as high as the screen, so elements made for 1536 units are
	/// scaled by activeHeight / 1536; otherwise the root does the scaling and this is 1.
	/// </summary>
	public static float ScaleMutator
	{
		get
		{
			UIRoot root = UIRoot.Root;
			if(root == null || root.scalingStyle != UIRoot.Scaling.Flexible)
			{
				return 1f;
			}

			return root.activeHeight / ReferenceHeight;
		}
	}

	public static float ReverseScaleMutator
	{
		get
		{
			return 1f / ScaleMutator;
		}
	}

	public static bool IsNeedMutation
	{
		get
		{
			return ScaleMutator != 1f;
		}
	}
}
