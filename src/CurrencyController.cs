using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data;
using UnityEngine;

/// <summary>
/// The bank: one button per bank entry (crystal packs and credit packs), with the store price
/// once the product data has arrived, and the entry's box bonus. A click asks the store for the
/// purchase; the purchase itself is credited by BankUtility when the store confirms it.
/// </summary>
public class CurrencyController : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UILabel HeaderLabel;
	public UITable CrystalsTable;
	public UITable CreditsTable;
	public UITexture Shade;
	public UITexture TutorialShade;

	private readonly List<UIComplexImageButton> entryButtons = new List<UIComplexImageButton>();

	public static CurrencyController Instance { get; private set; }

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

		Instance = WindowManager.PushWindow<CurrencyController>(UIPaths.CurrencyPrefabs + "CurrencyWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<CurrencyController>())
		{
			return;
		}

		WindowManager.PopWindow<CurrencyController>();

		if (UIStatusBar.Instance != null)
		{
			UIStatusBar.Instance.AddCurrencyButton.Checked = false;
		}
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		HeaderLabel.text = Localization.Instance.Get("Bank.Title");

		GameObject prefab = (GameObject)Resources.Load(UIPaths.CurrencyPrefabs + "BankEntryButton", typeof(GameObject));
		// Entries keep the designer's row and column order inside each table.
		foreach (BankEntryInfo entry in EditorParsedData.S.BankEntries.Values.OrderBy(a => a.Row).ThenBy(a => a.Column))
		{
			UITable table = entry.IsCrystals ? CrystalsTable : CreditsTable;
			UIComplexImageButton button = UITools.AddUIObject<UIComplexImageButton>(table.gameObject, prefab);
			Useful.SetLayerRecursively(button.gameObject, table.gameObject.layer);
			button.UserData = entry;
			button.onClick = onEntryButtonClick;
			entryButtons.Add(button);
		}
		CrystalsTable.Reposition();
		CreditsTable.Reposition();

		UpdateInfo();

		if (TutorialShade != null)
		{
			TutorialShade.alpha = 0f;
			UITools.ScaleTutorialShade(TutorialShade);
		}
		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Refreshes every entry: amount, price, bonus text and best-buy mark. Called again when the
	/// store data arrives or a box bonus action starts or ends.
	/// </summary>
	public void UpdateInfo()
	{
		foreach (UIComplexImageButton button in entryButtons)
		{
			BankEntryInfo entry = (BankEntryInfo)button.UserData;
			BankEntryInfo.BoxBonus box = entry.Bonus as BankEntryInfo.BoxBonus;
			bool bBonus = entry.IsBonusActive || box != null;

			button.SetText(0, entry.Title);
			button.SetText(1, entry.Value.ToString());
			button.SetText(2, GetPrice(entry));
			button.SetText(3, box != null && box.FixedReward != null ? box.FixedRewardDesc : bBonus ? entry.BonusDescription : string.Empty);
			button.Phase = entry.IsBestBuying ? 1 : 0;
			button.Clickable = BankUtility.WasDataReceived;
		}
	}

	/// <summary>
	/// The store's price in the configured format of its currency; until the store data has
	/// arrived, the default price in dollars.
	/// </summary>
	public static string GetPrice(BankEntryInfo entry)
	{
		if (!BankUtility.WasDataReceived || entry.ServerInfo == null)
		{
			return entry.DefaultPrice + " $";
		}

		SKProductData product = entry.ServerInfo;
		double val = 0;
		double.TryParse(product.price.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out val);
		Currency? currency = Useful.TryEnumParse<Currency>(product.currencyCode);
		if (currency != null)
		{
			return val.ToString(string.Format(EditorParsedData.S.Currencies[currency.Value].Format));
		}
		return product.localizedPrice;
	}

	private void onEntryButtonClick(UIComplexImageButton button)
	{
		if (!BankUtility.WasDataReceived || SocialStats.S.IsBuyInProgress)
		{
			return;
		}

		BankEntryInfo entry = (BankEntryInfo)button.UserData;
		// The sale under which the entry is bought is remembered until the purchase is credited.
		SocialStats.S.LastCurrencyMultiplierActionID = SaleActionsManager.S.ActiveActions.OfType<BankSaleAction>().Select(a => (int?)a.ID).FirstOrDefault();
		SocialStats.S.LastBoxBonusActionID = SaleActionsManager.S.ActiveActions.OfType<BonusBoxAction>().Select(a => (int?)a.ID).FirstOrDefault();
		SocialStats.S.RequestBuy(entry.AppleID);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<CurrencyController>(false);
	}
}
