/*
 * Shows a modal info dialog with an icon, title, description, optional quantity and an OK button.
 * Callers set the static properties first, then call AddToScene. It pushes the prefab through
 * WindowManager, and Awake copies those values into the widgets when the prefab is instantiated.
 * Instance points at the live window until OnDestroy clears it. Only the OK button passes the
 * one-shot OkButtonClick callback to UITransitionManager as the transition's end action. The close
 * button, the background collision and the back button all close the window without it.
 */
using UnityEngine;

public class InfoWindow : MonoBehaviour
{
    #region Logic

    public static bool LargeFrameMode { get; set; }

    public static string IconSpriteName { get; set; }
    public static string TitleText { get; set; }
    public static string DescriptionText { get; set; }
    public static string QuantityText { get; set; }
    public static string OkButtonText { get; set; }

    public static System.Action OkButtonClick { get; set; }

    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    public static InfoWindow Instance { get; set; }

    /// <summary>
    /// Creates the window.
    /// </summary>
    public static void AddToScene()
    {
        // A second call while a window exists does nothing. Static values changed after that do
        // not reach the open window, because Awake has already read them.
        if (Instance != null)
        {
            return;
        }
        
        Instance = WindowManager.PushWindow<InfoWindow>("Prefabs/UI/Common/InfoWindow");
    }

    public static void RemoveFromScene()
    {
        // If some other window is on top of this one, nothing is popped and the info window stays
        // open.
        if (WindowManager.IsOnTop<InfoWindow>())
        {
            WindowManager.PopWindow<InfoWindow>(true);
            return;
        }
    }

    /// <summary>
    /// The enum values are used as the Frame sprite's phase index: DEFAULT is 0 and LARGE is 1.
    /// </summary>
    private enum FrameTypes
    {
        DEFAULT,
        LARGE
    }

    private void Awake()
    {
        CloseButton.onClick = (b) => { onGlobalCollisionClick(); };
        OKButton.onClick = onOkButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;

        // These assignments read the static properties set before AddToScene, so they must be
        // filled in before the window is pushed.
        OKButton.SetText(OkButtonText);
        TitleLabel.text = TitleText;
        DescriptionLabel.text = DescriptionText;
        // A null quantity shows an empty label. The plate below is shown only for a non-null,
        // non-empty quantity.
        QuantityLabel.text = QuantityText != null ? QuantityText : string.Empty;
        Frame.Phase = LargeFrameMode ? (int)FrameTypes.LARGE : (int)FrameTypes.DEFAULT;
        Icon.spriteName = IconSpriteName;
        Plate.Visible = QuantityText != null && QuantityText.Length > 0;
        if (LargeFrameMode)
        {
            // Shifts the icon by LargeFrameIconOffset from its prefab position. For example, local
            // (10, 20) with offset (5, -3) becomes (15, 17).
            UITools.RepositionXY(Icon.cachedTransform, Icon.cachedTransform.localPosition.x + LargeFrameIconOffset.x, Icon.cachedTransform.localPosition.y + LargeFrameIconOffset.y);
        }

        var anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
    }
    
    private void OnDestroy()
    {
        Instance = null;
    }

    void onOkButtonClick(UIComplexImageButton button)
    {
        if (OkButtonClick != null)
        {
            // The callback runs when the closing transition ends, not at the moment of the click.
            // It is then cleared so that a later window without its own callback cannot run it
            // again.
            UITransitionManager.Instance.AnimationEndAction = OkButtonClick;
            OkButtonClick = null;
        }
        else
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        }

        UITransitionManager.Instance.StartTransition<InfoWindow>(false);
    }

    void onGlobalCollisionClick()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.StartTransition<InfoWindow>(false);
    }

    public static void ProcessBackButton()
    {
        // Expects an open window, because Instance is dereferenced without a check.
        Instance.onGlobalCollisionClick();
    }

    #endregion

    #region UI Implementation

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UISprite Frame;
    public UISprite Icon;
    public UISprite Plate;
    public UILabel DescriptionLabel;
    public UILabel TitleLabel;
    public UILabel QuantityLabel;
    public UIInteractiveCollision globalCollision;
    public UITexture Shade;
    public Vector2 LargeFrameIconOffset = Vector2.zero;

    #endregion
}
