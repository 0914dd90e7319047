/*
 * Runs a single loading-screen overlay shown while moving to the next location. AddToScene loads a
 * prefab under the main UI camera and keeps the instance, whose Awake fills labels and textures
 * for either a PvP or a normal destination and resets the bar. Setting Progress moves the bar and
 * steps the state label through localized hint strings. RemoveFromScene destroys the object, and
 * OnDestroy unloads textures and clears the instance so a later AddToScene can build a new one.
 */
using System;
using UnityEngine;

public class TransitionProgressController : MonoBehaviour
{
    public UISprite DescriptionOverlay;
    public UISprite PVPDescriptionOverlay;
    public UILabel DescriptionLabel;
    public UILabel DestinationLabel;
    public UILabel DestinationNameLabel;
    public UILabel PVPDestinationHeaderLabel;
    public UILabel PVPDestinationLabel;
    public UILabel StateLabel;
    public UILabel TitleLabel;
    public UITexture BackgroundImage;
    public UITexture Image;
    public UITexture BlackBackground;
    public UISlicedProgressBar ProgressBar;

    /// <summary>
    /// Set by AddToScene and cleared in OnDestroy; while it is null, setting Progress has no
    /// effect.
    /// </summary>
    private static TransitionProgressController Instance = null;
    /// <summary>
    /// Filled in Awake by splitting localized text on ";" with empty pieces dropped, so "a;;b"
    /// gives two entries.
    /// </summary>
    private string[] _loadingStubs = null;
    private int _loadingStubIndex = 0;
    private string _cachedStateLabelText = string.Empty;

    #region Properties

    public static float Progress
    {
        set
        {
            if (Instance != null)
            {
                // The bar range is 0 to 100 as set in Awake, so callers pass a percentage.
                Instance.ProgressBar.Value = value;
                Instance.AlterStateLabel();
            }
        }
    }

    #endregion

    #region Base

    /// <summary>
    /// Each call shows the next entry and then stays on the last one, e.g. with three entries calls
    /// 1 to 3 show them in order and every later call keeps the third. With no entries the label is
    /// left unchanged.
    /// </summary>
    public void AlterStateLabel()
    {
        if ((_loadingStubs == null) || (_loadingStubs.Length == 0))
        {
            return;
        }

        string loadingString = "";
        if (_loadingStubIndex < _loadingStubs.Length)
        {
            loadingString = _loadingStubs[_loadingStubIndex];
        }
        else
        {
            loadingString = _loadingStubs[_loadingStubs.Length - 1];
        }

        _loadingStubIndex++;
        StateLabel.text = loadingString;
    }

    #endregion

    #region EventHandlers

    private void Awake()
    {
        bool isPvpTransition = PlayerContext.S.IsPvpLocation;

        DescriptionOverlay.Visible = !isPvpTransition;
        PVPDescriptionOverlay.Visible = isPvpTransition;

        TitleLabel.text = Localization.Instance.Get("Transition.Title");
        // In PvP the label starts blank, but the AlterStateLabel call at the end of Awake replaces
        // this text whenever entries exist.
        StateLabel.text = isPvpTransition ? string.Empty : Localization.Instance.Get("Transition.Flight");
        DestinationLabel.text = isPvpTransition ? string.Empty : Localization.Instance.Get("Transition.Destination");
        DestinationNameLabel.text = isPvpTransition ? string.Empty : PlayerContext.S.NextSceneTitle;
        DescriptionLabel.text = isPvpTransition ? string.Empty : PlayerContext.S.NextSceneDescription;

        PVPDestinationHeaderLabel.text = isPvpTransition ? Localization.Instance.Get("PVPTransition.Destination") : string.Empty;
        PVPDestinationLabel.text = isPvpTransition ? Localization.Instance.Get("PVPTransition.Description") : string.Empty;

        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Transition/",
            isPvpTransition ? "Starfileld_bg_PvP" : "Starfileld_bg", null, true);
        if (!isPvpTransition)
        {
            UITexturesManager.LoadTexture(Image, string.Empty, PlayerContext.S.NextSceneImagePath, null, true);
        }
        else
        {
            Image.Visible = false;
        }

        // Width follows the active width, and height is the active height relative to a 1536
        // reference times the current y scale, e.g. 768 with y scale 2 gives 1.
        if (UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
        {
            float scaleX = UIRoot.Root.activeWidth;
            float scaleY = UIRoot.Root.activeHeight * BackgroundImage.cachedTransform.localScale.y / 1536f;
            UITools.SetScaleXY(BackgroundImage.cachedTransform, scaleX, scaleY);
            UITools.SetScaleXY(BlackBackground.cachedTransform, scaleX, scaleY);
        }

        ProgressBar.MinValue = 0.0f;
        ProgressBar.MaxValue = 100.0f;
        ProgressBar.Value = 0.0f;

        // Each anchor positions the overlay once and is then deactivated, so it does not keep
        // updating during loading.
        UIAnchor[] anchors = GetComponents<UIAnchor>();
        for (int index = 0, lengthIndex = anchors.Length; index < lengthIndex; index++)
        {
            anchors[index].UpdateAndDeactivate();
        }

        _cachedStateLabelText = StateLabel.text;
        string[] stringSeps = { ";" };
        _loadingStubs = Localization.Instance.Get("Global.TransitionMetaStrings").Split(stringSeps, StringSplitOptions.RemoveEmptyEntries);
        _loadingStubIndex = 0;

        // Shows the first entry right away instead of waiting for the first progress update.
        AlterStateLabel();
    }

    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(Image);
        // Clearing the instance lets a later AddToScene create a fresh overlay.
        Instance = null;
    }

    #endregion

    #region Static

    public static void AddToScene()
    {
        // Repeated calls while an overlay exists do nothing.
        if (Instance == null)
        {
            GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Common/TransitionProgress", typeof(GameObject));
            Instance = UITools.AddUIObject<TransitionProgressController>(WindowManager.MainUICamera.gameObject, prefab);
        }
    }

    public static void RemoveFromScene()
    {
        if (Instance != null)
        {
            // Unity destroys the object at the end of the frame, so Instance stays set until
            // OnDestroy runs.
            Destroy(Instance.gameObject);
        }
    }

    #endregion
}
