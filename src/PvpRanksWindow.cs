/*
 * Shows a modal list of PvP ranks: every reputation entry whose race is pvp, sorted by level. The
 * list is built once in Awake and pushed into the virtual list by updateRanksList. The static
 * AddToScene and RemoveFromScene work in one of two modes. In Preload mode the instance is created
 * hidden and kept alive; later opens and closes only push or pop it and move its widgets on or off
 * screen through switchVisibility. Otherwise each open pushes a new window, and OnDestroy clears
 * Instance.
 */
using System.Linq;
using UnityEngine;
using Data;

public class PvpRanksWindow : GameEventWindow
{
    public static PvpRanksWindow Instance { get; private set; }
    public static bool Preload { get; set; }
    public UILabel TitleLabel;
    public UIComplexImageButton CloseButton;
    public UIVirtualList RanksList;

    public UITable ShipRewardsTable;
    public UITable SecondaryRewardsTable;
    public UITexture BackgroundImage;
    /// <summary>
    /// Returns null while no window exists, so callers must handle a missing shade.
    /// </summary>
    public static UITexture WindowShade
    {
        get
        {
            return PvpRanksWindow.Instance != null ? PvpRanksWindow.Instance.Shade : null;
        }
    }
    public UITexture Shade;
    public UICamera OverlayCamera;
    private UIPanel Panel;
    private UIPanel OverlayPanel;
    private UIPanel ScrollIndicatorsPanel;
    /// <summary>
    /// Starts true, so the first switchVisibility call, made from Start in Preload mode, hides the
    /// window.
    /// </summary>
    private bool bVisible = true;
    /// <summary>
    /// Stays false until Start finishes, which stops switchVisibility forcing widget updates on a
    /// half-built window.
    /// </summary>
    private bool bInitialized;

    private System.Collections.Generic.List<ReputationInfo> _reputationInfoList;

    /// <summary>
    /// In Preload mode the first call only creates the instance, which Start hides. Later calls
    /// push that same instance as modal, show it and refill the list. In normal mode a window is
    /// pushed only when none exists.
    /// </summary>
    public static void AddToScene()
    {
        if (PvpRanksWindow.Preload)
        {
            if (PvpRanksWindow.Instance != null)
            {
                UIGlobal.OnWindowOpened(PvpRanksWindow.Instance);
                WindowManager.PushWindow<PvpRanksWindow>("Prefabs/UI/PvpRanks/PvpRanksWindow", WindowManager.ShowFlags.Modal, PvpRanksWindow.Instance);
                PvpRanksWindow.Instance.switchVisibility();
                PvpRanksWindow.Instance.updateRanksList();
            }
            else
            {
                GameObject prefab = Resources.Load("Prefabs/UI/PvpRanks/PvpRanksWindow", typeof(GameObject)) as GameObject;

                PvpRanksWindow.Instance = UITools.AddUIObject<PvpRanksWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
        }
        else
        {
            if (PvpRanksWindow.Instance == null)
            {
                PvpRanksWindow.Instance = (PvpRanksWindow)WindowManager.PushWindow<PvpRanksWindow>("Prefabs/UI/PvpRanks/PvpRanksWindow", WindowManager.ShowFlags.Modal, null);
                UIGlobal.OnWindowOpened(PvpRanksWindow.Instance);
            }
        }
    }

    /// <summary>
    /// Does nothing unless this window is on top of the stack. In Preload mode the window is moved
    /// off screen and its background texture freed before popping. The flag passed to PopWindow
    /// differs between the two modes.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<PvpRanksWindow>())
        {
            return;
        }
        if (PvpRanksWindow.Preload)
        {
            PvpRanksWindow.Instance.switchVisibility();
            UITexturesManager.UnloadTexture(PvpRanksWindow.Instance.BackgroundImage);
        }
        WindowManager.PopWindow<PvpRanksWindow>(!PvpRanksWindow.Preload);
    }

    /// <summary>
    /// Expects Instance to exist; it goes through the same transition as the close button.
    /// </summary>
    public static void ProcessBackButton()
    {
        PvpRanksWindow.Instance.closeWindow();
    }

