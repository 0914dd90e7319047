using UnityEngine;


public class UIContractsPanel : UIVisiblePanel
{
    public UIComplexImageButton ContractsButton;
    public UISprite ContractsBackground;

    protected override void Awake()
    {
        base.Awake();

        // The contracts button and its background are kept out of the panel fade, so their
        // visibility is set only through ShowContractsButton.
        SetException(ContractsButton.cachedTransform);
        SetException(ContractsBackground.cachedTransform);

        ContractsButton.onClick = onContractsButtonClick;
        ShowContractsButton(ContractSystemSettings.S.ContractSystemActivationCondition);
    }

    public void ShowContractsButton(bool bVisible)
    {
        ContractsBackground.Visible = bVisible;
        ContractsButton.Visible = bVisible;
        ContractsButton.SetText(bVisible ? Localization.Instance.Get("Contracts.Messages") : string.Empty);
    }

    /// <summary>
    /// From the galaxy view, the same handler is queued to run again after the return transition
    /// ends. In the trading window, the window is closed first. The contracts window then opens on
    /// its messages.
    /// </summary>
    void onContractsButtonClick(UIComplexImageButton button)
    {
        if (WindowManager.IsOnTop<GalaxyWindow>())
        {
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                // the same procedure that was when clicking the button in the Galaxy
                onContractsButtonClick(button);  
            };
            FreeSpaceLevel.S.ReturnFromGalaxy();
            return;
        }else if (WindowManager.IsOnTop<TradingWindow>())
        {
            TradingWindow.RemoveFromScene();
        }
        ContractsController.RequestedMode = ContractsController.Modes.MESSAGES;
        UITransitionManager.Instance.StartTransition<ContractsController>(true);
    }



}
