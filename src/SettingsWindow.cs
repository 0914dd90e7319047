/*
 * Drives a modal settings window that edits three audio volumes and three gameplay toggles stored
 * in GameSettings.S. With Preload set, the first AddToScene only creates the window and Awake
 * hides it by shifting its children off to one side. Later calls push that same instance, take a
 * fresh snapshot of the settings and shift it back into view; RemoveFromScene hides it again
 * before popping. Sliders write GameSettings immediately and reapply volume, and checkboxes are
 * only copied on Apply. closeWindow then either writes the snapshot back or saves, and starts the
 * closing transition.
 */
using System;
using UnityEngine;
using Json = Newtonsoft.Json.Linq;
using Newtonsoft.Json;

/// <summary>
/// Settings dialog for audio volumes and gameplay toggles. Sliders apply volume live, and values
/// captured on open are restored on close or cancel unless Apply saves them.
/// </summary>
public class SettingsWindow : MonoBehaviour
{
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UIComplexImageButton CancelButton;
    public UIComplexImageButton SupportButton;
    public UILabel TitleLabel;
    public UILabel MusicVolumeLabel;
    public UILabel EffectsVolumeLabel;
    public UILabel UIVolumeLabel;
    public UILabel IDLabel;
    public UILabel IDValueLabel;
    public UILabel PrivacyPolicyLabel;
    public UILabel TermsOfUseLabel;
    public UISprite IDOverlay;
    public UISprite LegalOverlay;
    public UISprite PrivacyPolicyUnderline;
    public UISprite TermsOfUseUnderline;
    public UISlicedSlider MusicVolumeSlider;
    public UISlicedSlider EffectsVolumeSlider;
    public UISlicedSlider UIVolumeSlider;
    public GameObject CheckBoxObjects;
    public UIInteractiveCollision PrivacyPollicyCollision;
    public UIInteractiveCollision TermsOfUseCollision;
    public UITexture Shade;
    public UITexture TutorialShade;
    public float xLegalLabelsOffset;

    /// <summary>
    /// Distance added to or subtracted from every child's local X by switchVisibility. Hiding
    /// subtracts it and showing adds it back, so a child at x = 50 goes to -34950 and returns to
    /// 50.
    /// </summary>
    private const float screenShift = 35000f;

    private UIPanel Panel;
    private UICheckboxButton[] checkboxes;
    private float oldMusicVolume;
    private float oldEffectsVolume;
    private float oldUIVolume;
    private bool oldIsAutoSpeedUp;
    private bool oldIsAutoContractsTracking;
    private bool oldIsAlwaysPlayIntro;
    /// <summary>
    /// Set only at the end of Awake. switchVisibility skips the forced widget update until then.
    /// </summary>
    private bool bInitialized;
    /// <summary>
    /// Starts true, so the first switchVisibility call (from Awake when Preload is set) flips it to
    /// false and moves the children by -screenShift.
    /// </summary>
    private bool bVisible = true;

    public static SettingsWindow Instance {get;	set;}
    /// <summary>
    /// True keeps one long-lived instance that is toggled with switchVisibility. False pushes a
    /// newly loaded window each time AddToScene finds no instance.
    /// </summary>
    public static bool Preload {get; set;}

	public static UITexture WindowShade {
		get {
			// Null whenever no instance exists.
			return Instance!=null ? Instance.Shade : null;
		}
	}

