/*
 * Shows a modal info window for one ability. Callers set the static CurrentAbility, TitleText and
 * DescriptionText before AddToScene, because Awake reads the texts and Start loads the ability's
 * icon. Opening pauses the fitting ship view and closing resumes it. Close, OK and a click on the
 * global collision area all start the same closing transition, and OnDestroy unloads the icon and
 * clears Instance.
 */
using UnityEngine;

public class AbilityInfoWindow : MonoBehaviour
{
    public UISlicedSprite Background;
    public UIEquipmentButton Equipment;
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UILabel DescriptionLabel;
    public UILabel TitleLabel;
    public UIInteractiveCollision globalCollision;
    public UITexture Image;
    public UITexture Shade;

    public static AbilityStaticInfo CurrentAbility { get; set; }
    public static string TitleText { get; set; }
    public static string DescriptionText { get; set; }

    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    public static AbilityInfoWindow Instance { get; set; }

    /// <summary>
    /// Only one window exists at a time: a call made while Instance exists is ignored.
    /// </summary>
    public static void AddToScene()
    {
        if (Instance != null)
            return;

        if (FittingModeControler.Instance.IsShipVisible)
            FittingModeControler.Instance.ShipView.Pause();

        Instance = WindowManager.PushWindow<AbilityInfoWindow>("Prefabs/UI/Common/AbilityInfoWindow",
            WindowManager.ShowFlags.Modal);
    }

    /// <summary>
    /// Ignored unless this window is on top.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<AbilityInfoWindow>())
            return;

        if (FittingModeControler.Instance.IsShipVisible)
            FittingModeControler.Instance.ShipView.Resume();

        WindowManager.PopWindow<AbilityInfoWindow>();
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void Awake()
    {
        TitleLabel.Initialize();   
        DescriptionLabel.Initialize();

        CloseButton.onClick = onCloseButtonClick;
        OKButton.onClick = onCloseButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;

        DescriptionLabel.MakePixelPerfect();
        
        // A null or empty text falls back to a placeholder string.
        TitleLabel.text = TitleText == null || TitleText.Length == 0
                          ? "//TODO: localization!"
                          : TitleText;

        DescriptionLabel.text = DescriptionText == null || DescriptionText.Length == 0
                                ? "//TODO: localization!"
                                : DescriptionText;

        // A description taller than 4 units grows the window. deltaHeight is the extra height
        // scaled by the label, plus 1 when its remainder mod 2 isn't 0, so an odd whole value
        // becomes even (15 becomes 16, half of it 8). The background grows by deltaHeight, the
        // elements above move up by half, and the OK button moves down by half.
        if (DescriptionLabel.relativeSize.y > 4)
        {
            var deltaHeight = (DescriptionLabel.relativeSize.y - 4) * DescriptionLabel.cachedTransform.localScale.y;
            if (deltaHeight % 2 != 0)
                deltaHeight++;
            UITools.SetScaleY(Background.cachedTransform, Background.cachedTransform.localScale.y + deltaHeight);
            UITools.RepositionY(Image.cachedTransform, Image.cachedTransform.localPosition.y + deltaHeight * 0.5f);
            UITools.RepositionY(TitleLabel.cachedTransform, TitleLabel.cachedTransform.localPosition.y + deltaHeight * 0.5f);
            UITools.RepositionY(CloseButton.cachedTransform, CloseButton.cachedTransform.localPosition.y + deltaHeight * 0.5f);
            UITools.RepositionY(Equipment.cachedTransform, Equipment.cachedTransform.localPosition.y + deltaHeight * 0.5f);
            UITools.RepositionY(DescriptionLabel.cachedTransform, DescriptionLabel.cachedTransform.localPosition.y + deltaHeight * 0.5f);
            UITools.RepositionY(OKButton.cachedTransform, OKButton.cachedTransform.localPosition.y - deltaHeight * 0.5f);
        }

        Equipment.Clickable = false;
        Equipment.SetText(3, string.Empty);

        UIAnchor anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();
        UITools.ScaleShade(Shade);
    }

    private void Start()
    {
        OKButton.SetText(Localization.Instance.Get("Global.OK"));
        Equipment.Type = UIEquipmentButton.EquipmentType.CONSUMABLE;
        Equipment.SpriteName = "dummy";
        // Requires CurrentAbility to be set before the window opens.
        UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/Abilities/", CurrentAbility.Icon, null, true);
        Image.MarkAsChangedLite();
    }

    /// <summary>
    /// Unloads the icon loaded in Start and clears Instance, so AddToScene can open a new window.
    /// </summary>
    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(Image);
        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onGlobalCollisionClick()
    {
        closeWindow();
    }

    private void closeWindow()
    {
        UITransitionManager.Instance.StartTransition<AbilityInfoWindow>(false);
    }
}
