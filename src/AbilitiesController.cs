/*
 * Drives the abilities window. It builds three scrolling lists of abilities, one per ability
 * group, shows how many of each power crystal the player holds, and spends crystals to learn an
 * ability, offering to buy any shortfall with real money. The static open and close entry points
 * share a single static Instance. With Preload set, the window is created once while hidden, and
 * later it is shown or hidden by shifting its children sideways instead of being rebuilt. Awake
 * builds the widgets, Start loads icon textures and fills the lists, and OnDestroy releases those
 * textures and clears Instance.
 */
using System;
using System.Linq;
using UnityEngine;

public class AbilitiesController : MonoBehaviour
{
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OkButton;
    public UILabel LightningAbilitiesLabel;
    public UILabel TelekinesisAbilitiesLabel;
    public UILabel FlameAbilitiesLabel;
    public UILabel CollectedCrystalsLabel;
    public UITable CategoriesTable;
    public UITable CrystalsTable;
    public UIVirtualList LightningAbilitiesList;
    public UIVirtualList TelekinesisAbilitiesList;
    public UIVirtualList FlameAbilitiesList;
    public UITexture Shade;
    public UITexture TutorialShade;
    /// <summary>
    /// These material arrays are handed to the matching UIVirtualList in Awake.
    /// </summary>
    public Material[] LightningAbilitiesListMaterials;
    public Material[] TelekinesisAbilitiesListMaterials;
    public Material[] FlameAbilitiesListMaterials;

    private enum ArrowState
    {
        ACTIVE,
        PASSIVE
    };
    
    private UICheckedImageButton PersonaCategoryButton;
    private UICheckedImageButton AbilitiesCategoryButton;
    private UIPanel AbilitiesPanel;

    /// <summary>
    /// Returns null when no window exists, so callers can ask for the shade without checking
    /// Instance first.
    /// </summary>
    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    public static AbilitiesController Instance { get; set; }

    public static bool Preload { get; set; }

    private bool bInitialized;

    /// <summary>
    /// With Preload, the first call only creates the instance, which Awake hides, and it does not
    /// push it as a window; later calls push the existing instance as modal and toggle it visible.
    /// Without Preload, a call creates, pushes and refreshes a window only when none exists.
    /// </summary>
    public static void AddToScene()
    {
        if (Preload)
        {
            if (Instance == null)
            {
                var prefab = (GameObject)Resources.Load("Prefabs/UI/Abilities/AbilitiesUI", typeof(GameObject));
                Instance = UITools.AddUIObject<AbilitiesController>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                UIGlobal.OnWindowOpened(Instance);
                WindowManager.PushWindow<AbilitiesController>("Prefabs/UI/Abilities/AbilitiesUI", WindowManager.ShowFlags.Modal, Instance);
                // Because Awake has already set bInitialized, switchVisibility also runs
                // updateData here.
                Instance.switchVisibility();
                // The tutorial shade starts fully transparent each time the window is shown.
                Instance.TutorialShade.alpha = 0;
            }
        }
        else
        {
            if (Instance == null)
            {
                Instance = WindowManager.PushWindow<AbilitiesController>("Prefabs/UI/Abilities/AbilitiesUI");
                Instance.updateData();
                Instance.TutorialShade.alpha = 0;
                UIGlobal.OnWindowOpened(Instance);
            }
        }
    }

