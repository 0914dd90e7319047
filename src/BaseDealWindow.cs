/*
 * Runs a quantity-picker window for buying or selling one item. Callers set the static properties
 * before the window is created, because Awake reads them to fill labels, the icon and the start
 * amount. The slider, the plus and minus buttons, and a click on the slider background all change
 * Amount. Setting Amount recomputes QuantityFactor, which moves the slider button and fills the
 * progress overlay, then refreshes the weight bar and the pop-up. The action button either shows
 * an insufficient-space warning that reopens the window on close, or calls OnSealTheDeal after the
 * close transition. InverseLogic switches the weight math to removing items and turns off the
 * space check.
 */
using System;
using UnityEngine;

public abstract class BaseDealWindow : MonoBehaviour, IDragAndDropController
{
	public delegate void DealConfirmationDelegate(int amount, object UserData);
	/// <summary>
	/// Called with the chosen amount and the UserData captured at click time, once the close
	/// transition ends. When it is null, the action button only closes the window.
	/// </summary>
	public static DealConfirmationDelegate OnSealTheDeal = null;

	/// <summary>
	/// These values are cast to int and used as sprite phases, so their order must match the
	/// sprite's phases.
	/// </summary>
	private enum IconBackgroundTypes
	{ 
		EQUIPMENT_COMMON = 0, 
		EQUIPMENT_ADVANCED,
		EQUIPMENT_RARE,
		CONSUMABLE_COMMON,
		CONSUMABLE_ADVANCED,
		CONSUMABLE_RARE
	}

	/// <summary>
	/// NONE is used for equipment icons, which get no plate.
	/// </summary>
	private enum PlateTypes
	{
		COMMON = 0,
		ADVANCED,
		RARE,
		NONE
	}

	/// <summary>
	/// onActionButtonClick reads the slider button's phase back as the flag that says the amount
	/// does not fit.
	/// </summary>
	private enum SliderModes
	{
		DEFAULT = 0,
		INSUFFICIENT_SPACE
	}
	
	public UISprite ItemBackground;
	public UISprite ItemIcon;
	public UISprite ItemPlate;
	public UISprite WeightIcon;
	public UISprite SliderBackground;
	public UISlicedSprite QuantityProgressOverlay;
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UIComplexImageButton MinusButton;
	public UIComplexImageButton PlusButton;
	public UIComplexImageButton SliderButton;
	public UILabel TitleLabel;
	public UILabel ItemQuantityLabel;
	public UILabel MerchandiseNameLabel;
	public UILabel MerchandiseDescriptionLabel;
	public UILabel QuantityLabel;
	public UILabel QuantityPopUpLabel;
	public UILabel WeightLabel;
	public UILabel WeightValueLabel;
	public UIInteractiveCollision GlobalCollision;
	public UIInteractiveCollision SliderBackgroundCollision;
	public UISlicedProgressBar WeightProgressBar;
	public UITexture TutorialShade;
	public UITexture Shade;
	public UIPanel QuantityPopUpPanel;

	public float xSliderButtonOffset;
	public float xSliderOverlayOffset;

	/// <summary>
	/// Set while dragging so that the Amount setter does not snap the button to the rounded
	/// amount's position. Without it, the button would stay under the cursor instead of snapping.
	/// </summary>
	private bool bDisableSliderButtonReposition = false;
	private float amount;
	private float quantityFactor;
	private float weightIconXOffset;
	private float weightValueLabelXOffset;

	public static string TitleText { get; set; }
	public static string ActionButtonText { get; set; }
	public static int MinAmount { get; set; }
	public static int MaxAmount { get; set; }
	public static int StartAmount { get; set; }
	public static int ItemQuantity { get; set; }
	public static object UserData { get; set; }
	public static Item CurrentItem { get; set; }
	public static bool InverseLogic { get; set; }