    /// <summary>
    /// Preload branch with no instance: only instantiates the prefab under the main UI camera, and
    /// Awake hides it at once. Nothing is pushed or announced yet. A later call takes the else
    /// branch and actually opens the window.
    /// </summary>
    public static void AddToScene()
    {
		if (Preload)
		{
			if (Instance == null)
			{
	            GameObject SettingsPrefab = (GameObject)Resources.Load("Prefabs/UI/Settings/SettingsWindow", typeof(GameObject));
	            SettingsWindow.Instance = UITools.AddUIObject<SettingsWindow>(WindowManager.MainUICamera.gameObject, SettingsPrefab);
			}
			else
			{
				if (FittingModeControler.Instance.IsShipVisible)
				{
					FittingModeControler.Instance.ShipView.Pause();
				}
				
				UIGlobal.OnWindowOpened(Instance);
				
				WindowManager.PushWindow<SettingsWindow>("Prefabs/UI/Settings/SettingsWindow", WindowManager.ShowFlags.Modal, Instance);
				
				// Re-taking the snapshot here makes Cancel restore the values from this opening
				// rather than from when the instance was first built.
				Instance.refreshValues();
				
				// The instance was left hidden by Awake or by RemoveFromScene, so this toggle
				// shows it.
				Instance.switchVisibility();
				
				Instance.TutorialShade.alpha = 0;
			}
		}
		else
		{
			// Without Preload a second call while a window exists does nothing.
			if (Instance == null)
			{
				if (FittingModeControler.Instance.IsShipVisible)
				{
					FittingModeControler.Instance.ShipView.Pause();
				}
				
				Instance = WindowManager.PushWindow<SettingsWindow>("Prefabs/UI/Settings/SettingsWindow", WindowManager.ShowFlags.Modal, null);
				
				UIGlobal.OnWindowOpened(Instance);
			}
		}
    }

    /// <summary>
    /// Returns early unless this window is on top of the WindowManager stack. A preloaded instance
    /// is hidden first so a later AddToScene can reveal it again. The ship view paused in
    /// AddToScene is resumed here.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<SettingsWindow>())
        {
            return;
        }

		if (Preload)
		{
			Instance.switchVisibility();
		}

		if (FittingModeControler.Instance.IsShipVisible)
        {
            FittingModeControler.Instance.ShipView.Resume();
        }