    /// <summary>
    /// Does nothing unless this window is on top. When preloaded, the instance is hidden and its
    /// list icons are unloaded, and the pop call receives !Preload as its flag.
    /// </summary>
    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<AbilitiesController>())
            return;

        if (Preload)
        {
            Instance.switchVisibility();
            Instance.unloadAbilitiesListsTextures();
        }

        WindowManager.PopWindow<AbilitiesController>(!Preload);

        // Unused assets are unloaded after the pop, and PlayerContext is told about the unload.
        Resources.UnloadUnusedAssets();
        PlayerContext.S.OnResourcesUnload();

        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;//forcely refresh after deleting textures
    }
    
    /// <summary>
    /// Assumes Instance exists; the back button goes through the same closing transition as the
    /// Close and OK buttons.
    /// </summary>
    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    /// <summary>
    /// A missing prefab is only logged, and setup goes on with the null prefab.
    /// </summary>
    private void Awake()
    {
        var abilityButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Abilities/AbilityListItem", typeof(GameObject));
        var crystalItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Abilities/CrystalItem", typeof(GameObject));
        var categoryButtonPrefab = (GameObject)Resources.Load("Prefabs/UI/Fitting/CategoryButton", typeof(GameObject));

        if(abilityButtonPrefab == null || crystalItemPrefab == null || categoryButtonPrefab == null)
            Log.Print("Failed to load one of abilities window prefabs!");

        AbilitiesPanel = GetComponent<UIPanel>();

        CloseButton.onClick = onCloseButtonClick;
        OkButton.onClick = onOkButtonClick;
        OkButton.SetText(Localization.Instance.Get("Global.OK"));

        FlameAbilitiesLabel.text = Localization.Instance.Get("Abilities.FlameAbilities");
        TelekinesisAbilitiesLabel.text = Localization.Instance.Get("Abilities.TelekinesisAbilities");
        LightningAbilitiesLabel.text = Localization.Instance.Get("Abilities.LightningAbilities");
        CollectedCrystalsLabel.text = Localization.Instance.Get("Abilities.CollectedCrystals");

        // Creates two category tabs, but only the Persona tab reacts to clicks (see
        // onCategoryButtonClick).
        PersonaCategoryButton = addCategoryButton(Localization.Instance.Get("Abilities.Persona"), _personaCtgIconStandard, _personaCtgIconChecked, categoryButtonPrefab);
        AbilitiesCategoryButton = addCategoryButton(Localization.Instance.Get("Abilities.Abilities"), _abilitiesCtgIconStandard, _abilitiesCtgIconChecked, categoryButtonPrefab);
        updateCategoriesIcons();
        CategoriesTable.ForceReposition();
        CategoriesTable.DisableHeightReposition = true;

        LightningAbilitiesList.Initialize(abilityButtonPrefab, 5, LightningAbilitiesListMaterials);
        TelekinesisAbilitiesList.Initialize(abilityButtonPrefab, 5, TelekinesisAbilitiesListMaterials);
        FlameAbilitiesList.Initialize(abilityButtonPrefab, 5, FlameAbilitiesListMaterials);

        // Creates three crystal slots in order; updatePlayerCrystalsCount maps slot index 0..2
        // onto UICrystalItem.CrystalTypes, so this order must match that enum.
        for (var i = 0; i < 3; i++)
        {
            var crystalItem = UITools.AddUIObject<UICrystalItem>(CrystalsTable.gameObject, crystalItemPrefab);
            crystalItem.Label.text = string.Empty;
            crystalItems.Add(crystalItem);
        }
        CrystalsTable.ForceReposition();

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // bInitialized is still false at this point, so hiding here skips the widget refresh and
        // updateData.
        if (Preload)
            switchVisibility();

        // Set last, so switchVisibility refreshes widgets and data only after Awake has built
        // them.
        bInitialized = true;
    }

    /// <summary>
    /// Loads the icon of every ability in every group and registers a texture reference for each;
    /// texturesList keeps them until OnDestroy releases them. Then it builds the three lists.
    /// </summary>
    private void Start()
    {
        foreach(AbilityStaticInfo abilityStaticInfo in Data.EditorParsedData.S.Abilities.Values.ToArray())
        {
            var iconTexture = (Texture) Resources.Load("Textures/" + UIQuality.GetPath(false) + "/Icons/Abilities/" + abilityStaticInfo.Icon, typeof(Texture));
            UITexturesManager.AddTextureReference(iconTexture);
            texturesList.Add(iconTexture);
        }

        // Destruction fills the flame list and Energy fills the lightning list, as mapped by the
        // switch in fillAbilitiesList.
        fillAbilitiesList(AbilityGroups.Destruction);
        fillAbilitiesList(AbilityGroups.Telekinesis);
        fillAbilitiesList(AbilityGroups.Energy);
    }

    /// <summary>
    /// Layer 1 gets the standard icon twice, then Category_disabled, then the checked icon twice;
    /// updateCategoriesIconsHelper uses the same pattern to swap icons later.
    /// </summary>
    private UICheckedImageButton addCategoryButton(string text, string iconName, string checkedIconName, GameObject prefab)
    {
        UICheckedImageButton categoryButton = UITools.AddUIObject<UICheckedImageButton>(CategoriesTable.gameObject, prefab);
        categoryButton.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
        categoryButton.SetText(text);
        categoryButton.onClick = onCategoryButtonClick;
        return categoryButton;
    }

    /// <summary>
    /// Only the Persona tab switches windows: this window is removed and the persona window added
    /// while shade updates are suspended, and shade updates are then re-enabled. A click on the
    /// Abilities tab does nothing.
    /// </summary>
    private void onCategoryButtonClick(UIComplexImageButton button)
    {
        if (button == PersonaCategoryButton)
        {
            WindowManager.DisableShadeUpdate = true;
            RemoveFromScene();
            PersonaWindow.AddToScene();
            WindowManager.DisableShadeUpdate = false;
        }
    }

    /// <summary>
    /// Subtracts the count of explicitly unlocked abilities from the count of the player's
    /// abilities. It returns false only when that difference is 2 or 3, and true for any other
    /// value, including 0 or a negative one.
    /// </summary>
    public static bool HasUnlearnedAbilities()
    {
        int numOfUnlearned = PlayerContext.S.Abilities.Count() - PlayerContext.S.ExplicitlyUnlockedAbilities.Count();
        if (numOfUnlearned == 2 || numOfUnlearned == 3)
            return false;

        return true;
    }

    private void updateCategoriesIconsHelper(UIComplexImageButton button, string standardSprite, string checkedSprite)
    {
        button.SetLayerSprite(1, standardSprite, standardSprite, "Category_disabled", checkedSprite, checkedSprite);
    }
    /// <summary>
    /// When HasUnlearnedAbilities is true, the Abilities tab shows the exclamation sprite in both
    /// standard and checked states; otherwise it shows its normal icons.
    /// </summary>
    private void updateCategoriesIcons()
    {
        if (HasUnlearnedAbilities())
        {
            updateCategoriesIconsHelper(AbilitiesCategoryButton, _exclamationCtgIcon, _exclamationCtgIcon);
        }
        else
        {
            updateCategoriesIconsHelper(AbilitiesCategoryButton, _abilitiesCtgIconStandard, _abilitiesCtgIconChecked);
        }
    }

    /// <summary>
    /// Rebuilds one group's list from scratch, with the group's abilities ordered by
    /// AbilityComparer. The player's highest owned ability by that comparer is ACTIVATED and other
    /// owned ones are LEARNED. An unowned ability is CAN_BE_LEARNED only if it is explicitly
    /// unlocked and is either first in the group or follows an owned one; otherwise it is
    /// CAN_NOT_BE_LEARNED_YET. Example: for A,B,C,D with A and B owned and C unlocked, the states
    /// are LEARNED, ACTIVATED, CAN_BE_LEARNED, CAN_NOT_BE_LEARNED_YET.
    /// </summary>
    private void fillAbilitiesList(AbilityGroups abilityGroup, bool bRestoreScrolling = false)
    {
        UIVirtualList list = null;
        float scrollPos = 0;

        // An unknown group logs an error and leaves every list untouched.
        switch (abilityGroup)
        {
            case AbilityGroups.Destruction:
                list = FlameAbilitiesList;
                break;

            case AbilityGroups.Telekinesis:
                list = TelekinesisAbilitiesList;
                break;

            case AbilityGroups.Energy:
                list = LightningAbilitiesList;
                break;

            default:
                Log.PrintError("Invalid group!");
                return;
        }

        // The old position is read before ClearAll and ResetScrolling wipe it, so a rebuild after
        // learning can return to it.
        if (bRestoreScrolling)
            scrollPos = list.GetScrollPos();

        // Lock and Unlock bracket the clear and all the Add calls.
        list.Lock();
        list.ClearAll();
        list.ResetScrolling();

        var abilities = Data.EditorParsedData.S.Abilities.Values
                        .Where(a => a.Group == abilityGroup)
                        .OrderBy(a => a, new AbilityComparer())
                        .ToArray();

        // This is null when the player owns no ability in this group; then no item reaches the
        // ACTIVATED check and no scroll target is chosen.
        var maxAbility = Useful.MaxBy(PlayerContext.S.Abilities.Where(a => a.I.Group == abilityGroup),
                                      a => a.I,
                                      new AbilityComparer());

        UIAbilityListItemData lastItemData = null;
        UIAbilityListItemData scrollToItemData = null;

        for (var i = 0; i < abilities.Length; i++)
        {
            var ability = abilities[i];

            var itemData = new UIAbilityListItemData();

            // The ability object itself serves as the item ID.
            itemData.ID = ability;
            itemData.Ability = ability;
            itemData.IsUltimateAbility = (i == abilities.Length - 1);
            itemData.Type = Useful.CastEnum<UIAbilityButton.Types>(ability.Group);
            itemData.Owner = list;

            // Need this to update ability icon location for channel abilities when learn new ability.
            if (i > 0)
                itemData.PrevAbility = abilities[i - 1];
            
            if (PlayerContext.S.Abilities.Any(b => b.I == ability))
            {
                if (ability == maxAbility.I)
                {
                    itemData.State = UIAbilityButton.States.ACTIVATED;
                }
                else
                {
                    itemData.State = UIAbilityButton.States.LEARNED;
                }
            }
            else
            {
                // The previous ability in sorted order must be owned, so abilities in a group open
                // one after another.
                var canBeLearned = i == 0 || PlayerContext.S.Abilities.Any(x => x.I == abilities[i - 1]);

                if (PlayerContext.S.ExplicitlyUnlockedAbilities.Contains(new AbilityTypeAndSubLevel(ability.Type, ability.SubLevel)) && canBeLearned)
                    itemData.State = UIAbilityButton.States.CAN_BE_LEARNED;
                else
                    itemData.State = UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET;
            }

            list.Add(itemData);

            // The scroll target is the item just before the highest owned ability. When that
            // ability is first in the group, no earlier item exists and the target stays null.
            if (maxAbility != null &&
                ability == maxAbility.I &&
                lastItemData != null)
            {
                scrollToItemData = lastItemData;
            }

            lastItemData = itemData;
        }

        list.Unlock();

        // A restoring rebuild goes back to the saved position; a fresh fill scrolls to the chosen
        // target.
        if (bRestoreScrolling)
            list.SetScrollPos(scrollPos, true, false);
        else
            list.ScrollToItem(scrollToItemData, false, false);
    }

    /// <summary>
    /// Spends crystals of the button's type to learn its ability, where diff is the shortfall
    /// between the ability's crystal price and the crystals on board. With enough crystals, they
    /// are removed, the ability is gained, and the group list and crystal counts refresh at once.
    /// </summary>
    public void OnAbilityLearnClick(UIAbilityButton abilityButton)
    {
        var crystalItemId = ItemUtility.PowerCrystals[abilityButton.CrystalType].TemplateID;
        var playerCrystalsCount = ItemUtility.CountItems(crystalItemId, ItemUtility.CountItemsLocation.AllOnBoard);
        var diff = abilityButton.Ability.PriceCrystalAmount - playerCrystalsCount;
        //not enough crystals?
        if (diff > 0)
        {
            var crystalItem = ItemUtility.ItemReferences[crystalItemId];
            // Gives the real-money price of the shortfall from the first price entry, rounded up
            // per store stack: diff 3, price 10 and stack 4 give ceil(30 / 4) = 8.
            var price = Mathf.CeilToInt((float)(diff * crystalItem.Price[0].Value) / crystalItem.StoreStack);

            WarningMessageBox.IconType = WarningMessageBox.IconTypes.NO_MONEY;
            WarningMessageBox.TitleText = Localization.Instance.Get("MessageBox.NoMoneyTitle");
            WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("MessageBox.NoAbilityCrystals"), diff);
            WarningMessageBox.AllowCancelButton = false;
            WarningMessageBox.AllowActionButton = true;
            WarningMessageBox.ActionButtonText = Localization.Instance.Get("Store.PurchaseButton");
            WarningMessageBox.ActionButtonPrice = price;
            WarningMessageBox.ActionButtonPhase = WarningMessageBox.ActionButtonPhases.CRYSTALS;
            // Runs when the player confirms the purchase. It stops with the bank window if money
            // is short, or with a cargo warning if the crystals can't fit and overloading is off.
            // Otherwise it buys exactly diff crystals, which brings the count up to the price,
            // then learns the ability, refreshes the views, saves and updates the tab icon.
            WarningMessageBox.ActionButtonClick = () =>
            {
                if (PlayerContext.S.RealMoney < price)
                {
                    UIGlobal.ShowGoToBankWindow();
                    return;
                }

                if (!PlayerContext.S.Inventory.CanAddItem(crystalItem, diff) && !PlayerContext.S.IsCargoOverloadingAllowed)
                {
                    PlayerContext.S.WarnCargoOverload();
                    return;
                }

                PlayerContext.S.RealMoney -= price;
                PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(crystalItemId, diff), PlayerContext.S.IsCargoOverloadingAllowed);

                // The full price can only be removed after the bought crystals have been added.
                ItemUtility.RemoveItems(crystalItemId, abilityButton.Ability.PriceCrystalAmount);
                PlayerContext.S.GainAbility(abilityButton.Ability.Type, abilityButton.Ability.SubLevel);
                //update list to show new ability
                fillAbilitiesList(abilityButton.Ability.Group, true);
                //update crystals list
                updatePlayerCrystalsCount();

                PlayerContext.S.SaveToDisk(false);
                updateCategoriesIcons();
            };

            // WarningMessageBox settings are static, so all of them are set before this transition
            // opens the box.
            UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
        }
        else
        {
            ItemUtility.RemoveItems(crystalItemId, abilityButton.Ability.PriceCrystalAmount);
            PlayerContext.S.GainAbility(abilityButton.Ability.Type, abilityButton.Ability.SubLevel);
            //update list to show new ability
            fillAbilitiesList(abilityButton.Ability.Group, true);
            //update crystals list
            updatePlayerCrystalsCount();
        }
    }

    /// <summary>
    /// Searches only the items currently visible in the three lists. It returns the action button
    /// of the first item with the given ability ID, or null if none is visible.
    /// </summary>
    public UIComplexImageButton GetAbilityBuyButton(int abilityId)
    {
        var lists = new [] {LightningAbilitiesList, TelekinesisAbilitiesList, FlameAbilitiesList};

        foreach (var list in lists)
        {
            for(int i = 0; i < list.VisibleItems.size;++i)
            {
                var item = list.VisibleItems.buffer[i] as UIAbilityListItemData;

                if (item.Ability.ID == abilityId)
                    return ((UIAbilityButton)item.cachedButton).ActionButton;
            }
        }

        return null;
    }

    /// <summary>
    /// Marks the Abilities tab checked without animation, then refreshes the three lists' items and
    /// the crystal counts.
    /// </summary>
    private void updateData()
    {
        AbilitiesCategoryButton.Checked = true;
        AbilitiesCategoryButton.skipAnimation();

        LightningAbilitiesList.UpdateItems();
        TelekinesisAbilitiesList.UpdateItems();
        FlameAbilitiesList.UpdateItems();

        updatePlayerCrystalsCount();
    }
    
    /// <summary>
    /// Slot i gets crystal type i, and its label shows the count of that crystal found anywhere on
    /// board.
    /// </summary>
    private void updatePlayerCrystalsCount()
    {
        for(var i = 0; i < crystalItems.size; i++)
        {
            var item = crystalItems.buffer[i];
            item.CrystalType = (UICrystalItem.CrystalTypes)i;
            
            item.Label.text = ItemUtility.CountItems(
                ItemUtility.PowerCrystals[item.CrystalType].TemplateID,
                ItemUtility.CountItemsLocation.AllOnBoard).ToString();
        }
    }

    /// <summary>
    /// Drops the texture references taken in Start, unloads the list icons and clears Instance, so
    /// that AddToScene creates a new window next time.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < texturesList.size; ++i)
        {
            var texture = texturesList.buffer[i];
            UITexturesManager.RemoveTextureReference(texture);
        }
        texturesList.Clear();

        unloadAbilitiesListsTextures();

        Instance = null;
    }

    /// <summary>
    /// Unloads each list button's icon texture, skipping empty buffer entries and buttons whose
    /// GameObject is gone.
    /// </summary>
    private void unloadAbilitiesListsTextures()
    {
        var lists = new UIVirtualList[]
        {
            LightningAbilitiesList, 
            TelekinesisAbilitiesList, 
            FlameAbilitiesList
        };

        foreach (var list in lists)
        {
            for (var i = 0; i < list.ButtonsList.size; i++)
            {
                var button = list.ButtonsList.buffer[i] as UIAbilityButton;
                if(button == null || button.gameObject == null)
                    continue;

                UITexturesManager.UnloadTexture(button.IconTexture);
            }
        }
    }
    
    //used for preloading and can't be toggled on event
    private void switchVisibility()
    {
        // Each call flips visibility: children move 24000 units left to hide and back right to
        // show, so calls must alternate to keep them in place. Panel updates are switched off
        // while the window is hidden.
        bVisible = !bVisible;

        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + (bVisible ? 24000f : -24000f));
        }

        // The widget refresh and updateData run only after Awake has finished.
        if (bInitialized)
            UITools.ForceAllWidgetsUpdate(transform);

        AbilitiesPanel.DisableUpdates = !bVisible;

        if (bInitialized)
        {
            updateData();
        }
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onOkButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    /// <summary>
    /// Close, OK and the back button all end here and start the closing transition.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<AbilitiesController>(false);
    }

    /// <summary>
    /// Sprite names for the category tab icons; the exclamation sprite replaces the Abilities icons
    /// in updateCategoriesIcons.
    /// </summary>
    private string _personaCtgIconStandard = "signB_Character";
    private string _personaCtgIconChecked = "signY_Character";
    private string _abilitiesCtgIconStandard = "signB_Ability";
    private string _abilitiesCtgIconChecked = "signY_Ability";
    private string _exclamationCtgIcon = "New_quest_icon_large";

    /// <summary>
    /// Holds the icon textures referenced in Start and released in OnDestroy.
    /// </summary>
    private BetterList<Texture> texturesList = new BetterList<Texture>(5);

    /// <summary>
    /// Starts true, and the first switchVisibility call in Awake under Preload sets it to false.
    /// </summary>
    private bool bVisible = true;

    /// <summary>
    /// Holds the three crystal slots created in Awake, where each slot's index equals its crystal
    /// type.
    /// </summary>
    private BetterList<UICrystalItem> crystalItems = new BetterList<UICrystalItem>(3);
}
