/*
 * Shows a full-screen loading overlay, created under the main UI camera, with a progress bar and a
 * status line. When no save file exists it runs in first-flight mode: a different background and a
 * description text, no logo and no status strings. Otherwise the status line steps through
 * semicolon-separated localized strings, one step per Progress update. Awake also rescales the
 * background and logo to the active screen height when UIRoot uses pixel-perfect scaling.
 */
using UnityEngine;
using System;

public class LoadingProgressController : MonoBehaviour
{
    public UITexture        BackgroundImage;
    public UITexture        Logo;
    public UITexture        BlackBackground;
    public UISlicedProgressBar ProgressBar;
    public UILabel          Label;
    public UILabel          DescriptionLabel;

    private string          _cachedStateLabelText = string.Empty;
    private string[]        _loadingStubs;
    private int             _loadingStubIndex = 0;

    /// <summary>
    /// Set by AddToScene and cleared in OnDestroy; the Progress setter ignores values while it is
    /// null.
    /// </summary>
    static public LoadingProgressController Instance = null;

    /// <summary>
    /// The value is read on the 0 to 100 scale set in Awake; each assignment also advances the
    /// status line.
    /// </summary>
    static public float Progress
    {
        set
        {
            if (Instance != null)
            {
                Instance.ProgressBar.Value = value;

                Instance.AlterStateLabel();
            }
        }
    }

    /// <summary>
    /// Each call shows the next string and then stays on the last one: with 3 strings, successive
    /// calls show 0, 1, 2, 2, 2. With no strings the label keeps its current text.
    /// </summary>
    public void AlterStateLabel()
    {
        if (_loadingStubs == null || _loadingStubs.Length == 0)
        {
            return;
        }

        string stub;

        if (_loadingStubIndex < _loadingStubs.Length)
            stub = _loadingStubs[_loadingStubIndex];
        else
            stub = _loadingStubs[_loadingStubs.Length-1];

        _loadingStubIndex++;

        Label.text = stub;
    }
    
    static public void AddToScene()
    {
        if (Instance == null)
        {
            GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Common/LoadingProgress", typeof(GameObject));

            Instance = UITools.AddUIObject<LoadingProgressController>(WindowManager.MainUICamera.gameObject, prefab);
        }
    }
    
    /// <summary>
    /// Unity destroys the object at the end of the frame, and Instance stays set until OnDestroy
    /// runs.
    /// </summary>
    static public void RemoveFromScene()
    {
        if (Instance != null)
        {
            UnityEngine.Object.Destroy(Instance.gameObject);
        }
    }
    
    void Awake()
    {
        // First-flight mode is chosen only by the absence of a save file.
        bool bFirstFlightMode = (!SaveManager.ExistSaveFile());

        Label.text          = (bFirstFlightMode) ? string.Empty : Localization.Instance.Get("Loading.Title");
        DescriptionLabel.text = (bFirstFlightMode) ? Localization.Instance.Get("Loading.FirstTimeText") : string.Empty;
        
        bool bPVPMode = true;
        
        string texturePath = "Textures/" + UIQuality.GetPath(true) + "/Loading/";
        string textureName = (bFirstFlightMode) ? "FirstFlight_bg" : (bPVPMode ? "Loading_bg_PvP" : "Loading_bg");
        
        UITexturesManager.LoadTexture(BackgroundImage, texturePath, textureName);
        
        // In pixel-perfect scaling, the background's height becomes back_ratio and its width keeps
        // the aspect ratio: for a scale of 2048 x 1536 and a back_ratio of 768, the width becomes
        // 1024. The black backing spans the active width.
        if (UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
        {
            float back_ratio = UIRoot.Root.activeHeight / UITools.UpscaleBackgroundRatio;
            
            float scaleY = BackgroundImage.cachedTransform.localScale.y / back_ratio;
            float scaleX = BackgroundImage.cachedTransform.localScale.x / scaleY;
            
            float scaleBlackBkgX = UIRoot.Root.activeWidth;
            float scaleBlackBkgY = UIRoot.Root.activeHeight * BackgroundImage.cachedTransform.localScale.y / 1536.0f;
            
            UITools.SetScaleXY(BackgroundImage.cachedTransform, scaleX, back_ratio);
            UITools.SetScaleXY(BlackBackground.cachedTransform, scaleBlackBkgX, scaleBlackBkgY);
        }
        
        if (bFirstFlightMode)
        {
            Logo.Visible = false;
        }
        else
        {
            string logoTexturePath = "Textures/" + UIQuality.GetPath(true) + "/Loading/";
            string logoTextureName = (bPVPMode ? "Loading_Logo_PvP_" : "Loading_Logo_") + NativePlugin.GetLanguage();
    
            UITexturesManager.LoadTexture(Logo, logoTexturePath, logoTextureName);
            
            if (UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
            {
                float back_ratio = UIRoot.Root.activeHeight / UITools.UpscaleBackgroundRatio;
                
                float scaleY = BackgroundImage.cachedTransform.localScale.y / back_ratio;
                float scaleX = BackgroundImage.cachedTransform.localScale.x / scaleY;
                
                float orgHeight = Logo.cachedTransform.localScale.y;
                
                float scaleWidth = UIRoot.Root.activeWidth;
                // The logo's height and y position scale with the active height relative to 1536,
                // rounded. For example, an active height of 768 turns height 200 into 100 and y
                // 300 into 150. The width reuses the background's scaleX.
                float scaleHeight = Mathf.Round((UIRoot.Root.activeHeight) * orgHeight / 1536.0f);
                
                float orgLogoY = Logo.cachedTransform.localPosition.y;
                
                float fixedLogoY = Mathf.Round((UIRoot.Root.activeHeight) * orgLogoY / 1536.0f);
                
                UITools.SetScaleXY(Logo.cachedTransform, scaleX, scaleHeight);
                UITools.RepositionY(Logo.cachedTransform, fixedLogoY);
            }
        }
        
        ProgressBar.MinValue = 0.0f;
        ProgressBar.MaxValue = 100.0f;
        ProgressBar.Value = 0.0f;
        
        // Every anchor on this object places its widget once and is then deactivated.
        UIAnchor[] anchors = GetComponents<UIAnchor>();
        
        for (int i = 0; i < anchors.Length; ++i)
        {
            anchors[i].UpdateAndDeactivate();
        }
        
        _cachedStateLabelText = Label.text;

        char[] separatorArray = { ';' };

        // Status strings are loaded only outside first-flight mode; otherwise the array stays null
        // and the label stays empty.
        if (!bFirstFlightMode)
            _loadingStubs = Localization.Instance.Get("Global.LoadingMetaStrings").Split(separatorArray, StringSplitOptions.RemoveEmptyEntries);

        // Starting from index 0 replaces the "Loading.Title" text with the first status string
        // right away.
        _loadingStubIndex = 0;
        AlterStateLabel();
    }

    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(Logo);
        
        Instance = null;
    }
}
