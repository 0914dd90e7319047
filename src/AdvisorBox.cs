/*
 * Shows a modal advisor message whose title, description, fuel cost and action callback are read
 * from static properties when the box wakes, so they must be set before AddToScene. The close
 * button, the background collision and the back button all take one path that closes the box. The
 * action button closes it too, but first hands the stored callback to the transition manager.
 */
using UnityEngine;

public class AdvisorBox : MonoBehaviour
{
    #region components
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UISprite Icon;
	public UILabel DescriptionLabel;
    public UILabel TitleLabel;
	public UIInteractiveCollision globalCollision;
    public UITexture Shade;
    #endregion

    #region properties
    public static string TitleText { get; set; }
    public static string DescriptionText { get; set; }
    public static int FuelCost { get; set; }
	
	public delegate void ClickDelegate();
	public static ClickDelegate ActionButtonClick { get; set; }
	
    public static UITexture WindowShade
    {
        get { return Instance.Shade; }
    }
    #endregion

    #region interface
    public static AdvisorBox Instance { get; set; }

    public static void AddToScene()
    {
        // Only one box is shown at a time; a second request while one exists is dropped.
        if (Instance != null)
            return;

        Instance = WindowManager.PushWindow<AdvisorBox>("Prefabs/UI/Common/AdvisorBox", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<AdvisorBox>())
            return;

        WindowManager.PopWindow<AdvisorBox>(true);
    }

    public static void ProcessBackButton()
    {
        Instance.onGlobalCollisionClick();
    }
    #endregion
    #region unity events
	void Awake()
	{
        CloseButton.onClick = (b) => onGlobalCollisionClick();
        ActionButton.onClick = onActionButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;
        ActionButton.SetText(Localization.Instance.Get("Galaxy.FlightCost"));
		// Text slot 1 of the action button shows the fuel cost next to the flight-cost caption.
		ActionButton.SetText(1, FuelCost.ToString());

        TitleLabel.text = TitleText;
		DescriptionLabel.text = DescriptionText;

		UIAnchor Anchor = GetComponentInChildren<UIAnchor>();
		Anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
	}
    #endregion

    void OnDestroy()
	{
		Instance = null;
	}

	#region events
    private void onActionButtonClick(UIComplexImageButton button)
    {
		if ( ActionButtonClick != null )
		{
			// The callback is copied and the static cleared, so it runs at most once and a later
			// box does not inherit it; it then fires at the end of the closing animation.
			ClickDelegate callback = ActionButtonClick;
			ActionButtonClick = null;

			UITransitionManager.Instance.AnimationEndAction = () => callback();
		}
		else
			UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();

        UITransitionManager.Instance.StartTransition<AdvisorBox>(false);
	}
	
	private void onGlobalCollisionClick()
	{
		UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();

        UITransitionManager.Instance.StartTransition<AdvisorBox>(false);
    }
	#endregion
}
