/*
 * Lists artifacts in a modal window: the player's inventory stacks plus human artifacts that can
 * be used and sold but are not yet owned, in one list sorted by store order. It supports Preload,
 * where one instance is created hidden and later shown or hidden by switchVisibility.
 * switchVisibility shifts its own children and the overlay camera's children 15000 units along x.
 * While shown, Update refreshes the list items once a second. Each reopen of a preloaded window
 * rebuilds the list and reloads the images that RemoveFromScene unloaded.
 */
using System.Linq;
using UnityEngine;

using System.Collections.Generic;

[ExecuteInEditMode()]
public class ArtifactsWindow : MonoBehaviour
{
    #region components
    public UILabel TitleLabel;
    public UIComplexImageButton CloseButton;
    public UIVirtualList ArtifactsList;

    public UITexture BackgroundImage;
    public UITexture Image;
    public UITexture Shade;
    public UITexture TutorialShade;
    public UICamera OverlayCamera;

    private UIPanel Panel;
    private UIPanel OverlayPanel;
    private UIPanel ScrollIndicatorsPanel;
    #endregion

    #region properties
    private bool bInitialized = false;
    private bool bVisible = true;
    /// <summary>
    /// Real time after which Update next refreshes the list items; it starts at zero, so the first
    /// visible Update refreshes at once.
    /// </summary>
    private float nextUpdate;


