using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// UI helpers: placing and scaling transforms, widget updates, cameras and screenshots, projecting
/// world points into the UI, time and number texts.
/// </summary>
public static class UITools
{
	public delegate void ProcessWidget(UIWidget widget);
	public delegate void ProcessChild(Transform child);

	/// <summary>
	/// Reference height of the layout; backgrounds are fitted to the screen by activeHeight / this.
	/// </summary>
	public const float UpscaleBackgroundRatio = 1536f;

	/// <summary>
	/// Screen height that thresholds given in pixels (drag distances, touch sizes) are made for.
	/// </summary>
	public const float PlatformReferenceHeight = 768f;

	private static Dictionary<string, Texture> clearedAtlasTextures = new Dictionary<string, Texture>();

	#region Transforms

	// With bMarkAsChanged the widgets on the transform and below are redrawn at the new place at once.

	public static void RepositionX(this Transform t, float x, bool bMarkAsChanged = false)
	{
		Vector3 pos = t.localPosition;
		Reposition(t, x, pos.y, pos.z, bMarkAsChanged);
	}

	public static void RepositionY(this Transform t, float y, bool bMarkAsChanged = false)
	{
		Vector3 pos = t.localPosition;
		Reposition(t, pos.x, y, pos.z, bMarkAsChanged);
	}

	public static void RepositionZ(this Transform t, float z, bool bMarkAsChanged = false)
	{
		Vector3 pos = t.localPosition;
		Reposition(t, pos.x, pos.y, z, bMarkAsChanged);
	}

	public static void RepositionXY(this Transform t, float x, float y, bool bMarkAsChanged = false)
	{
		Reposition(t, x, y, t.localPosition.z, bMarkAsChanged);
	}

	public static void Reposition(this Transform t, float x, float y, float z, bool bMarkAsChanged = false)
	{
		t.localPosition = new Vector3(x, y, z);

		if(bMarkAsChanged)
		{
			ForceAllWidgetsUpdate(t);
		}
	}

