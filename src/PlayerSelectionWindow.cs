/*
 * Lets the player pick a persona from every entry in the static player info table and confirms the
 * pick. Start fills a virtual list, gives each list texture the next material from
 * PersonasListMaterials, and preselects the current persona once one has been chosen. OK stores
 * the selected persona ID, updates the global menu and any open persona window, then runs the
 * close logic. Closing depends on whether a persona was chosen before. With no earlier choice and
 * no selection it shows the description instead; with a selection but no earlier choice it assigns
 * a random matching name and opens the name-change window; otherwise it restores the menus and
 * plays the closing transition.
 */
using UnityEngine;

using System.Linq;

public class PlayerSelectionWindow : MonoBehaviour
{
    public UIVirtualList            PersonasList;
    public UIComplexImageButton     CloseButton;
    public UIComplexImageButton     OkButton;
    public UISprite                 TextBackground;
    public UILabel                  HeaderLabel;
    public UILabel                  TextLabel;
    public UITexture                BackgroundImage;
    public UITexture                Shade;
    public Material[]               PersonasListMaterials;

    /// <summary>
    /// Makes OnGlobalEvent ignore one click, so the description that a button handler has just
    /// shown is not hidden again by that same click.
    /// </summary>
    private bool                    bSkipClickEvent;


    public static PlayerSelectionWindow Instance    { get; private set; }
    public static UITexture             WindowShade { get { return (Instance != null) ? Instance.Shade : null; } }
    
    /// <summary>
    /// Reads true only when both the background and the label are visible.
    /// </summary>
    private bool ShowDescription
    {
        get { return TextBackground.Visible && TextLabel.Visible; }
        set
        {
            TextBackground.Visible  = value;
            TextLabel.Visible       = value;
        }
    }


    /***********************************************************
    * Public methods
    ***********************************************************/
    public static void AddToScene()
    {
        // Ignored while an instance exists.
        if (Instance != null)
            return;

        Instance = WindowManager.PushWindow<PlayerSelectionWindow>("Prefabs/UI/PlayerSelection/PlayerSelectionWindow", WindowManager.ShowFlags.Modal, null);
        UIGlobal.OnWindowOpened(Instance);
    }

    public static void RemoveFromScene()
    {
        // Acts only when this window is on top; unlike the persona window, this one is always
        // popped with true.
        if (!WindowManager.IsOnTop<PlayerSelectionWindow>())
            return;

        WindowManager.PopWindow<PlayerSelectionWindow>(true);

        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
    }

    public static void ProcessBackButton()
    {
        // The back button follows the same rules as Close, passing no button.
        Instance.onCloseButtonClick(null);
    }


    /***********************************************************
    * Private methods
    ***********************************************************/
    private void Start()
    {
        // Paired with RemoveGlobalEventsListener in OnDestroy.
        UICamera.AddGlobalEventsListener(OnGlobalEvent);

        GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/UI/PlayerSelection/PersonasListItem", typeof(GameObject));
        if (itemPrefab == null)
            Log.Print("List item prefab was not found!");

        HeaderLabel.text    = Localization.Instance.Get("PlayerSelectionWindow.Header");
        TextLabel.text      = Localization.Instance.Get("PlayerSelectionWindow.Description");
        
        OkButton.SetText(Localization.Instance.Get("Global.OK"));

        CloseButton.onClick = onCloseButtonClick;
        OkButton.onClick    = onOkButtonClick;

        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/", "persona_selection_bg");

        PersonasList.Initialize(itemPrefab, 3);

        int materialIndex = 0;

        for (int i = 0; i < PersonasList.ButtonsList.size; ++i)
        {
            UIComplexImageButton button = PersonasList.ButtonsList.buffer[i];

            Useful.SetLayerRecursively(button.gameObject, PersonasList.gameObject.layer);
            
            UITexture[] textures = button.GetComponentsInChildren<UITexture>();
            
            // Materials are used in order across all buttons, so PersonasListMaterials needs one
            // entry for every UITexture in the list; 3 buttons with 2 textures each use materials
            // 0 to 5.
            foreach (var element in textures)
            {
                element.material = PersonasListMaterials[materialIndex];
                materialIndex++;
            }
        }

        // Preselects the current persona only after the player has chosen one; before that the
        // list starts unselected and the description stays visible.
        updateList(PlayerContext.S.IsPlayerChosen);

        ShowDescription = (PersonasList.SelectedListItem == null);

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
    }

