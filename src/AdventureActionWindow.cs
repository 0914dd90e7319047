/*
 * Shows a complex event, read from the static Event, as a modal window with a background and a
 * persona picture. Its one button leads to the task window for the chronicle the event refers to.
 * AddToScene pushes a new instance each time and hides the global menu. RemoveFromScene pops the
 * window when it is topmost, shows the menu again and records the close time. Event must be set
 * before the window wakes, since Awake reads all texts and image names from it.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode()]
public class AdventureActionWindow : MonoBehaviour
{
	#region components
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ActionButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;

	public UITexture Shade;
	public UITexture BackgroundImage;
	public UITexture PersonaImage;
	#endregion

	#region properties
	public static ComplexEvent Event { get; set; }
	public static AdventureActionWindow Instance { get; set; }
	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}
	#endregion

    #region interface
    public static void AddToScene()
    {
        Instance = WindowManager.PushWindow<AdventureActionWindow>("Prefabs/UI/Actions/AdventureActionWindow", WindowManager.ShowFlags.Modal);
        UIGlobalMenu.Instance.Hidden = true;
    }
    
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<AdventureActionWindow>())
            return;

        WindowManager.PopWindow<AdventureActionWindow>(true);

        UIGlobalMenu.Instance.Hidden = false;
        
	    if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        
        SaleActionsManager.S.LastActionWindowClosedTime = SpaceTime.realtimeSinceStartup;
	}

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }
	#endregion

	#region unity events
	/// <summary>
	/// Event.Awake
	/// </summary>
	void Awake()
	{
		HeaderLabel.text = Event.I.Name;
        DescriptionLabel.text = Event.I.Description;
        ActionButton.SetText(Localization.Instance.Get("Actions.GoTo"));

		CloseButton.onClick = onCloseButtonClick;
		ActionButton.onClick = onActionButtonClick;
		
		UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath(true) + "/Actions/", Event.I.BackgroundImageName, null, true);
        BackgroundImage.UpdateOnce = true;

        // Unlike the background load, the persona load passes "Quest_unknown" as a second name and
        // is scaled for the platform.
        UITexturesManager.LoadTexture(PersonaImage, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", Event.I.PersonaImageName, "Quest_unknown", true);
        UITexturesManager.SetPlatformScale(PersonaImage);
        PersonaImage.UpdateOnce = true;

        UIAnchor Anchor = GetComponent<UIAnchor>();
		Anchor.UpdateAndDeactivate();
		
		UITools.ScaleShade(Shade);
	}
    #endregion

    /// <summary>
    /// Event.OnDestroy
    /// </summary>
    void OnDestroy()
	{
		// Both textures loaded in Awake are released here; clearing Instance makes WindowShade
		// return null.
		UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(PersonaImage);
        
		Instance = null;
	}

	#region events
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void closeWindow()
	{
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;

	    UITransitionManager.Instance.StartTransition<AdventureActionWindow>(false);
    }
    
    private void onActionButtonClick(UIComplexImageButton button)
    {
        // The work below runs from the transition manager's end-of-animation callback, after this
        // window's close transition has been started.
        UITransitionManager.Instance.AnimationEndAction = () =>
        {
            var chInfo = Data.EditorParsedData.S.Chronicles[Event.I.ReferencedChronicleID];
            // An adventure chronicle not yet started is requested by its ID. A started one is
            // found through the active event with the same chronicle ID, and if there is none the
            // callback returns without opening the task window.
            if (chInfo.IsAdventure)
            {
                bool requestedAdventureChronicle = EventsManager.S.Contracts.NotStartedAdventureChronicles.Contains(Event.I.ReferencedChronicleID);
                if (requestedAdventureChronicle)
                    TasksWindow.RequestedAdventureChronicleID = Event.I.ReferencedChronicleID;
                else
                {
                    GameEvent contract = EventsManager.S.ActiveEvents.FirstOrDefault(evnt => evnt.I.ChronicleID == Event.I.ReferencedChronicleID);
                    if (contract == null)
                        return;

                    TasksWindow.RequestedContract = contract;
                }
            }
            else if (chInfo.IsMain)
            {
                Races? race = chInfo.Race;
                TasksWindow.RequestedRace = race;
            }

            UITransitionManager.Instance.StartTransition<TasksWindow>(true);
        };

        UITransitionManager.Instance.StartTransition<AdventureActionWindow>(false);
	}
	#endregion

	private enum ActionButtonModes
	{
		DEFAULT = 0,
		GREEN = 1,
	}
}