	/// <summary>
	/// Rounds the local x and y to whole units so the widgets stay pixel-aligned.
	/// </summary>
	public static void FixPosition(Transform t)
	{
		Vector3 pos = t.localPosition;
		t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z);
	}

	public static void SetScaleX(this Transform t, float x)
	{
		Vector3 scale = t.localScale;
		SetScale(t, x, scale.y, scale.z);
	}

	public static void SetScaleY(this Transform t, float y)
	{
		Vector3 scale = t.localScale;
		SetScale(t, scale.x, y, scale.z);
	}

	public static void SetScaleXY(this Transform t, float x, float y)
	{
		SetScale(t, x, y, t.localScale.z);
	}

	public static void SetScale(this Transform t, float x, float y, float z)
	{
		t.localScale = new Vector3(x, y, z);
	}

	public static void SetRotationY(this Transform t, float y)
	{
		Vector3 angles = t.localEulerAngles;
		SetRotation(t, angles.x, y, angles.z);
	}

	public static void SetRotationZ(this Transform t, float z)
	{
		Vector3 angles = t.localEulerAngles;
		SetRotation(t, angles.x, angles.y, z);
	}

	public static void SetRotation(this Transform t, float x, float y, float z)
	{
		t.localEulerAngles = new Vector3(x, y, z);
	}

	#endregion Transforms

	#region Objects

	/// <summary>
	/// Instantiates the prefab under the parent and returns the component T of the new object.
	/// </summary>
	public static T AddUIObject<T>(GameObject parent, GameObject prefab) where T : Component
	{
		GameObject instance = AddUIObject(parent, prefab);
		return (instance != null) ? instance.GetComponent<T>() : null;
	}

	public static GameObject AddUIObject(GameObject parent, GameObject prefab)
	{
		if(prefab == null)
		{
			Log.PrintError("UITools.AddUIObject: no prefab to add under " + (parent != null ? parent.name : "null"));
			return null;
		}

		return NGUITools.AddChild(parent, prefab);
	}

	/// <summary>
	/// Loads the prefab at the Resources path and instantiates it under the parent.
	/// </summary>
	public static GameObject AddUIObject(GameObject parent, string prefabPath)
	{
		return AddUIObject(parent, (GameObject)Resources.Load(prefabPath, typeof(GameObject)));
	}

	/// <summary>
	/// Spawns the effect prefab at the Resources path under the placeholder.
	/// </summary>
	public static GameObject SpawnUIEffect(string prefabPath, GameObject placeholder)
	{
		return AddUIObject(placeholder, prefabPath);
	}

	public static bool IsGameObjectActive(GameObject go)
	{
		return go.activeSelf;
	}

	public static void SetGameObjectActiveState(GameObject go, bool state)
	{
		if(go.activeSelf != state)
		{
			go.SetActive(state);
		}
	}

	public static void SetCameraState(UICamera camera, bool state)
	{
		SetGameObjectActiveState(camera.gameObject, state);
	}

	public static void SetCameraState(Camera camera, bool state)
	{
		SetGameObjectActiveState(camera.gameObject, state);
	}

	public static bool IsCameraActive(UICamera camera)
	{
		return camera.enabled && camera.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Calls the functor for each direct child of the parent.
	/// </summary>
	public static void ForEachChild(Transform parent, ProcessChild functor)
	{
		for(int i = 0; i < parent.childCount; i++)
		{
			functor(parent.GetChild(i));
		}
	}

	/// <summary>
	/// Calls the functor for every widget on the transform and below it, inactive ones included.
	/// </summary>
	public static void ForEachWidget(Transform root, ProcessWidget functor)
	{
		UIWidget[] widgets = root.GetComponentsInChildren<UIWidget>(true);
		for(int i = 0; i < widgets.Length; i++)
		{
			functor(widgets[i]);
		}
	}

	public static void ForceAllWidgetsUpdate(Transform root)
	{
		ForEachWidget(root, markWidgetAsChanged);
	}

	private static void markWidgetAsChanged(UIWidget widget)
	{
		widget.MarkAsChanged();
	}

	/// <summary>
	/// After a re-parenting, makes the widgets on the transform (and below it when bRecursive) look
	/// up their panel again.
	/// </summary>
	public static void UpdatePanelLink(Transform t, bool bRecursive)
	{
		UIWidget[] widgets = bRecursive ? t.GetComponentsInChildren<UIWidget>(true) : t.GetComponents<UIWidget>();
		for(int i = 0; i < widgets.Length; i++)
		{
			UIWidget widget = widgets[i];
			UIPanel oldPanel = widget.panel;
			UIPanel newPanel = UIPanel.Find(widget.cachedTransform);
			if(oldPanel != newPanel)
			{
				if(oldPanel != null)
					oldPanel.RemoveWidget(widget);
				if(newPanel != null)
					newPanel.AddWidget(widget);
			}
			widget.MarkAsChanged();
		}
	}

	#endregion Objects

	#region Widgets

	public static void SetWidgetAlpha(UIWidget widget, float alpha)
	{
		if(widget.alpha != alpha)
		{
			widget.alpha = alpha;
		}
	}

	public static void SetWidgetColor(UIWidget widget, float r, float g, float b, float a)
	{
		widget.color = new Color(r, g, b, a);
	}

	public static float getLabelWidth(UILabel label)
	{
		return label.relativeSize.x * label.cachedTransform.localScale.x;
	}

	public static float getLabelHeight(UILabel label)
	{
		return label.relativeSize.y * label.cachedTransform.localScale.y;
	}

	private static Vector2 getLayoutSize()
	{
		UIRoot root = UIRoot.Root;
		return (root != null) ? new Vector2(root.activeWidth, root.activeHeight) : new Vector2(UIQuality.ReferenceWidth, UIQuality.ReferenceHeight);
	}

	/// <summary>
	/// Stretches a window shade (the screenshot backdrop) over the whole screen.
	/// </summary>
	public static void ScaleShade(UITexture shade)
	{
		Vector2 size = getLayoutSize();
		SetScaleXY(shade.cachedTransform, size.x, size.y);
	}

	/// <summary>
	/// Stretches the tutorial shade over the whole screen, like the window shade it lies on.
	/// </summary>
	public static void ScaleTutorialShade(UITexture tutorialShade)
	{
		ScaleShade(tutorialShade);
	}

	public static void ConfigureProgressBar(UISlicedProgressBar progressBar, float minValue, float maxValue, float value)
	{
		progressBar.MinValue = minValue;
		progressBar.MaxValue = maxValue;
		progressBar.Value = value;
	}

	/// <summary>
	/// Lays out "label, icon, value label" in a line, keeping the gaps measured at start
	/// (iconXOffset after the label text, valueLabelXOffset from the icon to the value label), and
	/// centres the line over the progress bar background. The labels and the icon are placed by
	/// their left edge, as the offsets were measured.
	/// </summary>
	public static void RepositionWeightGroup(UILabel label, UILabel valueLabel, UISprite icon, Transform progressBar, UISprite background, float iconXOffset, float valueLabelXOffset)
	{
		float labelWidth = getLabelWidth(label);
		float groupWidth = labelWidth + iconXOffset + valueLabelXOffset + getLabelWidth(valueLabel);

		// The background lies in the progress bar's space; its centre is taken from its pivot.
		Transform backgroundTransform = background.cachedTransform;
		float backgroundCenter = backgroundTransform.localPosition.x + (background.pivotOffset.x + 0.5f) * backgroundTransform.localScale.x;
		float center = progressBar.localPosition.x + backgroundCenter * progressBar.localScale.x;

		float x = Mathf.Round(center - groupWidth * 0.5f);
		RepositionX(label.cachedTransform, x, true);
		RepositionX(icon.cachedTransform, x + labelWidth + iconXOffset, true);
		RepositionX(valueLabel.cachedTransform, x + labelWidth + iconXOffset + valueLabelXOffset, true);
	}

	#endregion Widgets

	#region Screen and UI positions

	/// <summary>
	/// Scales a distance given in pixels of a 768 high screen to the current screen.
	/// </summary>
	public static float PlatformScale(float value)
	{
		return value * Screen.height / PlatformReferenceHeight;
	}

	/// <summary>
	/// UI units per screen pixel.
	/// </summary>
	public static float ScreenToUIMultiplier
	{
		get
		{
			return UIQuality.IsWindows() ? 2f : UIQuality.GetMultiplier(false);
		}
	}

	/// <summary>
	/// Screen point to UI units around the centre of the root (2048x1536, or the active size with
	/// flexible scaling).
	/// </summary>
	public static Vector2 ConvertScreenPointToUIPosition(Vector2 screenPoint)
	{
		float multiplier = ScreenToUIMultiplier;
		float halfWidth = UIQuality.ReferenceWidth * 0.5f;
		float halfHeight = UIQuality.ReferenceHeight * 0.5f;

		if(UIRoot.Root != null && UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
		{
			halfWidth = UIRoot.Root.activeWidth * 0.5f;
			halfHeight = UIRoot.Root.activeHeight * 0.5f;
		}

		return new Vector2(screenPoint.x * multiplier - halfWidth, screenPoint.y * multiplier - halfHeight);
	}

	public static Vector2 ConvertWorldPointToUIPosition(Camera camera, Vector3 worldPoint)
	{
		Vector3 screenPoint = camera.WorldToScreenPoint(worldPoint);
		return ConvertScreenPointToUIPosition(new Vector2(screenPoint.x, screenPoint.y));
	}

	/// <summary>
	/// Cursor (first touch, or the mouse) in UI units.
	/// </summary>
	public static Vector2 GetCursorPos()
	{
		Vector2 screenPoint = (Input.touchCount > 0) ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		return ConvertScreenPointToUIPosition(screenPoint);
	}

	/// <summary>
	/// World position, for a UI object, of the point that the world camera shows at worldPoint;
	/// zOffset is the distance in front of the UI camera.
	/// </summary>
	public static Vector3 ProjectWorldPointToUIPosition(Vector3 worldPoint, Camera worldCamera, UICamera uiCamera, float zOffset = 0f)
	{
		Vector3 screenPoint = worldCamera.WorldToScreenPoint(worldPoint);
		screenPoint.z = zOffset;
		return uiCamera.GetComponent<Camera>().ScreenToWorldPoint(screenPoint);
	}

	#endregion Screen and UI positions

	#region Screenshots and atlases

	/// <summary>
	/// Renders the camera into the texture. Later passes keep what is already there and draw over it.
	/// </summary>
	public static void Render2Texture(Camera camera, RenderTexture rt, bool firstPass)
	{
		RenderTexture oldTarget = camera.targetTexture;
		CameraClearFlags oldClearFlags = camera.clearFlags;

		camera.targetTexture = rt;
		if(firstPass == false)
		{
			camera.clearFlags = CameraClearFlags.Depth;
		}

		camera.Render();

		camera.clearFlags = oldClearFlags;
		camera.targetTexture = oldTarget;
	}

	private static int compareCameraDepth(Camera a, Camera b)
	{
		return a.depth.CompareTo(b.depth);
	}

	/// <summary>
	/// Renders the active cameras, lowest depth first, into the texture; with bUICamerasOnly only
	/// the cameras that draw the UI.
	/// </summary>
	private static void renderCameras(RenderTexture rt, bool bUICamerasOnly, Camera firstCamera)
	{
		List<Camera> cameras = new List<Camera>(Camera.allCameras);
		cameras.Sort(compareCameraDepth);

		bool firstPass = true;
		if(firstCamera != null && firstCamera.enabled && firstCamera.gameObject.activeInHierarchy)
		{
			Render2Texture(firstCamera, rt, firstPass);
			firstPass = false;
		}

		for(int i = 0; i < cameras.Count; i++)
		{
			Camera camera = cameras[i];
			if(camera == firstCamera || camera.targetTexture != null || camera.enabled == false || camera.gameObject.activeInHierarchy == false)
			{
				continue;
			}

			if(bUICamerasOnly && camera.GetComponent<UICamera>() == null)
			{
				continue;
			}

			Render2Texture(camera, rt, firstPass);
			firstPass = false;
		}
	}

	/// <summary>
	/// Screenshot of what is shown: the scene (the action screen camera first when asked to find
	/// it) and the UI over it.
	/// </summary>
	public static void MakeScreenshot(RenderTexture rt, Camera sceneCamera = null, bool autoFindActionScreenCamera = false)
	{
		if(sceneCamera == null && autoFindActionScreenCamera && ActionScreenCamera.S != null)
		{
			sceneCamera = ActionScreenCamera.S.GetComponent<Camera>();
		}

		renderCameras(rt, false, sceneCamera);
	}

	/// <summary>
	/// Screenshot of a window for the transition animation: a utility window lies over the scene,
	/// so the scene is taken too; other windows cover the screen and only the UI is taken.
	/// </summary>
	public static void MakeWindowScreenshot(RenderTexture rt, bool bUtilityWindow)
	{
		renderCameras(rt, bUtilityWindow == false, null);
	}

	/// <summary>
	/// Frees the textures of the named atlases (bClear) or gives them back (!bClear).
	/// </summary>
	public static void ClearSomeAtlasTexture(string[] atlasNames, bool bClear)
	{
		UnityEngine.Object[] atlases = Resources.FindObjectsOfTypeAll(typeof(UIAtlas));
		for(int i = 0; i < atlases.Length; i++)
		{
			UIAtlas atlas = (UIAtlas)atlases[i];
			if(Array.IndexOf(atlasNames, atlas.name) < 0 || atlas.spriteMaterial == null)
			{
				continue;
			}

			if(bClear)
			{
				Texture texture = atlas.spriteMaterial.mainTexture;
				if(texture != null)
				{
					clearedAtlasTextures[atlas.name] = texture;
					atlas.spriteMaterial.mainTexture = null;
					Resources.UnloadAsset(texture);
				}
			}
			else
			{
				Texture texture;
				if(clearedAtlasTextures.TryGetValue(atlas.name, out texture))
				{
					atlas.spriteMaterial.mainTexture = texture;
					clearedAtlasTextures.Remove(atlas.name);
				}
			}
		}
	}

	#endregion Screenshots and atlases

	#region Texts

	public static string GetDays(TimeSpan time)
	{
		return time.Days + Localization.Instance.Get("Global.DaysAbbreviation");
	}

	public static string GetHours(TimeSpan time)
	{
		return time.Hours + Localization.Instance.Get("Global.HoursAbbreviation");
	}

	public static string GetMinutes(TimeSpan time)
	{
		return time.Minutes + Localization.Instance.Get("Global.MinutesAbbreviation");
	}

	public static string GetSeconds(TimeSpan time)
	{
		return time.Seconds + Localization.Instance.Get("Global.SecondsAbbreviation");
	}

	/// <summary>
	/// Remaining time by its two or three largest units: "2d 5h", "5h 3m 10s", "3m 10s";
	/// bSkipSeconds leaves the seconds out.
	/// </summary>
	public static string BuildRemainingActionTime(TimeSpan time, bool bSkipSeconds = false)
	{
		if(time.Days > 0)
		{
			return GetDays(time) + " " + GetHours(time);
		}

		string text = (time.Hours > 0) ? GetHours(time) + " " + GetMinutes(time) : GetMinutes(time);
		return bSkipSeconds ? text : text + " " + GetSeconds(time);
	}

	/// <summary>
	/// Progress bar value as a whole number.
	/// </summary>
	public static string BuildProgressBarValue(float value)
	{
		return Mathf.RoundToInt(value).ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Price with its thousands grouped: 1250000 gives "1,250,000".
	/// </summary>
	public static string ConvertPrice(int price)
	{
		return price.ToString("#,0", CultureInfo.InvariantCulture);
	}

	private static readonly int[] romanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] romanDigits = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	public static string ConvertToRomanNumerals(int number)
	{
		StringBuilder result = new StringBuilder();
		for(int i = 0; i < romanValues.Length; i++)
		{
			while(number >= romanValues[i])
			{
				result.Append(romanDigits[i]);
				number -= romanValues[i];
			}
		}

		return result.ToString();
	}

	#endregion Texts
}
