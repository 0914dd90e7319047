/*
 * Modal offer window for a real-money pack described by the static ActionInfo, which must be set
 * before the window is created. Awake fills the text, the price button and the item table, and
 * Update refreshes the countdown every frame. The action button starts a store purchase once bank
 * data has arrived. RemoveFromScene pops the window and brings back the global menu.
 */
using System;
using System.Globalization;
using UnityEngine;
using System.Linq;

using Data;
using Rewards;

public class InAppWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UISprite TimerIcon;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UILabel ProposalLabel;
	public UILabel ActionLabel;
	public UILabel TimerLabel;
	public UITexture Shade;
	public UITexture TutorialShade;
	public UITexture BackgroundImage;
	public UITable ItemsTable;
	
	public static InAppWindow Instance
	{
		get;
		set;
	}

	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}
	
	public static DirectItemBuyAction ActionInfo
	{
		get;
		set;
	}

	public static void AddToScene()
	{
		Instance = WindowManager.PushWindow<InAppWindow>("Prefabs/UI/Actions/InAppWindow", WindowManager.ShowFlags.Modal);
		UIGlobalMenu.Instance.Hidden = true;
	}
	
	public static void RemoveFromScene()
	{
		if(!WindowManager.IsOnTop<InAppWindow>())
		{
			return;
		}
		
		WindowManager.PopWindow<InAppWindow>(true);
		UIGlobalMenu.Instance.Hidden = false;
		
		if(WindowManager.IsOnTop<FittingModeControler>())
		{
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
		}
	 
		SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		HeaderLabel.text = ActionInfo.Name;
		DescriptionLabel.text = ActionInfo.Description;
		ProposalLabel.text = Localization.Instance.Get("InAppAction.Proposal");
        ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		ActionButton.Phase = (int)ActionButtonModes.GREEN;
		UpdateActionButton();

		// The tutorial shade starts fully transparent.
		TutorialShade.alpha = 0;
		
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Actions/", ActionInfo.BackgroundImage);
		BackgroundImage.UpdateOnce = true;

		GameObject packActionItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Actions/PackActionItem");
		// The loop runs once because count is 1, so only the first item of the reward is shown.
		for(int i = 0, count = 1; i < count; ++i)
		{
			PackActionItem packActionItem = UITools.AddUIObject<PackActionItem>(ItemsTable.gameObject, packActionItemPrefab);
			packActionItem.CurrentItem = ItemUtility.ItemReferences[ActionInfo.Reward.GetItems().First().ItemTemplateID];
		}

		// ActionInfo.Reward must be a MultipleRewards. A RealMoneyReward inside it adds a second
		// entry showing its numeric value.
		Reward realMoneyReward = ((MultipleRewards)ActionInfo.Reward).Rewards.FirstOrDefault(a => a is RealMoneyReward);
		if(realMoneyReward != null)
		{
			PackActionItem packActionItem = UITools.AddUIObject<PackActionItem>(ItemsTable.gameObject, packActionItemPrefab);
			packActionItem.CustomIcon = "Real";
			packActionItem.Quantity = realMoneyReward.GetNumericValue().ToString();
		}

		ItemsTable.Reposition();
		ItemsTable.CenterHorizontally(ItemsTable.cachedTransform.localPosition.x, true);

		UIAnchor anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
	}

	private void OnDestroy()
	{
		UITexturesManager.UnloadTexture(BackgroundImage);

		Instance = null;
	}

	private void Update()
	{
		refreshTime();
	}

	private void refreshTime()
	{
		DirectItemBuyAction action = ActionInfo;
		TimeSpan remTime = action.TimeLeftTillEnd;
		// Negative remaining time is shown as zero.
		if(remTime < TimeSpan.Zero)
		{
			remTime = TimeSpan.Zero;
		}
		TimerLabel.text = UITools.BuildRemainingActionTime(remTime);
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void onActionButtonClick(UIComplexImageButton button)
	{
		// Clicks are ignored until bank data arrives. After that the window always closes, and a
		// buy is requested only when no purchase is in progress and the offer is active now.
		if (!BankUtility.WasDataReceived)
		{
			return;
		}

		if(!SocialStats.S.IsBuyInProgress && ActionInfo.TimeLine.IsActiveNow)
		{
			SocialStats.S.ReportDataActionComplete(ActionInfo.ID, PlayerContext.S.Level);
			SocialStats.S.RequestBuy(ActionInfo.ProductID);
		}
		closeWindow();
	}
	
	private void closeWindow()
	{
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.StartTransition<InAppWindow>(false);
	}

	public void UpdateActionButton()
	{
		string price;
		// Without store data the text is DefaultPrice plus " $". Otherwise a store price "4,99"
		// becomes "4.99", is parsed with invariant culture to 4.99 and is formatted with the known
		// currency's format. If the currency code is not a known Currency, the store's localized
		// price string is used.
		if (!BankUtility.WasDataReceived || !BankUtility.NonBankEntryProductData.ContainsKey(ActionInfo.ProductID))
		{
			price = ActionInfo.DefaultPrice + " $";
		}
		else
		{
			SKProductData product = BankUtility.NonBankEntryProductData[ActionInfo.ProductID];
			double val = 0;
			double.TryParse(product.price.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out val);
			Currency? currency = Useful.TryEnumParse<Currency>(product.currencyCode);
			if (currency != null)
			{
				price = val.ToString(string.Format(EditorParsedData.S.Currencies[currency.Value].Format));
			}
			else
			{
				price = product.localizedPrice;
			}
		}

		ActionButton.SetText(Localization.Instance.Get("Store.PurchaseButton") + " " + price);
	}
	
	enum ActionButtonModes
	{
		DEFAULT = 0,
		GREEN = 1
	}
}
