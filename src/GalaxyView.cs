/*
 * Drives the galaxy map. It collects the star and planet views under the Stars object and builds a
 * directed graph of planet-to-planet links from the parsed area data. It also tracks the player's
 * current location and the selected object. Selecting a planet runs FindPath, which checks the
 * hyperdrive, fuel tank and unlocked locations, turns the shortest area path into link edges,
 * lights them up and computes distance and fuel cost. FlyToSelection then starts the flight, or
 * steers the player to a bigger fuel tank or the refuelling window. Activation, Preload and the
 * first Update with the galaxy window on top reset the selection to a requested object or the
 * current location, and the single instance kept in S survives scene loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

#pragma warning disable 618

[ExecuteInEditMode]
public class GalaxyView : MonoBehaviour
{
  #region Constants
  public const float GALAXY_ORTHO_SCALE = 1.0f;
  public const float LAYER_ORBIT_Y = -1;
  public const float LAYER_PATH_Y = 0;
  /// <summary>
  /// Distance trimmed from each end of a link line in BuildStarList, so the drawn segment starts
  /// and stops this far from the two planet centres.
  /// </summary>
  public const float LINK_OFFSET = 38;
  #endregion

  #region Inspector variables
  public GameObject Stars;
  public Material BackgroundMaterial;
  #endregion

#region Internal state
  public static GalaxyView S { get; private set; }
  /// <summary>
  /// Filled only by BuildStarList from the direct children of Stars that carry a GalaxyStarView.
  /// </summary>
  public List<GalaxyStarView> stars = new List<GalaxyStarView>();
  /// <summary>
  /// Every GalaxyPlanetView found anywhere under each collected star, in star order; FindPath
  /// expects exactly one view per LocationID.
  /// </summary>
  public List<GalaxyPlanetView> planets = new List<GalaxyPlanetView>();
  /// <summary>
  /// Holds both directed edges for every link, so each shared GalaxyLinkView appears twice here.
  /// </summary>
  private List<GalaxyLinkData> links = new List<GalaxyLinkData>();
  /// <summary>
  /// Directed edges keyed by _MakeHash(from, to), used by GetEdge to turn consecutive path areas
  /// into edges.
  /// </summary>
  private Dictionary<int, GalaxyLinkData> graphEdges = new Dictionary<int, GalaxyLinkData>();
  /// <summary>
  /// Ordered edges from the current location to the selected planet; emptied by ClearPath.
  /// </summary>
  private List<GalaxyLinkData> currentPath = new List<GalaxyLinkData>();
  public List<GalaxyLinkData> CurrentPath { get { return currentPath; } }
  private GameObject arrowEffect; //Plays around attracting object
  private IGalaxyObject arrowObject; //Focused object

  /// <summary>
  /// Stays true until the first reset, so the first Update with the galaxy window on top
  /// initialises the selection once.
  /// </summary>
  private bool bInitialUpdate = true;
  /// <summary>
  /// Refreshed every time Active is set, and read by IsLocationBeingDevoured.
  /// </summary>
  private DevourersComplexEvent DevourerEvent;

  private IGalaxyObject _selection;
  public IGalaxyObject Selection { get { return _selection; } }
  private GalaxyPlanetView _currentLoc;
  private IGalaxyObject _arrowedObject;
  /// <summary>
  /// Remembers that the Active setter hid the minimap grid, so only a grid it hid itself is shown
  /// again on deactivation.
  /// </summary>
  private bool bRestoreMinimapGrid = false;

  /// <summary>
  /// Consumed by the next reset, which selects it instead of the current location and then clears
  /// it.
  /// </summary>
  public IGalaxyObject RequestedSelection { get; set; }

  #region Current location info
  /// <summary>
  /// Current player's location.
  /// </summary>
  public GalaxyStarView CurrentStar
  {
    get
    {
      if (_currentLoc == null) return null;
      return (_currentLoc.Parent != null ? _currentLoc.Parent : _currentLoc) as GalaxyStarView;
    }
  }

  public GalaxyPlanetView CurrentPlanet { get { return _currentLoc; } }
  #endregion

  #region Selected galaxy object info
  /// <summary>
  /// Selecting a star returns that star, and selecting a planet returns its parent.
  /// </summary>
  public GalaxyStarView SelectedStar
  {
    get
    {
      if (_selection == null) return null;
      return (_selection.Parent != null ? _selection.Parent : _selection) as GalaxyStarView;
    }
  }
  public GalaxyPlanetView SelectedPlanet
  {
    get { return _selection as GalaxyPlanetView; }
  }
  #endregion

  #region Public properties
  /// <summary>
  /// True only while the player is in a free space with a positive ID.
  /// </summary>
  public bool CanReturn
  {
    get { return PlayerContext.S != null && PlayerContext.S.CurrentFreeSpaceID > 0; }
  }

  public IGalaxyObject NeedCameraFocus { get; set; }
  public GameObject ArrowEffect { get { return arrowEffect; } }
  public bool AnimatedCameraFocus { get; set; }
  public bool AllowAnimations { get; set; }
  public enum JumpStatuses
  {
    Return,
    CanJump,
    NoFuelTank,
    FuelTankBroken,
    NoHyperDrive,
    HyperDriveBroken,
    InsufficientHyperDriveLevel,
    InsufficientHyperDriveLevelSource,
    LocationIsLocked
  }

  /// <summary>
  /// Set only by FindPath; holds the result of the last path search.
  /// </summary>
  public JumpStatuses JumpStatus { get; private set; }
  public float PathDistance { get; private set; }
  /// <summary>
  /// hyperFuelToStart plus the floored product of PathDistance and hyperFuelToParsec; zero after
  /// ClearPath.
  /// </summary>
  public int FuelCost { get; private set; }
  #endregion 
#endregion

  #region GalaxyView access methods

  public void Preload()
  {
    // Animations stay off for the whole reset and are switched back on at the end.
    AllowAnimations = false;

    //Quick star recalculation to avoid visible star jump
    for (int n = 0; n < stars.Count; n++)
    {
      GalaxyStarView star = stars[n];
      star.Active = true;
      star.Active = false;
    }

    //Store current player location
    _currentLoc = null;
    // With no player context or no positive free space ID, the fixed fallback location is used.
    if (PlayerContext.S != null && PlayerContext.S.CurrentFreeSpaceID > 0)
      _currentLoc = FindObject(PlayerContext.S.CurrentFreeSpaceID) as GalaxyPlanetView;
    else
      _currentLoc = FindObject(130) as GalaxyPlanetView; //special: e_yakamal

    // Selects the requested object or the current location together with its planet, then drops
    // that selection again so nothing stays selected.
    reset(true);
    Select(null, false);

    for (int n = 0; n < links.Count; n++)
    {
      GalaxyLinkView link = links[n].view;
      link.Reset();
    }
    ArrowedObject = null;

    AllowAnimations = true;
  }

  public bool Active
  {
    set
    {
      AllowAnimations = false;
      
      // Picks the first active devourer event, or null when none is running.
      DevourerEvent = EventsManager.S.ActiveEvents.OfType<DevourersComplexEvent>().FirstOrDefault();

      // The minimap grid is only touched while the free space level is in minimap mode.
      if (ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapGrid != null && FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode)
      {
        if (value)
        {
          bRestoreMinimapGrid = true;
          ActionScreenCamera.S.MinimapGrid.SetActiveRecursively(false);
        }
        else if (!value && bRestoreMinimapGrid)
        {
          bRestoreMinimapGrid = false;
          ActionScreenCamera.S.MinimapGrid.SetActiveRecursively(true);
        }
      }

      //Hide galaxy
      for (int n = 0; n < stars.Count; n++)
      {
        GalaxyStarView star = stars[n];
        star.Active = value;
      }

      // Activation recomputes the location, reselects the planet, refreshes the menu and music,
      // and moves the location marker; deactivation only resets link views and the arrowed object.
      if (value)
      {
        //Store current player location
        _currentLoc = null;
        if (PlayerContext.S != null && PlayerContext.S.CurrentFreeSpaceID > 0)
          _currentLoc = FindObject(PlayerContext.S.CurrentFreeSpaceID) as GalaxyPlanetView;
        else
          _currentLoc = FindObject(130) as GalaxyPlanetView; //special: e_yakamal

        reset(true);
        UIGlobalMenu.Instance.UpdateMenu(null);
        if (SoundManager.instance)
          SoundManager.instance.playMusic();

        UpdateCurrentFx();

        AllowAnimations = true;
      }
      else
      {
        for (int n = 0; n < links.Count; n++)
        {
          GalaxyLinkView link = links[n].view;
          link.Reset();
        }
        ArrowedObject = null;
      }
    }
  }

  /// <summary>
  /// Setting a non-null object shows the tutorial arrow over the fly button, while setting null
  /// leaves any shown arrow alone.
  /// </summary>
  public IGalaxyObject ArrowedObject
  {
    get { return _arrowedObject; }
    set
    {
      _arrowedObject = value;
      if (value != null)
      {
        ArrowController.ShowArrow(GalaxyWindow.Instance.FlyButton.gameObject,
                                  TutorialArrowDirections.Top,
                                  50,
                                  false);
      }
    }
  }
  #endregion

  #region Constructor and galaxy object methods
  public static bool IsInGalaxyMode()
  {
    // In the editor without a player context the map counts as active, so it can be previewed.
    if (PlayerContext.S == null && Application.isEditor)
      return true;

    return WindowManager.IsOnTop<GalaxyWindow>();
  }
  #endregion

  #region Unity callbacks
  public void Awake()
  {
    DontDestroyOnLoad(gameObject);

    // The background texture is loaded by quality path only when the material has none; OnDestroy
    // clears it again so the next Awake reloads it.
    if (BackgroundMaterial.mainTexture == null)
      BackgroundMaterial.mainTexture = Resources.Load("Textures/" + UIQuality.GetPath(true) + "/GalaxyBackground", typeof(Texture2D)) as Texture2D;

    AllowAnimations = true;

    BuildStarList();

    // A second instance logs an error but still replaces S.
    if (S != null)
      Log.PrintError("GalaxyView already exists!");
    S = this;

    GameObject fxGalaxyMap = Resources.Load("Prefabs/FX/Interface/SpaceSystem/FX_Seamark") as GameObject;
    // Location marker effect, parented to this object and hidden until UpdateCurrentFx finds a
    // current location.
    _currentFx = Instantiate(fxGalaxyMap) as GameObject;
    _currentFx.active = false;
    _currentFx.transform.parent = transform;
    _currentFx.transform.position = Vector3.zero;
    _currentFx.transform.localScale = Vector3.one;
    _currentFx.transform.rotation = Quaternion.identity;
  }

  public void Start()
  {
    GalaxyModeController.AddToScene();
  }

  public bool IsLocationBeingDevoured(int locationID)
  {
    return DevourerEvent != null && DevourerEvent.FleetSpawnLocations.Contains(locationID);
  }

  public void ProcessWarningButtonClick(int locationID)
  {
    // The event window opens only when the ID belongs to a known planet view.
    var planet = FindObject(locationID) as GalaxyPlanetView;
    if (planet != null)
    {
      EventInfoWindow.CurrentTask = null;
      EventInfoWindow.HeaderText = "//TODO: header text...";
      EventInfoWindow.DescriptionText = "//TODO: description text...";
      EventInfoWindow.ShowButtonText = null;
      EventInfoWindow.AnimatedClosure = true;
      UITransitionManager.Instance.StartTransition<EventInfoWindow>();
    }
  }

  /// <summary>
  /// Clears the path and chooses RequestedSelection over the current location. Without
  /// bSelectPlanet only the parent star ends up selected, which is what the first Update does.
  /// </summary>
  private void reset(bool bSelectPlanet = false)
  {
    bInitialUpdate = false;
    ClearPath();
    IGalaxyObject need = (RequestedSelection != null) ? RequestedSelection : _currentLoc;
    RequestedSelection = null;

    //select parent star at first to create path, then select planet
    if (need != null)
    {
      Select(need.Parent, false);
      if (bSelectPlanet)
        Select(need, false);
    }
  }

  private GameObject _currentFx = null;
  public void UpdateCurrentFx()
  {
    // Hidden when there is no current location, otherwise moved onto it.
    _currentFx.active = _currentLoc != null;
    if (_currentLoc != null)
      _currentFx.transform.position = _currentLoc.Position;
  }

  public void OnDestroy()
  {
    if (BackgroundMaterial != null)
    {
      BackgroundMaterial.mainTexture = null;
    }

    if (S == this)
      S = null;
  }

  public void Update()
  {
    // Nothing runs while another window covers the galaxy window, including the initial reset.
    if (!WindowManager.IsOnTop<GalaxyWindow>()) return;

    if (bInitialUpdate)
      reset();

    if (arrowEffect != null && arrowObject != null)
    {
      // Projects the target from the galactic camera into UI space, then lifts the arrow 120 units
      // above it.
      Vector3 uiPos = UITools.ProjectWorldPointToUIPosition(arrowObject.Position,
                                                            GalaxyModeController.GalacticCamera,
                                                            WindowManager.MainUICamera);
      arrowEffect.transform.position = uiPos;
      UITools.RepositionY(arrowEffect.transform, arrowEffect.transform.localPosition.y + 120);
    }
  }

  //Triggered by tutorial. Only sets selection to given free space. Return is disallowed!!
  public void SelectFreeSpaceForTutorial(int freeSpaceID)
  {
    // Animations are off while selecting the star, and no planet or path is selected here.
    AllowAnimations = false;
    ClearPath();
    IGalaxyObject obj = FindObject(freeSpaceID);
    if (obj != null)
      Select(obj.Parent, false);
    AllowAnimations = true;
  }

  /// <summary>
  /// Handles selection in order: reselection refocuses the camera, the old selection is deselected,
  /// the path is rebuilt, and the new object and all its ancestors are marked selected.
  /// </summary>
  public void Select(IGalaxyObject selectable, bool animated)
  {
    //Reselect
    if (_selection == selectable)
    {
      //Refocus on selected object if camera was moved somewhere
      if (_selection != null)
      {
        // Reselecting the same object only re-marks it and requests the camera focus again; null
        // on null does nothing.
        _selection.Selected = true;
        AnimatedCameraFocus = animated;
        NeedCameraFocus = _selection;
      }

      return;
    }

    //Process previous selection
    if (_selection != null)
    {
      //Don't hide star if we selecting one of its child planets
      if (selectable == null || selectable.Parent != _selection)
      {
        // The old object's parent star is also deselected, unless the new selection is that star
        // or a sibling planet under it.
        _selection.Selected = false;
        if (_selection.Parent != null && _selection.Parent != selectable && selectable != null &&
            _selection.Parent != selectable.Parent)
          _selection.Parent.Selected = false;
      }
    }

    _selection = selectable;
    ArrowController.HideArrow();

    if (_selection != null)
    {
      var next = _selection;

      //Setup new path
      if (_currentLoc != null && _selection.Parent != null)
        FindPath(_currentLoc, _selection as GalaxyPlanetView);
      else
        ClearPath();

      //Set new selection state
      while (next != null)
      {
        next.Selected = true;
        next = next.Parent;
      }

      //Setup camera focus
      AnimatedCameraFocus = animated;
      NeedCameraFocus = _selection;
    }
  }

  /// <summary>
  /// Returns false when obj is null or no galaxy window exists. The target is stored before the
  /// window check, and any earlier arrow effect is destroyed first. Update then keeps the new arrow
  /// placed over the target.
  /// </summary>
  public bool ShowArrow(IGalaxyObject obj)
  {
    if (obj == null)
    {
      Log.Print("Invalid ShowArrow call!");
      return false;
    }

    arrowObject = obj;

    if(GalaxyWindow.Instance == null)
    {
      Log.Print("Arrow indicator won't work in obsolete galaxy mode!");
      return false;
    }

    if (arrowEffect != null)
      HideArrow();

    arrowEffect = UITools.SpawnUIEffect("Prefabs/FX/Interface/Helper/FX_Arrow", GalaxyWindow.Instance.gameObject);
    UITools.SetRotationZ(arrowEffect.transform, 270);

    return true;
  }

  public void HideArrow()
  {
    if (arrowEffect != null)
    {
      Destroy(arrowEffect);
      arrowEffect = null;
    }
  }

  /// <summary>
  /// Linear search through every star's planets, returning the first planet with a matching
  /// LocationID or null.
  /// </summary>
  public IGalaxyObject FindObject(int locationId)
  {
    foreach (GalaxyStarView star in stars)
    {
      foreach (GalaxyPlanetView planet in star.Planets)
      {
        if (planet.LocationID == locationId)
          return planet;
      }
    }
    return null;
  }
  #endregion

  #region Main menu
  /// <summary>
  /// Collects star and planet views, then creates two directed edges for each parsed area link
  /// whose target planet has a view. Both edges share one GalaxyLinkView that is marked as a hyper
  /// path when the two stars' hyper levels differ.
  /// </summary>
  void BuildStarList()
  {
    // Makes sure the parsed editor data exists before the area tables are read.
    if (EditorParsedData.S == null)
      new EditorParsedData();

    stars.Clear(); //just in case
    planets.Clear();

    if (Stars == null)
      return;

    int childCount = Stars.transform.childCount;
    for (int n = 0; n < childCount; ++n)
    {
      var star = Stars.transform.GetChild(n).GetComponent<GalaxyStarView>();
      if (star == null)
        continue;

      stars.Add(star);
      planets.AddRange(star.GetComponentsInChildren<GalaxyPlanetView>());
    }

    links.Clear(); //just in case
    graphEdges.Clear();

    bool need_build_graph = true;
    //build planet links with distances
    foreach (var planet in planets)
    {
      int starID = EditorParsedData.S.Areas[planet.LocationID].StarID;
      int star_hyper_level = EditorParsedData.S.StarSystems[starID].HyperLevel;

      // Both directions come from one link, so a pair listed twice in AreaLinks would make
      // graphEdges.Add throw on a duplicate key.
      foreach (var link in EditorParsedData.S.AreaLinks.Values.Where(a => a.FromArea.ID == planet.LocationID))
      {
        int targetId = link.ToArea.ID;

        var planetTarget = planets.Find(a => a.LocationID == targetId);
        // Links leading to areas without a planet view in the scene are skipped.
        if (planetTarget != null)
        {
          var edge_from = new GalaxyLinkData();
          var edge_to = new GalaxyLinkData();

          edge_from.sFrom = planet;
          edge_from.sTo = planetTarget;
          edge_from.distance = link.Distance;
          edge_to.sFrom = planetTarget;
          edge_to.sTo = planet;
          edge_to.distance = link.Distance;

          if (need_build_graph)
          {
            int hash_from = _MakeHash(edge_from.sFrom, edge_from.sTo);
            graphEdges.Add(hash_from, edge_from);
          }
          links.Add(edge_from);

          if (need_build_graph)
          {
            int hash_to = _MakeHash(edge_to.sFrom, edge_to.sTo);
            graphEdges.Add(hash_to, edge_to);
          }
          links.Add(edge_to);

          //build link views
          if (need_build_graph)
          {
            var linkView = new GalaxyLinkView(transform);
            int starIDTarget = EditorParsedData.S.Areas[planetTarget.LocationID].StarID;
            int star_target_hyper_level = EditorParsedData.S.StarSystems[starIDTarget].HyperLevel;
            linkView.HyperPath = (star_target_hyper_level != star_hyper_level);
            linkView.SetState(GalaxyLinkView.State.Normal);

            float fLinkOffset = LINK_OFFSET;
            Vector3 vFrom = edge_from.sFrom.transform.position;
            Vector3 vTo = edge_from.sTo.transform.position;
            Vector3 vLinkDir = vTo - vFrom;
            // Each end moves LINK_OFFSET along the link direction; for example, planets 200 units
            // apart give a 124-unit line.
            vFrom += vLinkDir.normalized * fLinkOffset;
            vTo -= vLinkDir.normalized * fLinkOffset;

            linkView.SetOrientation(vFrom, vTo);
            edge_from.view = linkView;
            edge_to.view = linkView;
          }
        }
      }
    }
  }
  #endregion

  #region Ship controls 
  /// <summary>
  /// Only a selected planet can be flown to. Selecting the current location goes back instead of
  /// jumping.
  /// </summary>
  public void FlyToSelection()
  {
    if (!(_selection is GalaxyPlanetView) || PlayerContext.S == null)
      return;

    int id = (_selection as GalaxyPlanetView).LocationID;

    if (id == PlayerContext.S.CurrentFreeSpaceID)
    {
      //Return back
      BackToCurrent();
      return;
    }

    // Fuel is truncated to an int before the check, so 21.9 fuel against a cost of 22 fails.
    int currentFuel = (int)PlayerContext.S.FuelLevel;
    if (currentFuel < FuelCost)
    {
      Items.FuelTank currentTank = PlayerContext.S.ShipSlots.FuelTank;
      // Tank upgrades are offered only when a tank is fitted and it cannot hold FuelCost even when
      // full; otherwise the refuelling window opens.
      if (currentTank != null && currentTank.FuelCapacity < FuelCost)
      {
        //Look for a bigger fuel tank in the inventory
        Items.FuelTank fuelTankInInventory = Useful.MaxBy(
          PlayerContext.S.Inventory.Items
            .Where(a => a.Type == ItemType.FuelTank && (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
            .Cast<Items.FuelTank>()
            .Where(a => a.FuelCapacity > currentTank.FuelCapacity && a.FuelCapacity >= FuelCost),
          a => a.FuelCapacity);

        if (fuelTankInInventory != null)
        {
          WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
          WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("GalaxyWindow.InstallBetterFuelTank"), FuelCost);
          WarningMessageBox.AllowCancelButton = true;
          WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
          // Yes closes the galaxy window, and when that transition ends it opens the equipment
          // fitting screen with the tank preselected.
          WarningMessageBox.OkButtonClick = () =>
          {
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
              FittingModeControler.Instance.RequestedSelectedItem = fuelTankInInventory;
              FittingModeControler.Instance.RequestedSelectedFilter = filters =>
                filters.Cast<FittingTypes.Fitting>().FirstOrDefault(a => a == FittingTypes.Fitting.FuelTank);
              UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT, null);
            };
            UITransitionManager.Instance.StartTransition<GalaxyWindow>(false, null, null);
          };
          WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
          WarningMessageBox.CancelButtonClick = () => ShowFuelWindow();
          UITransitionManager.Instance.StartTransition<WarningMessageBox>(true, null, null);
          return;
        }

        //Look for the cheapest bigger fuel tank in the shop
        Items.FuelTank bestAvailTank = Useful.MinBy(
          TradeManager.S.MainShop.Entries.Values
            .Where(a => !a.IsOutOfStock)
            .Select(a => ItemUtility.ItemReferences[a.TemplateID])
            .Where(a => a.Type == ItemType.FuelTank && (bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE) && a.Price[0].Currency != Currency.Reals)
            .Cast<Items.FuelTank>()
            .Where(a => a.FuelCapacity > currentTank.FuelCapacity && a.FuelCapacity >= FuelCost),
          a => a.Price[0].Value);

        if (bestAvailTank != null)
        {
          WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
          WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("GalaxyWindow.BuyBetterFuelTank"), FuelCost);
          WarningMessageBox.AllowCancelButton = true;
          WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
          // Yes closes the galaxy window, then opens the store view filtered to a non-special
          // group containing this tank's template.
          WarningMessageBox.OkButtonClick = () =>
          {
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
              FittingModeControler.Instance.RequestedSelectedItem = bestAvailTank;
              FittingModeControler.Instance.RequestedSelectedFilter = filters =>
                filters.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special &&
                                                               a.EntryInfos.Contains(new ItemFilter.EntryInfo(bestAvailTank.TemplateID)));
              UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE, null);
            };
            UITransitionManager.Instance.StartTransition<GalaxyWindow>(false, null, null);
          };
          WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
          WarningMessageBox.CancelButtonClick = () => ShowFuelWindow();
          UITransitionManager.Instance.StartTransition<WarningMessageBox>(true, null, null);
          return;
        }
      }

      ShowFuelWindow();
      return;
    }

    // The path is cleared before the flight starts, and the computed fuel cost is passed along.
    float fuel = FuelCost;
    ClearPath();
    PlayerContext.S.FlyIntoFreeSpace(id, true, fuel);
  }

  private void ShowFuelWindow()
  {
    FuelWindow.FuelNeededToJump = FuelCost;
    FuelWindow.Mode = FuelWindow.Modes.GALAXY_REFUELING;
    UITransitionManager.Instance.StartTransition<FuelWindow>(true, null, null);
  }

  public void BackToCurrent()
  {
    PlayerContext.S.BackToCurrentSpace();
  }

  public void OnCameraMoveCompleted()
  {
    if (_selection != null)
      _selection.OnSelectionCompleted();
  }
  #endregion 

  private void ClearPath()
  {
    // Link views are reset to Normal while the list still holds them; clearing the list first
    // would leave the old path lit.
    ShowCurrentPath(false);
    currentPath.Clear();
    FuelCost = 0;
    PathDistance = 0;
  }

  /// <summary>
  /// Sets JumpStatus and returns at the first failed check: same location, missing hyperdrive,
  /// missing fuel tank, then for different areas a locked target, too low a level for the source
  /// star, and too low a level for the target star. On success it builds the path, distance and
  /// fuel cost.
  /// </summary>
  private void FindPath(GalaxyPlanetView objFrom, GalaxyPlanetView objTo)
  {
    ClearPath();

    if (objFrom == objTo)
    {
      //same location
      JumpStatus = JumpStatuses.Return;
      return;
    }

    Items.HyperDrive hyperDrive = PlayerContext.S.ShipSlots.HyperDrive;

    if (hyperDrive == null)
    {
      JumpStatus = JumpStatuses.NoHyperDrive;
      return;
    }

    Items.FuelTank fuelTank = PlayerContext.S.ShipSlots.FuelTank;
    
    if (fuelTank == null)
    {
      JumpStatus = JumpStatuses.NoFuelTank;
      return;
    }

    AreaStaticInfo areaTo = EditorParsedData.S.Areas[objTo.LocationID];
    AreaStaticInfo areaFrom = EditorParsedData.S.Areas[objFrom.LocationID];

    if (areaTo != areaFrom)
    {
      if (!PlayerContext.S.Stats.OpenedLocations.Contains(objTo.LocationID))
      {
        JumpStatus = JumpStatuses.LocationIsLocked;
        return;
      }
      else if (hyperDrive.HyperLevel < areaFrom.Star.HyperLevel)
      {
        JumpStatus = JumpStatuses.InsufficientHyperDriveLevelSource;
        return;
      }
      else if (hyperDrive.HyperLevel < areaTo.Star.HyperLevel)
      {
        JumpStatus = JumpStatuses.InsufficientHyperDriveLevel;
        return;
      }
    }

    // A missing path throws instead of leaving an empty path.
    var path = Useful.GetShortestPath(areaFrom, areaTo, false);

    if (path == null)
      throw new Exception("Can't find path on galaxy map!");

    for (int n = 0; n < path.Count - 1; ++n)
    {
      AreaStaticInfo s1 = (AreaStaticInfo) path[n];
      AreaStaticInfo s2 = (AreaStaticInfo) path[n + 1];

      // Each consecutive area pair becomes one directed edge. Single throws unless exactly one
      // planet view has that ID.
      currentPath.Add(GetEdge(planets.Single(a => a.LocationID == s1.ID),
                              planets.Single(a => a.LocationID == s2.ID)));
    }

    PathDistance = currentPath.Sum(a => a.distance);
    // For example, hyperFuelToStart 10, hyperFuelToParsec 0.5 and a distance of 25 give 10 +
    // floor(12.5) = 22.
    FuelCost = Data.EditorParsedData.S.Settings["hyperFuelToStart"].Value<int>() + Mathf.FloorToInt(PathDistance * Data.EditorParsedData.S.Settings["hyperFuelToParsec"].Value<float>());

    ShowCurrentPath(true);
    JumpStatus = JumpStatuses.CanJump;
  }

  /// <summary>
  /// Lighting passes each edge's endpoint positions to its view, and hiding returns every path edge
  /// to Normal.
  /// </summary>
  public void ShowCurrentPath(bool visible)
  {
    if (visible)
    {
      //if star destination is selected, don't show path to destination
      if (currentPath.Count > 0 && _selection.Parent != null)
      {
        foreach(GalaxyLinkData edge in currentPath)
          edge.view.SetState(GalaxyLinkView.State.PathEnabled, edge.sFrom.transform.position, edge.sTo.transform.position);
      }
    }
    else
    {
      foreach (GalaxyLinkData edge in currentPath)
        edge.view.SetState(GalaxyLinkView.State.Normal);
    }
  }

  /// <summary>
  /// Puts the low 15 bits of the source ID in the upper half and those of the target in the lower
  /// half. For example, 5 to 7 gives 5 &lt;&lt; 16 + 7 = 327687, and 7 to 5 gives a different key.
  /// Keys stay unique only while IDs are below 32768, and an ID of 0 yields the reserved key 0.
  /// </summary>
  private int _MakeHash(GalaxyPlanetView fromStar, GalaxyPlanetView toStar)
  {
    if (fromStar.LocationID == 0 || toStar.LocationID == 0) return 0;
    return ((fromStar.LocationID & 0x7FFF) << 16) + (toStar.LocationID & 0x7FFF);
  }

  private GalaxyLinkData GetEdge(GalaxyPlanetView starFrom, GalaxyPlanetView starTo)
  {
    int hash = _MakeHash(starFrom, starTo);
    // Key 0 means a location ID of 0, which never has an edge.
    if (hash == 0) return null;
    GalaxyLinkData edge;
    if (graphEdges.TryGetValue(hash, out edge))
      return edge;
    return null;
  }

  /// <summary>
  /// One direction of a link between two planet views; the reverse edge shares the same view and
  /// distance.
  /// </summary>
  public class GalaxyLinkData
  {
    public GalaxyPlanetView sFrom;
    public GalaxyPlanetView sTo;
    public float distance;
    public GalaxyLinkView view;
    public override string ToString()
    {
      return "[" + sFrom.Title + "->" + sTo.Title + "] (" + distance + ")";
    }
  }
}
