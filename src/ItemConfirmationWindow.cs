/*
 * Shows a modal confirmation for one item, with a title, a description, an icon and action and
 * cancel buttons. The window is configured through static properties that must be set before
 * AddToScene pushes it, because Awake and Start read them. One window exists at a time through
 * Instance, which AddToScene sets and OnDestroy clears. Every way of closing goes through
 * closeWindow, which starts the exit transition; the action and cancel callbacks are queued to run
 * when that animation ends, not at the moment of the click.
 */
using System;
using UnityEngine;

public class ItemConfirmationWindow : MonoBehaviour
{
    public UISprite Background;
    public UIEquipmentButton Equipment;
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UIComplexImageButton CancelButton;
    public UILabel DescriptionLabel;
    public UILabel TitleLabel;
    public UIInteractiveCollision globalCollision;
    public UITexture Image;
    public UITexture Shade;

    public static Item CurrentItem { get; set; }
    public static string TitleText { get; set; }
    public static string DescriptionText { get; set; }
    public static string ActionButtonText { get; set; }
    public static string CancelButtonText { get; set; }
    public static ActionButtonClick OnClick { get; set; }
    public static ActionButtonClick OnCancelled { get; set; }

    public static UITexture WindowShade { get { return Instance.Shade; } }

    public delegate void ActionButtonClick();

    public static ItemConfirmationWindow Instance { get; set; }

    public static void AddToScene()
    {
        // A second call while the window is open does nothing. The fitting-mode ship view stays
        // paused while the modal is open and is resumed in RemoveFromScene.
        if (Instance != null) return;
        if (FittingModeControler.Instance.IsShipVisible) FittingModeControler.Instance.ShipView.Pause();
        Instance = WindowManager.PushWindow<ItemConfirmationWindow>("Prefabs/UI/Common/ItemConfirmationWindow", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        // Returns unless this window is on top, so a repeated call cannot pop another window.
        if (!WindowManager.IsOnTop<ItemConfirmationWindow>()) return;

        if (FittingModeControler.Instance.IsShipVisible) FittingModeControler.Instance.ShipView.Resume();
        WindowManager.PopWindow<ItemConfirmationWindow>(true);
    }

    public static void ProcessBackButton()
    {
        // Requires an open window, since Instance is null otherwise.
        Instance.closeWindow();
    }

    private void Awake()
    {
        CloseButton.onClick = onCloseButtonClick;
        CancelButton.onClick = onCancelButtonClick;
        ActionButton.onClick = onActionButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;

        // A missing title or description falls back to a placeholder string.
        TitleLabel.text = (TitleText == null || TitleText.Length == 0) ? "//TODO: localization!" : TitleText;
        DescriptionLabel.text = (DescriptionText == null || DescriptionText.Length == 0) ? "//TODO: localization!" : DescriptionText;
        Equipment.Clickable = false;

        // Equipment icons show no amount; other items show their bag amount in text slot 3.
        var amountStr = CurrentItem.IsEquipmentIcon ? string.Empty : CurrentItem.Bag.Amount.ToString();
        Equipment.SetText(3, amountStr);

        UIAnchor anchorComponent = this.GetComponentInChildren<UIAnchor>();
        anchorComponent.UpdateAndDeactivate();
        UITools.ScaleShade(Shade);
    }

    private void Start()
    {
        CancelButton.SetText(CancelButtonText);
        ActionButton.SetText(ActionButtonText);

        var isShip = CurrentItem.Type == ItemType.Ship;
        Equipment.Type = CurrentItem.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
        Equipment.Quality = CurrentItem.Quality;
        // Ships use a separate texture loaded from the ship icons folder, with the sprite set to
        // "dummy". The Image is visible only for ships.
        Equipment.SpriteName = isShip ? "dummy" : CurrentItem.Icon;

        Image.Visible = isShip;
        if (isShip)
        {
            UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath() + "/Icons/Ships/", CurrentItem.Icon, "noIcon");
            Image.MarkAsChangedLite();
        }
    }

    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(Image);
        // Clearing Instance lets AddToScene open the window again.
        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onActionButtonClick(UIComplexImageButton button)
    {
        // The callback is stored on the transition manager and runs after the closing animation;
        // without a callback, the window just closes.
        if (OnClick != null)
        {
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                OnClick();
            };
        }
        closeWindow();
    }

    private void onCancelButtonClick(UIComplexImageButton button)
    {
        if (OnCancelled != null)
        {
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                OnCancelled();
            };
        }
        closeWindow();
    }

    private void onGlobalCollisionClick()
    {
        closeWindow();
    }

    private void closeWindow()
    {
        UITransitionManager.Instance.StartTransition<ItemConfirmationWindow>(false);
    }

}
