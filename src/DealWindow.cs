/*
 * Keeps at most one amount picker alive through the static Instance. AddToScene pushes the prefab
 * as a fullscreen modal only when none exists, and RemoveFromScene pops it only while it is the
 * topmost window. OnDestroy clears Instance so the next AddToScene builds a new window. Opening
 * and closing go through the transition manager rather than the window stack.
 */
using UnityEngine;

/// <summary>
/// Amount picker for moving items between the station warehouse and the inventory; unlike
/// TradeDealWindow it shows no price.
/// </summary>
public class DealWindow : BaseDealWindow
{
	public static DealWindow Instance { get; private set; }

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

		Instance = WindowManager.PushWindow<DealWindow>(UIPaths.TradingWindowPrefabs + "DealWindow", WindowManager.ShowFlags.Fullscreen | WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (WindowManager.IsOnTop<DealWindow>())
		{
			WindowManager.PopWindow<DealWindow>();
		}
	}

	public static void ProcessBackButton()
	{
		// Requires an open window, because Instance is used without a null check.
		Instance.closeWindow();
	}

	protected override string GetInsufficientInventorySpaceMessage()
	{
		return Localization.Instance.Get("Trade.NotEnoughInventorySpace");
	}

	protected override void openWindow()
	{
		UITransitionManager.Instance.StartTransition<DealWindow>(true);
	}

	protected override void closeWindow()
	{
		UITransitionManager.Instance.StartTransition<DealWindow>(false);
	}

	private void OnDestroy()
	{
		Instance = null;
	}
}
