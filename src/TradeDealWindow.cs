/*
 * A singleton trade dialog that shows a localized deal caption, the player's game money and a
 * price label recomputed as Amount times the static Price whenever Amount is set. AddToScene
 * pushes it as a fullscreen modal window only when no instance exists, opening and closing run
 * through UI transitions, and OnDestroy clears the static instance.
 */
using UnityEngine;

public class TradeDealWindow : BaseDealWindow, IDragAndDropController
{
	public UILabel DealLabel;

	public UILabel PriceLabel;

	public UILabel ResourcesLabel;

	public UILabel ResourcesValueLabel;

	public override float Amount
	{
		set
		{
			base.Amount = value;
			// For example, Amount 3 and Price 20 show "60"; Amount is read back through the
			// inherited getter.
			PriceLabel.text = (Amount * (float)Price).ToString();
		}
	}

	public static int Price { get; set; }

	public static UITexture WindowShade
	{
		get
		{
			// Requires an open window, because Instance is null before AddToScene and after
			// OnDestroy.
			return Instance.Shade;
		}
	}

	public static TradeDealWindow Instance { get; set; }

	public static void AddToScene()
	{
		if (!(Instance != null))
		{
			Instance = WindowManager.PushWindow<TradeDealWindow>("Prefabs/UI/Trading/TradeDealWindow", WindowManager.ShowFlags.Fullscreen | WindowManager.ShowFlags.Modal);
		}
	}

	public static void RemoveFromScene()
	{
		// Pops the window only when it is topmost, so any window above it stays.
		if (WindowManager.IsOnTop<TradeDealWindow>())
		{
			WindowManager.PopWindow<TradeDealWindow>();
		}
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	protected override void Awake()
	{
		DealLabel.text = Localization.Instance.Get("TradeDealWindow.Deal");
		ResourcesLabel.text = Localization.Instance.Get("TradeDealWindow.AvailableResources");
		ResourcesValueLabel.text = PlayerContext.S.GameMoney.ToString();
		base.Awake();
	}

	protected override string GetInsufficientInventorySpaceMessage()
	{
		return Localization.Instance.Get("Trade.NotEnoughInventorySpace");
	}

	protected override void openWindow()
	{
		UITransitionManager.Instance.StartTransition<TradeDealWindow>(true);
	}

	protected override void closeWindow()
	{
		UITransitionManager.Instance.StartTransition<TradeDealWindow>(false);
	}

	private void OnDestroy()
	{
		// Clearing the instance lets the next AddToScene push a new window.
		Instance = null;
	}
}