    private void Awake()
    {
        this.Panel = base.GetComponent<UIPanel>();
        this.OverlayPanel = this.OverlayCamera.GetComponent<UIPanel>();
        this.ScrollIndicatorsPanel = this.RanksList.ScrollIndicators.GetComponent<UIPanel>();

        _reputationInfoList = new System.Collections.Generic.List<ReputationInfo>();
        // Keeps only pvp reputations, sorted by ascending Level, so the lowest rank comes first
        // and later gets list ID 0.
        var query = EditorParsedData.S.Reputations.Values.Where(a => a.Race == Races.pvp).OrderBy(b => b.Level);
        foreach (var item in query)
        {
            _reputationInfoList.Add(item);
        }
    }

    private void Start()
    {
        GameObject prefab = Resources.Load("Prefabs/UI/PvpRanks/PvpRanksListItem", typeof(GameObject)) as GameObject;
        // A missing prefab is only logged; setup carries on with a null prefab.
        if (prefab == null)
        {
            Log.Print("List item prefab was not found!");
        }
        this.TitleLabel.text = Localization.Instance.Get("Global.NewsStand");
        this.CloseButton.onClick = new UIComplexImageButton.ClickDelegate(this.onCloseButtonClick);
        this.RanksList.Initialize(prefab, 12, null);
        // Each pooled button is moved onto the overlay panel's layer so the overlay camera draws
        // it.
        for (int i = 0; i < this.RanksList.ButtonsList.size; i++)
        {
            UIComplexImageButton uIComplexImageButton = this.RanksList.ButtonsList[i];
            Useful.SetLayerRecursively(uIComplexImageButton.gameObject, this.OverlayPanel.gameObject.layer);
        }
        UIAnchor component = base.GetComponent<UIAnchor>();
        component.UpdateAndDeactivate();
        UITools.ScaleShade(this.Shade);
        // A preloaded window hides its background and moves off screen before bInitialized is set,
        // so that first toggle skips the forced widget update.
        if (PvpRanksWindow.Preload)
        {
            this.BackgroundImage.Visible = false;
            this.switchVisibility();
        }
        this.bInitialized = true;
        this.updateRanksList();

    }

    /// <summary>
    /// Each toggle moves every child of the window and of the overlay camera by 15000 on X: a child
    /// at x 0 goes to -15000 when hidden and back to 0 when shown. Calls must alternate to keep
    /// positions balanced. While hidden, the overlay camera and all four panels stop updating.
    /// </summary>
    private void switchVisibility()
    {
        this.bVisible = !this.bVisible;
        for (int i = 0; i < base.transform.childCount; i++)
        {
            Transform child = base.transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (float)(this.bVisible ? 15000 : -15000), true);
        }
        for (int j = 0; j < this.OverlayCamera.transform.childCount; j++)
        {
            Transform child2 = this.OverlayCamera.transform.GetChild(j);
            UITools.RepositionX(child2, child2.localPosition.x + (float)(this.bVisible ? 15000 : -15000), true);
        }
        if (this.bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(base.transform);
            UITools.ForceAllWidgetsUpdate(this.OverlayCamera.transform);
        }
        UITools.SetCameraState(this.OverlayCamera, this.bVisible);
        this.RanksList.Panel.DisableUpdates = !this.bVisible;
        this.ScrollIndicatorsPanel.DisableUpdates = !this.bVisible;
        this.Panel.DisableUpdates = !this.bVisible;
        this.OverlayPanel.DisableUpdates = !this.bVisible;
    }

    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(this.BackgroundImage);
        PvpRanksWindow.Instance = null;
    }

    /// <summary>
    /// Rebuilds the list from scratch while locked. Each entry's ID is its index in the
    /// level-sorted list, so five pvp ranks give IDs 0 to 4.
    /// </summary>
    public void updateRanksList()
    {
        this.RanksList.Lock();
        this.RanksList.ClearAll();
        this.RanksList.ResetScrolling();

        var tableCollection = new  System.Collections.Generic.List<UIRankInfoListItemData>();
        for (int i = 0; i < _reputationInfoList.Count; i++)
        {
            var rankInfo = _reputationInfoList[i];
            var data = new UIRankInfoListItemData();
            data.ID = i;
            data.rankItem = rankInfo;
            tableCollection.Add(data);
        }
        foreach (var item in tableCollection)
        {
            this.RanksList.Add(item);
        }
        this.RanksList.Unlock();


    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        this.closeWindow();
    }

    /// <summary>
    /// Turns on window-opening emulation before starting the transition for this window; the close
    /// button and the back button both end up here.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<PvpRanksWindow>(false, null, null);
    }

}
