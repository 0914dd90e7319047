using UnityEngine;

/// <summary>
/// Top-most window that darkens the whole screen under a shade; while it is on top UIGlobal counts
/// a top-most window as open. Back closes it.
/// </summary>
public class DarkShadowWindow : MonoBehaviour
{
	public UITexture Shade;

	public static DarkShadowWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<DarkShadowWindow>(UIPaths.CommonPrefabs + "DarkShadowWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<DarkShadowWindow>())
		{
			return;
		}

		WindowManager.PopWindow<DarkShadowWindow>();
	}

	public static void ProcessBackButton()
	{
		UITransitionManager.Instance.StartTransition<DarkShadowWindow>(false);
	}

	private void Awake()
	{
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}
}