	public virtual float Amount 
	{ 
		get 
		{ 
			return amount; 
		}

		set
		{
			amount = value;
			// This maps Amount to 0..1. For example, Min 1, Max 11 and amount 6 give 0.5. When the
			// bounds are equal the result is 0, which avoids dividing by zero.
			QuantityFactor = (MaxAmount == MinAmount) ? 0.0f : (amount - MinAmount) / (MaxAmount - MinAmount);
			QuantityPopUpLabel.text = amount.ToString();
			updateWeights();
			// This runs after QuantityFactor has moved the slider button, so the pop-up follows
			// the button's new x.
			repositionSliderPopUp();
		}
	}

	public float QuantityFactor 
	{
		get 
		{ 
			return quantityFactor; 
		}

		set
		{
			quantityFactor = value;
			updateProgress(quantityFactor);
		}
	}

	private float xMinSliderPos
	{
		get
		{
			// Half the button's collider width plus the offset keeps the button inside the
			// background at its left end.
			return SliderButton.BoxCollision.size.x * 0.5f + xSliderButtonOffset;
		}
	}

	private float xMaxSliderPos
	{
		get
		{
			float xMaxSliderPos = SliderBackground.cachedTransform.localScale.x - SliderButton.BoxCollision.size.x * 0.5f - xSliderButtonOffset;
			// When the background is too narrow, max is forced 2 above min. This keeps the range
			// positive, so the factor math never divides by zero.
			if (xMaxSliderPos < xMinSliderPos)
				xMaxSliderPos = xMinSliderPos + 2.0f;
			return xMaxSliderPos;
		}
	}

	protected virtual void Awake()
	{
		// The gaps are measured from the authored layout so that RepositionWeightGroup can keep
		// them when the label's text width changes.
		weightIconXOffset = WeightIcon.cachedTransform.localPosition.x - WeightLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(WeightLabel);
		weightValueLabelXOffset = WeightValueLabel.cachedTransform.localPosition.x - WeightIcon.cachedTransform.localPosition.x;

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		MinusButton.onClick = onMinusButtonClick;
		PlusButton.onClick = onPlusButtonClick;
		SliderButton.DragAndDropHost = this;
		GlobalCollision.onClick = onGlobalCollisionClick;
		SliderBackgroundCollision.onClick = onSliderBackgroundCollisionClick;

		TitleLabel.text = TitleText;
		WeightLabel.text = Localization.Instance.Get("Fitting.Weight");
		QuantityLabel.text = Localization.Instance.Get("TradeDealWindow.QuantityHeader");
		// Equipment shows no quantity number.
		ItemQuantityLabel.text = CurrentItem.IsEquipmentIcon ? string.Empty : ItemQuantity.ToString();
		ActionButton.SetText(ActionButtonText);
		updateData();
		updateWeights();
		repositionSliderPopUp();
		TutorialShade.alpha = 0.0f;

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
		UITools.ScaleTutorialShade(TutorialShade);
	}

	protected abstract void openWindow();
	
	protected abstract void closeWindow();

	protected abstract string GetInsufficientInventorySpaceMessage();

	private void updateData()
	{
		//icon back
		int bgPhase = (int)IconBackgroundTypes.EQUIPMENT_COMMON;
		switch (CurrentItem.Quality)
		{
			case ItemQuality.Advanced:
				bgPhase = CurrentItem.IsEquipmentIcon ? (int)IconBackgroundTypes.EQUIPMENT_ADVANCED : (int)IconBackgroundTypes.CONSUMABLE_ADVANCED;
				break;
			case ItemQuality.Common:
				bgPhase = CurrentItem.IsEquipmentIcon ? (int)IconBackgroundTypes.EQUIPMENT_COMMON : (int)IconBackgroundTypes.CONSUMABLE_COMMON;
				break;
			case ItemQuality.Rare:
				bgPhase = CurrentItem.IsEquipmentIcon ? (int)IconBackgroundTypes.EQUIPMENT_RARE : (int)IconBackgroundTypes.CONSUMABLE_RARE;
				break;
			default:
				break;
		}
		ItemBackground.Phase = bgPhase;

		//icon
		ItemIcon.spriteName = CurrentItem.Icon;
		ItemIcon.MakePixelPerfect();

		//icon plate
		int plateType = (int)PlateTypes.NONE;
		if (!CurrentItem.IsEquipmentIcon)
		{
			switch (CurrentItem.Quality)
			{
				case ItemQuality.Advanced:
					plateType = (int)PlateTypes.ADVANCED;
					break;
				case ItemQuality.Common:
					plateType = (int)PlateTypes.COMMON;
					break;
				case ItemQuality.Rare:
					plateType = (int)PlateTypes.RARE;
					break;
				default:
					break;
			}
		}
		ItemPlate.Phase = plateType;

		//screen window label
		MerchandiseNameLabel.text = CurrentItem.StoreName;
		MerchandiseDescriptionLabel.text = (CurrentItem.InfoWindowDescription != null) ? CurrentItem.InfoWindowDescription : string.Empty;

		//slider
		Amount = StartAmount;
	}