        WindowManager.PopWindow<SettingsWindow>(!Preload);
    }

    public static void ProcessBackButton()
    {
        // Back behaves like Cancel: the snapshot is written back. Instance must exist.
        Instance.closeWindow(true);
    }

    private void Awake()
    {
        IDLabel.Initialize();
        IDValueLabel.Initialize();
        PrivacyPolicyLabel.Initialize();
		TermsOfUseLabel.Initialize();

        TitleLabel.text = Localization.Instance.Get("SettingsWindow.Title");
        MusicVolumeLabel.text = Localization.Instance.Get("SettingsWindow.MusicVolume");
        EffectsVolumeLabel.text = Localization.Instance.Get("SettingsWindow.EffectsVolume");
        UIVolumeLabel.text = Localization.Instance.Get("SettingsWindow.UIVolume");

        // Gap between the end of the ID label and the start of the value label as laid out in the
        // prefab. It is measured before the texts change so the gap survives the new text.
        // Example: value at x = 120, label at x = 0 and 80 wide gives a gap of 40.
        float IDLabelValueOffset = IDValueLabel.cachedTransform.localPosition.x - IDLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(IDLabel);

        IDLabel.text = Localization.Instance.Get("SettingsWindow.UserID");
        IDValueLabel.text = WServerThread.GetUserID();

        // Half the width of label plus gap plus value, used to centre the pair on the overlay.
        // With widths 80 and 100 and gap 40 this is 110; if the computed overlay centre is 0, the
        // label goes to -110 and the value to -110 + 80 + 40 = 10.
        float IDLabelsWidth = UnityEngine.Mathf.Round((UITools.getLabelWidth(IDLabel) + UITools.getLabelWidth(IDValueLabel) + IDLabelValueOffset) * 0.5f);
        float IDOverlayCenter = UnityEngine.Mathf.Round(IDOverlay.cachedTransform.localPosition.x + IDOverlay.cachedTransform.localScale.x * 0.5f);

        UITools.RepositionX(IDLabel.cachedTransform, IDOverlayCenter - IDLabelsWidth);
        UITools.RepositionX(IDValueLabel.cachedTransform, IDLabel.cachedTransform.localPosition.x + UITools.getLabelWidth(IDLabel) + IDLabelValueOffset);

        PrivacyPolicyLabel.text = Localization.Instance.Get("Global.PrivacyPolicy");
        TermsOfUseLabel.text = Localization.Instance.Get("Global.TermsOfService");

        float PrivacyPolicyWidth = UITools.getLabelWidth(PrivacyPolicyLabel);
        float TermsOfUseWidth = UITools.getLabelWidth(TermsOfUseLabel);
        float LegalLabelsWidth = PrivacyPolicyWidth + TermsOfUseWidth + xLegalLabelsOffset;

        // Centres the two legal labels around x = 0. Widths 100 and 140 with offset 20 give a
        // total of 260, so Privacy Policy starts at -130 and Terms of Use at -130 + 100 + 20 =
        // -10, ending at 130.
        UITools.RepositionX(PrivacyPolicyLabel.cachedTransform, -UnityEngine.Mathf.Round(LegalLabelsWidth * 0.5f));
        UITools.RepositionX(TermsOfUseLabel.cachedTransform, UnityEngine.Mathf.Round(PrivacyPolicyLabel.cachedTransform.localPosition.x + PrivacyPolicyWidth + xLegalLabelsOffset));

        // Underlines are stretched by X scale to each label's width and moved to each label's
        // start.
        UITools.SetScaleX(PrivacyPolicyUnderline.cachedTransform, PrivacyPolicyWidth);
        UITools.SetScaleX(TermsOfUseUnderline.cachedTransform, TermsOfUseWidth);
        UITools.RepositionX(PrivacyPolicyUnderline.cachedTransform, PrivacyPolicyLabel.cachedTransform.localPosition.x);
        UITools.RepositionX(TermsOfUseUnderline.cachedTransform, TermsOfUseLabel.cachedTransform.localPosition.x);

        OKButton.SetText(Localization.Instance.Get("SettingsWindow.Apply"));
        CancelButton.SetText(Localization.Instance.Get("SettingsWindow.Cancel"));
		SupportButton.SetText(Localization.Instance.Get("SettingsWindow.Support"));

        // Must be assigned before the switchVisibility call near the end of Awake, which writes
        // Panel.DisableUpdates.
        Panel = GetComponent<UIPanel>();

        CloseButton.onClick = new UIComplexImageButton.ClickDelegate(onCloseButtonClick);
        OKButton.onClick = new UIComplexImageButton.ClickDelegate(onOKButtonClick);
        CancelButton.onClick = new UIComplexImageButton.ClickDelegate(onCancelButtonClick);
		SupportButton.onClick = new UIComplexImageButton.ClickDelegate(onSupportButtonClick);
        PrivacyPollicyCollision.onClick = new UIInteractiveCollision.ClickDelegate(onPrivacyPolicyCollisionClick);
        TermsOfUseCollision.onClick = new UIInteractiveCollision.ClickDelegate(onTermsOfUseCollisionClick);

		TutorialShade.alpha = 0;

        MusicVolumeSlider.MinValue = 0;
        MusicVolumeSlider.MaxValue = 1;

        EffectsVolumeSlider.MinValue = 0;
        EffectsVolumeSlider.MaxValue = 1;

        // Snapshot of the settings used to undo slider and checkbox changes when the window closes
        // without Apply. It is taken in Awake and again each time a reused preloaded instance is
        // reopened.
        oldMusicVolume = GameSettings.S.MusicVolume;
        oldEffectsVolume = GameSettings.S.EffectsVolume;
        oldUIVolume = GameSettings.S.UIVolume;
        oldIsAutoSpeedUp = GameSettings.S.isAutoSpeedUp;
        oldIsAutoContractsTracking = GameSettings.S.isAutoContractsTracking;
        oldIsAlwaysPlayIntro = GameSettings.S.isAlwaysPlayIntro;

        MusicVolumeSlider.Value = GameSettings.S.MusicVolume;
        EffectsVolumeSlider.Value = GameSettings.S.EffectsVolume;
        UIVolumeSlider.Value = GameSettings.S.UIVolume;
        
        // Handlers are attached after the initial Value assignments above. Each drag writes
        // GameSettings.S and reapplies volume so the change is heard at once; nothing is saved
        // until Apply.
        MusicVolumeSlider.OnValueChanged = () =>
        {
            GameSettings.S.MusicVolume = MusicVolumeSlider.Value;
            SoundManager.instance.ApplyVolume();
        };

        EffectsVolumeSlider.OnValueChanged = () =>
        {
            GameSettings.S.EffectsVolume = EffectsVolumeSlider.Value;
            SoundManager.instance.ApplyVolume();
        };

        UIVolumeSlider.OnValueChanged = () =>
        {
            GameSettings.S.UIVolume = UIVolumeSlider.Value;
            SoundManager.instance.ApplyVolume();
        };

        // A checkbox's position among the children of CheckBoxObjects is cast to Options to pick
        // its text and setting. The child order therefore has to follow Options, and an index with
        // no matching case gets empty text and false.
        checkboxes = CheckBoxObjects.GetComponentsInChildren<UICheckboxButton>();

        for (int e = 0; e < checkboxes.Length; e++)
        {
            UICheckboxButton checkbox = checkboxes[e];
            checkbox.SetText(GetOptionText(e));
            checkbox.Checked = GetOptionValue(e);
        }

        UIAnchor anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

		// A preloaded instance hides itself straight after setup, so it exists but stays out of
		// view until AddToScene reveals it.
		if (Preload)
		{
			switchVisibility();
		}

		bInitialized = true;
    }

    /// <summary>
    /// Maps a checkbox index to its localized caption; unknown indices give an empty string.
    /// </summary>
    private string GetOptionText(int index)
    {
        switch((Options)index)
        {
            case Options.SPEED_UP:
                return Localization.Instance.Get("SettingsWindow.AutoSpeedUp");
            case Options.CONTRACT_TRACKING:
                return Localization.Instance.Get("SettingsWindow.AutoContractsTracking");
            case Options.INTRO:
                return Localization.Instance.Get("SettingsWindow.AlwaysPlayIntro");
            default:
                return String.Empty;
        }
    }

    /// <summary>
    /// Reads the current GameSettings value behind a checkbox index; unknown indices give false.
    /// </summary>
    private bool GetOptionValue(int index)
    {
        switch ((Options)index)
        {
            case Options.SPEED_UP:
                return GameSettings.S.isAutoSpeedUp;
            case Options.CONTRACT_TRACKING:
                return GameSettings.S.isAutoContractsTracking;
            case Options.INTRO:
                return GameSettings.S.isAlwaysPlayIntro;
            default:
                return false;
        }
    }

    /// <summary>
    /// Repeats Awake's snapshot and control sync for a reused preloaded instance. Labels and layout
    /// are left as Awake set them.
    /// </summary>
    private void refreshValues()
    {
        oldMusicVolume = GameSettings.S.MusicVolume;
        oldEffectsVolume = GameSettings.S.EffectsVolume;
        oldUIVolume = GameSettings.S.UIVolume;
        oldIsAutoSpeedUp = GameSettings.S.isAutoSpeedUp;
        oldIsAutoContractsTracking = GameSettings.S.isAutoContractsTracking;
        oldIsAlwaysPlayIntro = GameSettings.S.isAlwaysPlayIntro;

        MusicVolumeSlider.Value = GameSettings.S.MusicVolume;
        EffectsVolumeSlider.Value = GameSettings.S.EffectsVolume;
        UIVolumeSlider.Value = GameSettings.S.UIVolume;

        for (int e = 0; e < checkboxes.Length; e++)
        {
            checkboxes[e].Checked = GetOptionValue(e);
        }
    }

    private void OnDestroy()
    {
        // Clearing Instance lets the next AddToScene build a new window.
        Instance = null;
    }

    /// <summary>
    /// Hides or shows the window by moving children sideways instead of deactivating them. Because
    /// bVisible flips on every call, calls always alternate between hide and show. Updates on the
    /// UIPanel are disabled while hidden.
    /// </summary>
    private void switchVisibility()
    {
        bVisible = !bVisible;

        for(int i=0; i<transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? screenShift : -screenShift));
        }

        if (bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(transform);
        }

        Panel.DisableUpdates = !bVisible;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow(true);
    }

    private void onOKButtonClick(UIComplexImageButton button)
    {
        // Copies each checkbox into its GameSettings flag by index. Volumes are already in
        // GameSettings from the slider handlers, so closeWindow(false) only has to save.
        for (int i = 0; i < checkboxes.Length; i++)
        {
            UICheckboxButton checkbox = checkboxes[i];

            switch((Options)i)
            {
                case Options.SPEED_UP:
                    GameSettings.S.isAutoSpeedUp = checkbox.Checked;
                    break;
                case Options.CONTRACT_TRACKING:
                    GameSettings.S.isAutoContractsTracking = checkbox.Checked;
                    break;
                case Options.INTRO:
                    GameSettings.S.isAlwaysPlayIntro = checkbox.Checked;
                    break;
            }
        }

        closeWindow(false);
    }

    private void onCancelButtonClick(UIComplexImageButton button)
    {
        closeWindow(true);
    }

	private void onSupportButtonClick(UIComplexImageButton button) {
		// Opens the URL stored under "support" in the parsed settings data.
		Application.OpenURL((string)(Json.JValue)Data.EditorParsedData.S.Settings["support"]);
	}

    private void onPrivacyPolicyCollisionClick()
    {
        showLegalWindow(true);
    }

    private void onTermsOfUseCollisionClick()
    {
        showLegalWindow(false);
    }

    /// <summary>
    /// Sets AnimationEndAction before starting this window's closing transition. When that
    /// animation ends, LegalWindow's mode is set and LegalWindow is opened.
    /// </summary>
    private void showLegalWindow(bool bPrivacyPolicy)
    {
        UITransitionManager.Instance.AnimationEndAction = () =>
        {
            LegalWindow.RequestedMode = bPrivacyPolicy ? LegalWindow.Modes.PRIVACY_POLICY : LegalWindow.Modes.TERMS_OF_USE;

            UITransitionManager.Instance.StartTransition<LegalWindow>(true);
        };

        UITransitionManager.Instance.StartTransition<SettingsWindow>(false);
    }

    private void closeWindow(bool bRestoreValues)
    {
        // Volumes are written back and ApplyVolume is called, so audio returns to the levels
        // captured at opening.
        if (bRestoreValues)
        {
            GameSettings.S.MusicVolume = oldMusicVolume;
            GameSettings.S.EffectsVolume = oldEffectsVolume;
            GameSettings.S.UIVolume = oldUIVolume;
            SoundManager.instance.ApplyVolume();
            GameSettings.S.isAutoSpeedUp = oldIsAutoSpeedUp;
            GameSettings.S.isAutoContractsTracking = oldIsAutoContractsTracking;
            GameSettings.S.isAlwaysPlayIntro = oldIsAlwaysPlayIntro;
        }
        else
        {
            GameSettings.S.Save();
        }

        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;

        // Runs after the closing animation and unchecks the status bar's options button.
        UITransitionManager.Instance.AnimationEndAction = ()=>
        {
            UIStatusBar.Instance.OptionsButton.Checked = false;
        };

        UITransitionManager.Instance.StartTransition<SettingsWindow>(false);
    }
}