    public void updateList(bool bSelectCurrentPersona = true)
    {
        // Lock and Unlock bracket the clear and the refill of the list.
        PersonasList.Lock();
        PersonasList.ClearAll();
        PersonasList.ResetScrolling();
        // Selection is cleared first, so it stays null if no entry matches PlayerInfoID.
        PersonasList.SelectedListItem = null;

        // ToArray takes a snapshot of the values before iterating.
        foreach (PlayerStaticInfo info in Data.EditorParsedData.S.PlayersInfo.Values.ToArray())
        {
            UIPersonasListItemData data = new UIPersonasListItemData();
            data.ID        = info;
            data.Owner     = PersonasList;
            data.PlayerInfo = info;

            PersonasList.Add(data);

            if (bSelectCurrentPersona && info.ID == PlayerContext.S.PlayerInfoID)
                PersonasList.SelectedListItem = data;
        }

        PersonasList.Unlock();
    }


    /***********************************************************
    * Event handling
    ***********************************************************/
    private void OnDestroy()
    {
        UICamera.RemoveGlobalEventsListener(OnGlobalEvent);

        UITexturesManager.UnloadTexture(BackgroundImage);
        unloadPersonasListTextures();

        Instance = null;
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        // Without an earlier choice and without a selection the window does not close; it shows
        // the description instead.
        if (!PlayerContext.S.IsPlayerChosen && PersonasList.SelectedListItem == null)
        {
            ShowDescription   = true;
            bSkipClickEvent   = true;
            return;
        }

        if (!PlayerContext.S.IsPlayerChosen)
        {
            UIPersonasListItemData data = (PersonasList.SelectedListItem as UIPersonasListItemData);

            // Picks a random name whose isMan flag matches the selected persona, then opens the
            // name-change window with its service cost turned off, leaving this window open.
            PlayerContext.S.PlayerName = Useful.Random(Data.EditorParsedData.S.PlayerName.Values.Where(a => a.isMan == data.PlayerInfo.isMan).ToList()).Title;

            UITransitionManager.Instance.StartTransition<PersonaNameChangeWindow>(true);
            PersonaNameChangeWindow.Instance.EnableServiceCost(false);
            return;
        }

        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();

        // The menus that the session's first load hid for this window come back, as after a first pick.
        UIStatusBar.Instance.Visible = true;
        UIGlobalMenu.Instance.Visible = true;
        UIGlobalMenu.Instance.SkipAnimation();

        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(false);
    }

    private void onOkButtonClick(UIComplexImageButton button)
    {
        if (!PlayerContext.S.IsPlayerChosen && PersonasList.SelectedListItem == null)
        {
            ShowDescription   = true;
            bSkipClickEvent   = true;
            return;
        }

        UIPersonasListItemData data = (PersonasList.SelectedListItem as UIPersonasListItemData);

        // Stores the pick first, because the menu button and the persona picture updates below
        // read PlayerInfoID.
        PlayerContext.S.PlayerInfoID = data.PlayerInfo.ID;

        UIGlobalMenu.Instance.UpdatePersonaButton();

        if (PersonaWindow.Instance != null)
        {
            PersonaWindow.Instance.UpdatePersonaImage();
        }

        // Closing then goes through the same checks as the Close button.
        onCloseButtonClick(button);
    }

    private void unloadPersonasListTextures()
    {
        for (int i = 0; i < PersonasList.ButtonsList.size; ++i)
        {
            // Only UIPersonaButton entries have an IconTexture; other buttons and buttons whose
            // object is gone are skipped.
            UIPersonaButton button = (PersonasList.ButtonsList.buffer[i] as UIPersonaButton);

            if (button == null || button.gameObject == null)
                continue;

            UITexturesManager.UnloadTexture(button.IconTexture);
        }
    }

    private void OnGlobalEvent(UICamera.EventType eventType, object data, object param)
    {
        // Acts only on clicks made while the description is visible.
        if (!ShowDescription || eventType != UICamera.EventType.ON_CLICK)
            return;

        if (bSkipClickEvent)
        {
            bSkipClickEvent = false;
            return;
        }

        // Any other click hides the description, including the first click after Start has shown
        // it.
        ShowDescription = false;
    }
}