	private void updateWeights()
	{
		WeightLabel.Initialize();
		WeightValueLabel.Initialize();
		WeightProgressBar.MinValue = 0.0f;
		WeightProgressBar.MaxValue = PlayerContext.S.Inventory.MaxBagsCount;
		// The bar shows the bag count after applying the amount: removed when InverseLogic is set,
		// otherwise added. The range is 0 to MaxBagsCount.
		WeightProgressBar.Value = (InverseLogic) ? PlayerContext.S.Inventory.BagsCountAfterRemovingItem(CurrentItem, (int)Amount) : PlayerContext.S.Inventory.BagsCountAfterAddingItem(CurrentItem, (int)Amount);
		// The warning phase applies only when adding, when the amount exceeds the free space for
		// this item, and when overloading is not allowed.
		SliderButton.Phase = (!InverseLogic && Amount > PlayerContext.S.Inventory.FreeSpaceForItem(CurrentItem) && !PlayerContext.S.IsCargoOverloadingAllowed) ? (int)SliderModes.INSUFFICIENT_SPACE : (int)SliderModes.DEFAULT;
		// The value is truncated to an int before display.
		WeightValueLabel.text = (int)WeightProgressBar.Value + "/" + WeightProgressBar.MaxValue;
		UITools.RepositionWeightGroup(WeightLabel, WeightValueLabel, WeightIcon, WeightProgressBar.cachedTransform, WeightProgressBar.Background, weightIconXOffset, weightValueLabelXOffset);
	}

	private void repositionSliderPopUp()
	{
		UITools.RepositionX(QuantityPopUpPanel.cachedTransform, SliderButton.cachedTransform.localPosition.x);
	}

	private void updateProgress(float quantityFactor)
	{
		if (!bDisableSliderButtonReposition)
		{
			// The target x is the background x plus min plus span times factor, rounded. Odd
			// results below max are bumped to even. With background at 0, min 20, max 220 and
			// factor 0.255, 71 becomes 72.
			float dxSlider = Mathf.Round(SliderBackground.cachedTransform.localPosition.x + xMinSliderPos + (xMaxSliderPos - xMinSliderPos) * quantityFactor);
			if (dxSlider < xMaxSliderPos + SliderBackground.cachedTransform.localPosition.x && dxSlider % 2 != 0.0f)
				dxSlider++;
			UITools.RepositionX(SliderButton.cachedTransform, dxSlider);
		}

		// Fill is 1 minus the distance from the button to the overlay's right end, over the usable
		// width. With overlay scale 300 at x 0, a button 40 wide, offset 0 and the button at 160,
		// the fill is 1-(140/280) = 0.5.
		float progressWidth = QuantityProgressOverlay.cachedTransform.localScale.x - SliderButton.BoxCollision.size.x * 0.5f + xSliderOverlayOffset;
		QuantityProgressOverlay.fillAmount = 1.0f - (QuantityProgressOverlay.cachedTransform.localScale.x - SliderButton.cachedTransform.localPosition.x - QuantityProgressOverlay.cachedTransform.localPosition.x) / progressWidth;
	}