    public static ArtifactsWindow Instance { get; private set; }
    public static bool Preload { get; set; }

    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }
    #endregion

    #region interface
    public static void AddToScene()
    {
        // With Preload the first call only creates the window, which Start hides. Later calls push
        // that instance, make it visible, rebuild the list and reload the images that
        // RemoveFromScene unloaded.
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Artifacts/ArtifactsWindow", typeof(GameObject));
                Instance = UITools.AddUIObject<ArtifactsWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                UIGlobal.OnWindowOpened(Instance);
                WindowManager.PushWindow<ArtifactsWindow>("Prefabs/UI/Artifacts/ArtifactsWindow", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
                Instance.updateArtifactsList();
                Instance.UpdateImages("Quest_Huckster_Window");
                Instance.TutorialShade.alpha = 0f;
            }
        }
        else
        {
            // Without Preload, a call made while an instance exists does nothing.
            if (Instance != null)
                return;
            Instance = WindowManager.PushWindow<ArtifactsWindow>("Prefabs/UI/Artifacts/ArtifactsWindow", WindowManager.ShowFlags.Modal);
            UIGlobal.OnWindowOpened(Instance);
        }

    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ArtifactsWindow>())
            return;

        if (Preload)
        {
            Instance.switchVisibility();

            UITexturesManager.UnloadTexture(Instance.BackgroundImage);
            UITexturesManager.UnloadTexture(Instance.Image);
        }

        // Passes false in Preload mode, where the instance stays alive for the next AddToScene.
        WindowManager.PopWindow<ArtifactsWindow>(!Preload);
        
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }
    #endregion

    #region unity events
    void Awake()
    {
        // Panels are cached in Awake because switchVisibility, which Start calls in Preload mode,
        // needs them.
        this.Panel = GetComponent<UIPanel>();
        this.OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
        ScrollIndicatorsPanel = ArtifactsList.ScrollIndicators.GetComponent<UIPanel>();
    }

    void Start()
    {
        GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/UI/Artifacts/ArtifactsWindowItem", typeof(GameObject));
        if (itemPrefab == null)
            Log.Print("List item prefab was not found!");

        TitleLabel.text = Localization.Instance.Get("Global.Artifacts");

        CloseButton.onClick = onCloseButtonClick;


        ArtifactsList.Initialize(itemPrefab, 12);

        // List buttons are moved to the overlay panel's layer so the overlay camera draws them;
        // the list must be initialized first so its buttons exist.
        foreach (UIComplexImageButton button in ArtifactsList.ButtonsList)
            Useful.SetLayerRecursively(button.gameObject, OverlayPanel.gameObject.layer);

        TutorialShade.alpha = 0f;

        updateArtifactsList();
        UpdateImages("Quest_Huckster_Window");

        UIAnchor Anchor = GetComponent<UIAnchor>();
        Anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // This first switchVisibility runs before bInitialized is set, so it skips the forced
        // widget refresh.
        if (Preload)
        {
            this.BackgroundImage.Visible = false;
            this.Image.Visible = false;

            switchVisibility();
        }

        bInitialized = true;
    }


    #endregion

    private void switchVisibility()
    {
        bVisible = !bVisible;

        foreach (Transform trans in transform)
            UITools.RepositionX(trans, trans.localPosition.x + ((bVisible) ? 15000 : -15000), true);
        // Overlay children are shifted separately because they are not children of this transform.
        for (int i = 0; i < OverlayCamera.transform.childCount; ++i)
        {
            Transform child = OverlayCamera.transform.GetChild(i);
            if (child != null)
                UITools.RepositionX(child, child.localPosition.x + ((bVisible) ? 15000 : -15000), true);
        }

        if (this.bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(transform);
            UITools.ForceAllWidgetsUpdate(this.OverlayCamera.transform);
        }

        // Hiding also disables the overlay camera and stops the window, overlay, list and scroll
        // indicator panels from updating.
        UITools.SetCameraState(OverlayCamera, bVisible);
        ArtifactsList.Panel.DisableUpdates = !bVisible;
        ScrollIndicatorsPanel.DisableUpdates = !bVisible;
        this.Panel.DisableUpdates = !bVisible;
        this.OverlayPanel.DisableUpdates = !bVisible;
    }

    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(Image);

        Instance = null;
    }

    #region events
    public void Update()
    {
        if (!bVisible)
            return;

        // Limits the refresh to at most once per second of real time.
        if (SpaceTime.realtimeSinceStartup > nextUpdate)
        {
            nextUpdate = SpaceTime.realtimeSinceStartup + 1f;

            this.ArtifactsList.UpdateItems();
        }
    }

    public void updateArtifactsList()
    {
        // The list is locked while it is cleared, its scrolling reset and refilled, and unlocked
        // at the end.
        ArtifactsList.Lock();
        ArtifactsList.ClearAll();
        ArtifactsList.ResetScrolling();

        List<UIArtifactListItemData> tempItems = new List<UIArtifactListItemData>();

        // Инвентарные арты.
        var invArtifacts = PlayerContext.S.Inventory.GetStacksOfType<Items.NewArtifact>().ToArray();
        foreach (var artifact in invArtifacts)
        {
            UIArtifactListItemData data = new UIArtifactListItemData();
            data.ID = artifact.BaseItem;
            data.item = artifact.BaseItem;
            data.ItemStack = artifact;
            data.bInventoryItem = true;

            tempItems.Add(data);
        }

        // Доступные арты, которых ещё нет в инвентаре.
        Items.NewArtifact[] availableArtifacts = ItemUtility.ItemReferences.Values
												  // Арты.
			                                      .OfType<Items.NewArtifact>()
                                                  // Только человеческие, которые можно использовать и продавать.
													.Where(a => a.Race == Races.Human && ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.CantBeSold == false)
			                                      // Которых не лежит в инвентаре.
                                                  .Where(a => !invArtifacts.Any(b => b.BaseItem.TemplateID == a.TemplateID))
                                                  .ToArray();
        
        // Here ID and item both hold the reference artifact and no stack is set. These entries
        // come after the inventory ones, and because OrderBy is stable, ties in StoreSortOrder
        // keep inventory entries first.
        foreach (var artifact in availableArtifacts)
        {
            UIArtifactListItemData data = new UIArtifactListItemData();
            data.ID = artifact;
            data.item = artifact;
            data.bInventoryItem = false;

            tempItems.Add(data);
        }

        // Сортируем по StoreSortOrder.
        foreach (UIArtifactListItemData item in tempItems.OrderBy(a => a.item.StoreSortOrder))
            ArtifactsList.Add(item);

        ArtifactsList.Unlock();
    }

    private void UpdateImages(string personaName)
    {
        // The background is a fixed texture; the persona name comes from the caller.
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/", "Artefact_bg", null, true);

        UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", personaName, "Quest_unknown", true);
        UITexturesManager.SetPlatformScale(Image);
    }

    #endregion

    #region events
    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void closeWindow()
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;

        UITransitionManager.Instance.StartTransition<ArtifactsWindow>(false);
    }

    #endregion

    #region helper
    /// <summary>
    /// Получить ссылку на кнопку артифакта по его id
    /// </summary>
    public UIComplexImageButton GetArtifactActionButton(int id)
    {
        // ID holds an item for both kinds of entry, either the stack's base item or the reference,
        // so the cast applies to either; the method returns null when no entry has the given
        // TemplateID.
        var artifact = (UIArtifactListItemData)ArtifactsList.ItemsList.AsEnumerable().FirstOrDefault(a => ((Item)a.ID).TemplateID == id);
		
		return artifact == null? null : artifact.GetActionButton();
    }
    #endregion
}