	public void OnDragCallback(GameObject draggedObject, Vector2 delta)
	{
		Vector2 pos = UITools.GetCursorPos();
		// The cursor is converted into this window's local x by subtracting each ancestor's x,
		// starting with this transform. It stops before the first transform that holds a UIAnchor.
		for (Transform transform = this.transform; transform != null; transform = transform.parent)
		{
			if (transform.GetComponent<UIAnchor>())
				break;

			pos.x -= transform.localPosition.x;
		}

		float mouseX = pos.x;

		// The cursor is clamped to the slider track, then snapped to even the same way
		// updateProgress does.
		if (mouseX < SliderBackground.cachedTransform.localPosition.x + xMinSliderPos)
		{
			mouseX = SliderBackground.cachedTransform.localPosition.x + xMinSliderPos;
		}
		else if (mouseX > SliderBackground.cachedTransform.localPosition.x + xMaxSliderPos)
		{
			mouseX = SliderBackground.cachedTransform.localPosition.x + xMaxSliderPos;
		}

		if (mouseX < xMaxSliderPos + SliderBackground.cachedTransform.localPosition.x && mouseX % 2 != 0.0f)
			mouseX++;
		UITools.RepositionX(SliderButton.cachedTransform, mouseX);

		bDisableSliderButtonReposition = true;
		// For example, Min 0, Max 10 and factor 0.34 give Amount 3. The flag is cleared right
		// after, so later changes reposition the button again.
		float factor = (xMaxSliderPos == xMinSliderPos) ? 0.0f : ((mouseX - SliderBackground.cachedTransform.localPosition.x - xMinSliderPos) / (xMaxSliderPos - xMinSliderPos));
		Amount = MinAmount + Mathf.Round(Mathf.Clamp(factor, 0.0f, 1.0f) * (MaxAmount - MinAmount));
		bDisableSliderButtonReposition = false;
	}

	/// <summary>
	/// A drop needs no work because the amount is already set during the drag.
	/// </summary>
	public void OnDropCallback(GameObject draggedObject)
	{
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void onActionButtonClick(UIComplexImageButton button)
	{
		// Captured before closing so that the lambdas use the amount shown at click time.
		int amount = (int) Amount;
		if (!InverseLogic && SliderButton.Phase == (int)SliderModes.INSUFFICIENT_SPACE)
		{
			// The warning opens only after this window's close transition finishes, and closing
			// the warning calls openWindow.
			UITransitionManager.Instance.AnimationEndAction = () =>	
			{
				WarningMessageBox.IconType = WarningMessageBox.IconTypes.NO_CARGO;
				WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
				// The {n} placeholder in the message is replaced with the chosen amount.
				WarningMessageBox.DescriptionText = GetInsufficientInventorySpaceMessage().Replace("{n}", amount.ToString());
				WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
				WarningMessageBox.AllowCancelButton = false;
				WarningMessageBox.OkButtonClick = null;
				WarningMessageBox.OnClosed = () => 
				{
					openWindow();
				};
				UITransitionManager.Instance.StartTransition<WarningMessageBox>(true, null, null);
			};
			closeWindow();
		}
		else
		{
			// The static is copied now so that the deferred callback gets the value from click
			// time, even if UserData is changed later.
			object userData = UserData;
			if (OnSealTheDeal != null)
			{
				UITransitionManager.Instance.AnimationEndAction = () =>	
				{
					OnSealTheDeal(amount, userData);
				};
			}
			closeWindow();
		}	
	}

	private void onMinusButtonClick(UIComplexImageButton button)
	{
		// Plus and minus step by one and stop at the bounds.
		if (Amount > MinAmount)
			Amount--;
	}

	private void onPlusButtonClick(UIComplexImageButton button)
	{
		if (Amount < MaxAmount)
			Amount++;
	}

	private void onGlobalCollisionClick()
	{
		closeWindow();
	}

	private void onSliderBackgroundCollisionClick()
	{
		// A click on the track reuses the drag logic, so the button jumps to the cursor.
		OnDragCallback(null, Vector2.zero);
	}

	/// <summary>
	/// The explicit interface member exposes this component's own gameObject.
	/// </summary>
	GameObject IDragAndDropController.gameObject
	{
		get
		{
			return this.gameObject;
		}
	}
}
