/*
 * Drives the battle and mining HUD: it builds eight consumable belt slots and six ability buttons
 * once, then fills them from the player's belts, abilities and inventory. It also animates the
 * swap between the free-space UI and this panel. AddToScene creates the single Instance and runs
 * Initialize before anything else. StartTransition chains animation callbacks, counting two
 * free-space animation ends before the battle panel animates in or after it has animated out.
 * UpdateData rebinds the buttons whenever the mode turns on, and Update refreshes clickability,
 * counts, combo state and effects every frame while Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Items;

public class BattleModeController : MonoBehaviour
{
    /// <summary>
    /// Phase values given to ship indicator buttons: 0 for enemy ships, 1 for the player's side.
    /// </summary>
    private const int EnemyPhase = 0;
    private const int PlayerPhase = 1;

    /// <summary>
    /// Suffixes appended to a base icon name from extractBaseIconName to pick the normal, pressed
    /// and ability sprite variants.
    /// </summary>
    private const String NormalIconPostfix = "_normal";
    private const String PressedIconPostfix = "_pressed";
    private const String AbilityIconPostfix = "_ability";

    /// <summary>
    /// Panel whose visibility and animation end callback drive the battle half of StartTransition.
    /// </summary>
    private UIVisiblePanel Panel;

    /// <summary>
    /// Material of the spawned low-health effect, cached in Initialize so Update can set its alpha
    /// each frame.
    /// </summary>
    private Material LowHealthEffectMaterial;
    
    /// <summary>
    /// Battle orb stack shown on ModulesButton; assign it through SelectedBuffCharge so the button
    /// and ChosenBattleOrbID stay in step.
    /// </summary>
    private IItemStack selectedBuffCharge = null;
    /// <summary>
    /// Next ability of the current combo, chosen by UpdateCombo; Update highlights the ability
    /// button bound to it and the Active setter clears it.
    /// </summary>
    private Ability hilightedAbility = null;
    
    private BattleModeAnimator animator = null;
    /// <summary>
    /// Original x of the left abilities frame, captured in Start and reused by UpdateData when
    /// three non-attack abilities are shown.
    /// </summary>
    private float xDefaultLeftAbilitiesFramePartPos = 0f;

    /// <summary>
    /// Eight belt slots in Initialize order: 0-3 map to the defence belt, 4-7 to the attack belt.
    /// </summary>
    private List<UICooldownImageButton> beltButtons = new List<UICooldownImageButton>();
    /// <summary>
    /// Six ability slots: 0-2 are attack abilities, 3-5 the other groups.
    /// </summary>
    private List<UIBattleCooldownButton> abilityButtons = new List<UIBattleCooldownButton>();

    /// <summary>
    /// The two maps are kept as inverses: AddAuxiliaryShipInfo adds to both, and ClearTargetList
    /// and OnDestroy clear both.
    /// </summary>
    Dictionary<Ship, UIIndicatorButton> shipButtons = new Dictionary<Ship, UIIndicatorButton>(0);
    Dictionary<UIComplexImageButton, Ship> buttonsToShip = new Dictionary<UIComplexImageButton, Ship>(0);

    /// <summary>
    /// Backgrounds parallel to beltButtons and to ability slots 3-5, reached by index through
    /// buffer; only alpha is changed to show or hide them.
    /// </summary>
    BetterList<UISprite> itemBackgroundsList = new BetterList<UISprite>(8);
    BetterList<UISprite> abilityBackgroundsList = new BetterList<UISprite>(3);

    /// <summary>
    /// Direction of the transition in progress; read by both animation callbacks and reset once the
    /// battle panel has finished appearing.
    /// </summary>
    bool bActivateBattleMode = false;

    /// <summary>
    /// Counts free-space animation ends; StartTransition resets it and onFreeSpaceAnimationEnd acts
    /// on the second one.
    /// </summary>
    int completedAnimationsCounter = 0;
    Action onAnimationEndAction = null;

    /// <summary>
    /// Starts true so that the Active = false in AddToScene passes the change check and runs the
    /// full deactivation path once.
    /// </summary>
    bool bActive = true;


    public static BattleModeController Instance { get; private set; }

    public BattleUIView View;

    private enum BeltButtonTypes
    {
        CONSUMABLE_COMMON = 0,
        CONSUMABLE_ADVANCED = 1,
        CONSUMABLE_RARE = 2
    }

    /// <summary>
    /// True on the mining screen; belt, ability and target wiring branch on this throughout.
    /// </summary>
    public bool IsMining
    {
        get
        {
            return PlayerContext.S.CurrentScreen == GameScreen.Mining;
        }
    }
    
    /// <summary>
    /// The setter acts only on an actual change, so assigning the current value does nothing.
    /// </summary>
    private bool Active
    {
        get
        {
            return bActive;
        }
        set
        {
            // Toggling switches every piece of the HUD together: view, belt, ability and ship
            // buttons, free-space battle flag, main target button and panel updates.
            if (bActive != value)
            {
                bActive = value;

                View.Visible = value;
                hilightedAbility = null;
                
                FreeSpaceModeController.Instance.BattleMode = value;

                for (int i = 0; i < beltButtons.Count; ++i)
                {
                    UICooldownImageButton button = beltButtons[i];
                    button.Visible = value;
                }

                for (int i = 0; i < abilityButtons.Count; ++i)
                {
                    UICooldownImageButton button = abilityButtons[i];
                    // Ability buttons stay hidden while mining even when the mode is active.
                    button.Visible = value && !IsMining;
                }

                foreach (KeyValuePair<Ship, UIIndicatorButton> record in shipButtons)
                {
                    record.Value.Visible = value;
                }

                if (bActive)
                {
                    // Rebinding happens only on activation, so the buttons reflect the inventory
                    // and abilities at that moment.
                    UpdateData();
                }

                UIPlayersInformation.Instance.BattleMode = bActive;
                // The main target button may be deselected only outside the battle mode or while
                // mining.
                UIPlayersInformation.Instance.Target.MainShipButton.AllowDeselection = !bActive || IsMining;
                if (bActive)
                {
                    UIPlayersInformation.Instance.Target.MainShipButton.onClick = checkMainTarget;
                }
                else
                {
                    UIPlayersInformation.Instance.Target.MainShipButton.onClick = null;
                    // Leaving the mode unloads the combo and ability icon textures.
                    UITexturesManager.UnloadTexture(View.ComboButton.IconTexture);
                    for (int i = 0; i < abilityButtons.Count; ++i)
                    {
                        UITexturesManager.UnloadTexture(abilityButtons[i].IconTexture);
                    }
                }

                // Panel updates are stopped while inactive.
                View.Panel.DisableUpdates = !bActive;
                View.PlayerPanel.DisableUpdates = !bActive;
            }
        }
    }
    
    /// <summary>
    /// Hiding or showing the panel plays its animation, which ends in the callback StartTransition
    /// installed; the animator runs only while visible.
    /// </summary>
    public bool Visible
    {
        get
        {
            return Panel.Visible;
        }
        set
        {
            Panel.Visible = value;
            animator.enabled = value;
        }
    }

    public bool IsAnimationInProgress { get; private set; }

    /// <summary>
    /// The setter clears ModulesButton's checked state, swaps layer 1 to the orb icon and re-checks
    /// it only if it was checked before and a charge is set, so clearing the selection always
    /// leaves the button unchecked with the default sprite.
    /// </summary>
    public IItemStack SelectedBuffCharge
    {
        get
        {
            return selectedBuffCharge;
        }
        set
        {
            selectedBuffCharge = value;

            bool isChecked = View.ModulesButton.Checked;
            View.ModulesButton.Checked = false;

            if (selectedBuffCharge != null)
            {
                View.ModulesButton.SetAllLayersSprite(1, selectedBuffCharge.BaseItem.Icon);

                if (isChecked)
                {
                    View.ModulesButton.Checked = true;
                }

                // A non-null charge is also remembered as the chosen orb, which UpdateData and
                // UpdateBattleOrb later look up by template ID.
                PlayerContext.S.ChosenBattleOrbID = selectedBuffCharge.BaseItem.TemplateID;
            }
            else
            {
                View.ModulesButton.SetAllLayersSprite(1, "Module_Default");
            }
        }
    }

    /// <summary>
    /// Must run before use: it loads the battle UI prefab under the main UI camera, attaches this
    /// controller to it, publishes Instance, builds the buttons and starts inactive.
    /// </summary>
    public static void AddToScene()
    {
        GameObject uiPrefab = (GameObject)Resources.Load("Prefabs/UI/Battle/BattleUI");
        BattleUIView uiController = UITools.AddUIObject<BattleUIView>(WindowManager.MainUICamera.gameObject, uiPrefab);

        Instance = uiController.gameObject.AddComponent<BattleModeController>();
        Instance.View = uiController;
        Instance.Initialize();
        Instance.Active = false;
    }

    /// <summary>
    /// Begins the animated swap. Entering: free-space UI hides, both hide animations end in
    /// onFreeSpaceAnimationEnd, which activates and shows this panel, whose end reaches
    /// onBattleAnimationEnd. Leaving: this panel hides first, then onBattleAnimationEnd brings back
    /// the free-space UI and its two ends finish in onFreeSpaceAnimationEnd. Input stays blocked
    /// until the last step.
    /// </summary>
    public void StartTransition(bool bBattleMode, Action onAnimationEnd = null)
	{
		IsAnimationInProgress = true;
        if (!bBattleMode)
        {
            // When leaving, the player name and health bar are hidden right away, before any
            // animation runs.
            View.PlayerNameLabel.text = String.Empty;
            View.PlayerHealthProgressBar.Visible = false;
            View.PlayerHealthBackground.Visible = false;
        }

		PlayerContext.S.Ship.RecalcMainParameters(false);
		UIGlobal.BlockInput = true;
        bActivateBattleMode = bBattleMode;

        this.onAnimationEndAction = onAnimationEnd;

		// Both free-space elements report to the same callback, which counts them; the counter
		// starts from zero on each transition.
		completedAnimationsCounter = 0;
		UIGlobalMenu.Instance.onAnimationEnd = onFreeSpaceAnimationEnd;
		FreeSpaceModeController.Instance.onAnimationEnd = onFreeSpaceAnimationEnd;

        if (!bActivateBattleMode)
        {
            Panel.onAnimationEnd = onBattleAnimationEnd;
            Visible = false;
        }
        else
        {
            // Only reached when entering, so this always hides the free-space UI here.
            changeFreespaceUIVisibility(!bBattleMode);
        }
	}

	private void changeFreespaceUIVisibility(bool bVisible)
    {
        UIGlobalMenu.Instance.Visible = bVisible;
        FreeSpaceModeController.Instance.Visible = bVisible;
    }

    /// <summary>
    /// Acts on the second call, one from UIGlobalMenu and one from FreeSpaceModeController; earlier
    /// calls only count.
    /// </summary>
    private void onFreeSpaceAnimationEnd(object anima)
	{
		++completedAnimationsCounter;
		if (completedAnimationsCounter >= 2)
		{
			completedAnimationsCounter = 0;

			if (bActivateBattleMode)
			{
				// Activation happens before the panel is shown so UpdateData has bound the buttons
				// before they animate in.
				Active = true;
                if (PlayerContext.S.CurrentScreen == GameScreen.Mining)
                {
                    Instance.View.MiningIndicator.HideIndicator = true;
                }

				Panel.onAnimationEnd = onBattleAnimationEnd;
				Visible = true;
			}
			else
			{
				if (!PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath)
				{
					// Input stays blocked if the free-space player is invisible after death.
					UIGlobal.BlockInput = false;
				}

                if (onAnimationEndAction != null)
                {
                    onAnimationEndAction();
                }

                // The low-health effect Update may have turned on is switched off once back in
                // free space.
                View.LowHealthEffectPlaceholder.SetActiveRecursively(false);
                IsAnimationInProgress = false;
             }
		}
	}

	/// <summary>
	/// When leaving, deactivates and starts the free-space UI animation; when entering, this is the
	/// last step, so it unblocks input, shows player info if a battle exists and runs the caller's
	/// action. The animator is reset in both cases.
	/// </summary>
	private void onBattleAnimationEnd(object anima)
	{
        if (!bActivateBattleMode)
        {
            Active = false;
            changeFreespaceUIVisibility(true);
        }
        else
        {
            // Clearing the flag here means a later hide of the panel is treated as leaving.
            bActivateBattleMode = false;

            UIGlobal.BlockInput = false;

            if (BattleInstance.S != null)
            {
                View.PlayerNameLabel.text = PlayerContext.S.PlayerName;
                View.PlayerHealthProgressBar.Visible = true;
                View.PlayerHealthBackground.Visible = true;
                BattleInstance.S.UpdatePlayerData();
            }

            if (onAnimationEndAction != null)
            {
                onAnimationEndAction();
            }

            IsAnimationInProgress = false;
        }

        animator.Reset();
	}

	private void onConsumableButtonClick(UIComplexImageButton button)
	{
		// Starts a cooldown only when the clicked button is a cooldown button; other button types
		// are ignored.
		UICooldownImageButton consumable = button as UICooldownImageButton;
		if (consumable != null)
		{
			consumable.StartCooldown();
		}
	}

    /// <summary>
    /// Any button that becomes checked is unchecked at once, so belt and ability buttons act as
    /// plain press buttons.
    /// </summary>
    private void onCoooldownButtonCheck(UICheckedImageButton button, bool bInput)
    {
        if (button.Checked)
        {
            button.Checked = false;
        }
    }

    /// <summary>
    /// Adds a ship button to the enemy or player table and records it in both maps; returns false
    /// when the prefab or the table is missing. Dictionary.Add throws if the same ship is added
    /// twice.
    /// </summary>
    public bool AddAuxiliaryShipInfo(Ship ship, bool bEnemy)
    {
        GameObject buttonPrefab = (GameObject)Resources.Load("Prefabs/UI/Battle/ShipButton", typeof(GameObject));
        if (buttonPrefab == null)
        {
            Log.Print("Ship button prefab was not found!");
            return false;
        }

        UITable shipsTable = bEnemy ? View.EnemyShipsTable : View.PlayerShipsTable;
        if (shipsTable == null)
        {
            Log.Print("Battle UI prefab is not configured properly!");
            return false;
        }

        GameObject newObject = NGUITools.AddChild(shipsTable.gameObject, buttonPrefab);
        UIIndicatorButton shipButton = newObject.GetComponent<UIIndicatorButton>();
        shipButton.Phase = bEnemy ? EnemyPhase : PlayerPhase;
        shipButton.IconSprite = "Icon_Health";
        // The button is filled from the ship here, and Update calls UpdateInfo again every frame.
        shipButton.UpdateInfo(ship);
        shipButton.onClick = onClickEnemy;
        shipButton.AllowDeselection = false;

        shipButtons.Add(ship, shipButton);
        buttonsToShip.Add(shipButton, ship);

        shipsTable.Reposition();
        
        return true;
    }

    public void ClearTargetList()
    {
        foreach (KeyValuePair<Ship, UIIndicatorButton> record in shipButtons)
        {
            // Unity's Destroy takes effect later in the frame, so detaching the parent and
            // removing the click handler take the button out of the table and out of use at once.
            record.Value.cachedTransform.parent = null;
            record.Value.onClick = null;
            UnityEngine.Object.Destroy(record.Value.gameObject);
        }

        shipButtons.Clear();
        buttonsToShip.Clear();
    }
	
	/// <summary>
	/// Only works for buttons registered in buttonsToShip; the indexer throws for any other button.
	/// </summary>
	private void onClickEnemy(UIComplexImageButton button)
	{
        if (Active)
        {
            Ship targetShip = buttonsToShip[button];
            PlayerContext.S.BattleShip.ChangeTarget(targetShip);
        }
	}

    private void checkMainTarget(UIComplexImageButton button)
    {
        if (Active)
        {
            // The main target button passes null as the new target.
            PlayerContext.S.BattleShip.ChangeTarget(null);
        }
    }

    /// <summary>
    /// A ship with its own button gets that button checked and the main button unchecked; any other
    /// ship, including null, unchecks all ship buttons and checks the main button. The first branch
    /// does not uncheck the other ship buttons.
    /// </summary>
    public void UpdateSelectShip(Ship ship)
    {
        UIIndicatorButton shipButton;
        if (shipButtons.TryGetValue(ship, out shipButton))
        {
            shipButton.Checked = true;
            UIPlayersInformation.Instance.Target.MainShipButton.Checked = false;
        }
        else
        {
            foreach (UIIndicatorButton otherShipButton in shipButtons.Values)
            {
                otherShipButton.Checked = false;
            }
            UIPlayersInformation.Instance.Target.MainShipButton.Checked = true;
        }
    }
	
	private void Start()
    {
        // Captured before UpdateData can move the frame, so it holds the layout position for three
        // abilities.
        xDefaultLeftAbilitiesFramePartPos = View.LeftAbilitiesFramePart.cachedTransform.localPosition.x;
        
        View.PlayerNameLabel.text = String.Empty;
        View.PlayerHealthProgressBar.Visible = false;
        View.PlayerHealthBackground.Visible = false;

        UIAnchor[] anchors = GetComponentsInChildren<UIAnchor>();
        for (int i = 0; i < anchors.Length; ++i)
        {
            // Each anchor places its widget once and then stops updating.
            anchors[i].UpdateAndDeactivate();
        }
    }

    /// <summary>
    /// Rebinds every HUD button for the current mode. In battle: picks the battle orb, binds eight
    /// belt slots and six ability slots, and lays out the ability frame. In mining: shows four
    /// blank belt slots, binds a plasma drill to slot 0, hides the abilities and wires the mining
    /// button. Called by the Active setter on activation.
    /// </summary>
    public void UpdateData()
    {
        if (!IsMining)
        {
            // With no orb chosen, the stack with the highest Awesomeness is picked and the orb is
            // turned on; with a chosen ID, that stack is looked up and the choice is dropped if
            // the player no longer has it.
            if (PlayerContext.S.ChosenBattleOrbID == null)
            {
                SelectedBuffCharge = PlayerContext.S.Inventory.GetStacksOfType<BattleOrb>().MaxBy(a => a.BaseItem.Awesomeness);
                if (SelectedBuffCharge != null)
                {
                    PlayerContext.S.IsBattleOrbEnabled = true;
                }
            }
            else
            {
                SelectedBuffCharge = PlayerContext.S.Inventory.GetStacksOfType<BattleOrb>().FirstOrDefault(a => a.BaseItem.TemplateID == PlayerContext.S.ChosenBattleOrbID);
                if (SelectedBuffCharge == null)
                {
                    PlayerContext.S.IsBattleOrbEnabled = false;
                    PlayerContext.S.ChosenBattleOrbID = null;
                }
            }
        }

        if (View.ModulesButton.Visible)
        {
            // Disabled is lifted around the Checked assignment and then set again; Update
            // recomputes Disabled every frame while the button is visible.
            View.ModulesButton.Disabled = false;
            View.ModulesButton.Checked = PlayerContext.S.IsBattleOrbEnabled;
            View.ModulesButton.Disabled = true;
        }

        View.ModuleCheckIcon.Visible = false;

        if (!IsMining)
        {
            // bAllFour is fixed at true, so the limit is 8 and each of the eight slots counts as
            // existing.
            bool bAllFour = true;
            for (int i = 0; i < beltButtons.Count; ++i)
            {
                bool bSlotExists = i < (bAllFour ? 8 : 4);
                UISprite bg = itemBackgroundsList.buffer[i];
                bg.alpha = bSlotExists ? 1f : 0f;

                UICooldownImageButton b = beltButtons[i];

                // Slots 0-3 read DefenceBelt.References[i] and slots 4-7 read
                // AttackBelt.References[i - 4]; for example i = 6 reads attack reference 2.
                BeltInventory.InventoryBagReference d = PlayerContext.S != null ? i < 4 ? PlayerContext.S.DefenceBelt.References[i] : PlayerContext.S.AttackBelt.References[i - 4] : null;

                BeltButtonTypes type = BeltButtonTypes.CONSUMABLE_COMMON;
                if (d != null && d.Amount > 0 && bSlotExists)
                {
                    // Quality picks the button phase: Common 0, Advanced 1, Rare 2; any other
                    // quality keeps Common.
                    switch (d.BagForUse.BaseItem.Quality)
                    {
                        case ItemQuality.Advanced:
                            type = BeltButtonTypes.CONSUMABLE_ADVANCED;
                            break;
                        case ItemQuality.Common:
                            type = BeltButtonTypes.CONSUMABLE_COMMON;
                            break;
                        case ItemQuality.Rare:
                            type = BeltButtonTypes.CONSUMABLE_RARE;
                            break;
                    }
                }
                b.Phase = (int)type;
                b.Visible = bSlotExists;

                if (d != null && d.Amount > 0 && bSlotExists)
                {
                    // A filled slot stores its bag reference in UserData, which OnBeltButtonClick,
                    // Update and GetBeltButton cast back.
                    b.IconSprite = ItemUtility.ItemReferences[d.ItemTemplateID].Icon;
                    b.UserData = d;
                    
                    b.onClick = OnBeltButtonClick;
                }
                else
                {
                    // Empty slots show a default item icon on the defence side and a default
                    // missile icon on the attack side.
                    b.IconSprite = i < 4 ? "Item_Default" : "Missile_Default";
                    b.UserData = null;
                    
                    b.onClick = null;
                }
            }
        }
        else
        {
            // Mining hides the attack half and shows the defence half as blank slots, with no
            // handler bound.
            for (int i = 4; i < 8; ++i)
            {
                UICooldownImageButton b = beltButtons[i];

                itemBackgroundsList.buffer[i].alpha = 0f;

                b.Phase = 0;
                b.Visible = false;
                b.IconSprite = "dummy";
                b.UserData = null;
                b.onClick = null;
            }

            for (int i = 0; i < 4; ++i)
            {
                UICooldownImageButton b = beltButtons[i];

                itemBackgroundsList.buffer[i].alpha = 1f;

                b.Phase = 0;
                b.Visible = true;
                b.IconSprite = "dummy";
                b.UserData = null;
                b.onClick = null;
            }

            // The first plasma drill in the inventory goes into slot 0 with the mining click
            // handler; in mining mode UserData holds an Item rather than a bag reference.
            Item pla = PlayerContext.S.Inventory.Items.FirstOrDefault(a => a.Type == ItemType.PlasmaDrill);
            if (pla != null)
            {
                BeltButtonTypes type = BeltButtonTypes.CONSUMABLE_COMMON;
                switch (pla.Quality)
                {
                    case ItemQuality.Advanced:
                        type = BeltButtonTypes.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        type = BeltButtonTypes.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        type = BeltButtonTypes.CONSUMABLE_RARE;
                        break;
                }

                UICooldownImageButton plasma = beltButtons[0];
                plasma.Phase = (int)type;
                plasma.IconSprite = pla.Icon;
                plasma.UserData = pla;
                plasma.onClick = OnMiningBeltButtonClick;
            }
        }

        View.MiningButton.SetText(IsMining ? Localization.Instance.Get("FreeSpace.Action.Mine") : String.Empty);

        if (!IsMining)
        {
            // Counts only non-attack abilities that were bound; the count drives the frame layout
            // below.
            int abilitiesCount = 0;
            for (int i = 0; i < abilityButtons.Count; ++i)
            {
                bool isAttackAbility = i < 3;

                UISprite bg = null;
                if (!isAttackAbility)
                {
                    bg = abilityBackgroundsList.buffer[i - 3];
                    bg.alpha = 1;
                }

                UIBattleCooldownButton b = abilityButtons[i];
                b.Visible = true;

                Ability handler = null;

                if (isAttackAbility)
                {
                    if (!BattleInstance.S.IsNotWeaponAbility)
                    {
                        // Attack abilities are ordered by InterfacePosition and slot i takes the
                        // i-th one; ElementAt throws if the player has fewer than three.
                        handler = PlayerContext.S.Abilities.Where(a => a.I.Group == AbilityGroups.Attack).OrderBy(a => a.I.InterfacePosition).ElementAt(i);
                    }
                }
                else
                {
                    // Keeps one ability per non-attack group, the greatest by AbilityComparer,
                    // ordered by InterfacePosition; slot 3 takes the first. This query is rebuilt
                    // on each of the three passes.
                    Ability[] abs = (
                                    from a in PlayerContext.S.Abilities
                                    where a.I.Group != AbilityGroups.Attack
                                    group a by a.I.Group into g
                                    select g.MaxBy(b => b.I, new AbilityComparer())
                                    ).OrderBy(a => a.I.InterfacePosition)
                                    .ToArray();

                    // With fewer groups than slots the rest stay empty; for example two groups
                    // fill slots 3 and 4 and leave slot 5 hidden with its background cleared.
                    if ((i - 3) >= abs.Length)
                    {
                        handler = null;
                    }
                    else
                    {
                        handler = abs[i - 3];
                    }
                }

                if (handler != null)
                {
                    // The icon's last underscore suffix is dropped so the variant suffixes can be
                    // added: a base of "Shot_big" becomes "Shot_normal" and "Shot_pressed" for
                    // attack slots, or "Shot_ability" for the others.
                    string iconName = extractBaseIconName(handler.I.Icon);

                    b.ValueIconSprite = "icon_infinity";
                    if (isAttackAbility)
                    {
                        b.setIconSprites(iconName + NormalIconPostfix, iconName + PressedIconPostfix);
                    }
                    else
                    {
                        b.IconSprite = iconName + AbilityIconPostfix;
                    }
                    b.forceUpdate();

                    b.SetText(1, String.Empty);
                    b.UserData = handler;
                    b.onClick = OnAbilityButtonClick;

                    b.Hilight = false;
                    b.Visible = true;

                    if (!isAttackAbility)
                    {
                        abilitiesCount++;
                    }
                }
                else
                {
                    b.ValueIconSprite = String.Empty;
                    b.IconSprite = "dummy";
                    b.Hilight = false;
                    b.SetText(String.Empty);
                    b.UserData = null;
                    b.onClick = null;

                    if (bg != null)
                    {
                        bg.alpha = 0f;
                    }

                    b.Visible = false;
                }
            }

            // Both frame halves, the energy bar's minimum label and the disabled energy bar follow
            // whether any non-attack ability was bound.
            View.LeftAbilitiesFramePart.alpha = abilitiesCount > 0 ? 1f : 0f;
            View.RightAbilitiesFramePart.alpha = abilitiesCount > 0 ? 1f : 0f;

            View.EnergyBar.MinLabel.Visible = abilitiesCount > 0;
            View.DisabledEnergyProgressBar.Visible = abilitiesCount == 0;
            if (abilitiesCount > 0)
            {
                float xPos = xDefaultLeftAbilitiesFramePartPos;
                // One or two abilities use the view's preset x, three use the default from Start.
                if (abilitiesCount == 1)
                {
                    xPos = View.xSingleAbilityFramePartPos;
                }
                else if (abilitiesCount == 2)
                {
                    xPos = View.xTwoAbilitiesFramePartPos;
                }

                UITools.RepositionX(View.LeftAbilitiesFramePart.cachedTransform, xPos);
            }
        }
        else
        {
            for (int i = 0; i < 3; ++i)
            {
                UISprite bg = abilityBackgroundsList.buffer[i];
                bg.alpha = 0f;
            }

            // The mining button forwards clicks to the current mining instance's asteroid click.
            View.MiningButton.onClick = (b) => { MiningInstance.S.OnAsteroidClick(); };

            // All six ability buttons are cleared and hidden while mining.
            for (int i = 0; i < 6; ++i)
            {
                UIBattleCooldownButton b = abilityButtons[i];

                b.ValueIconSprite = String.Empty;
                b.IconSprite = "dummy";
                b.Hilight = false;
                b.SetText(String.Empty);

                b.UserData = null;
                b.onClick = null;

                b.Visible = false;
            }
        }

        View.TimerLabel.Visible = false;
        View.StatusLabel.Visible = false;

        // The store is offered outside mining and PvP and only when the battle allows the mini
        // store; the curve uses the same rule.
        View.StoreButton.Visible = !IsMining && PlayerContext.S.AllowMiniStoreInBattleCondition && !PlayerContext.S.IsPvpCondition;
        View.StoreButton.onClick = onStoreButtonClick;

        View.ComboButton.onClick = OnComboButtonClick;
        View.ComboButton.forceUpdate();

        View.StoreButtonCurve.alpha = !IsMining && PlayerContext.S.AllowMiniStoreInBattleCondition && !PlayerContext.S.IsPvpCondition ? 1f : 0f;
        
        UIPlayersInformation.Instance.Target.Type = TargetPhaseType.FLEET_ENEMY;
    }

    private string extractBaseIconName(String iconName)
    {
        // Cuts at the last underscore, so "a_b_c" gives "a_b"; a name with no underscore is
        // returned whole.
        int iLast = iconName.LastIndexOf("_");
        return (iLast != -1) ? iconName.Substring(0, iLast) : iconName;
    }

    /// <summary>
    /// Called once from AddToScene: hides the panel without animation, creates the eight belt slots
    /// and six ability slots with backgrounds, wires the module buttons and spawns the low-health
    /// effect.
    /// </summary>
    private void Initialize()
    {
        animator = View.GetComponent<BattleModeAnimator>();
        animator.enabled = false;
        Panel = gameObject.GetComponent<UIVisiblePanel>();
        Panel.DisableAlphaChange = true;
        Panel.Visible = false;
        // The panel starts hidden with its hide animation skipped, so no end callback fires during
        // setup.
        Panel.SkipAnimation();

        View.EnergyBar.ShowValueRange = true;

        GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/UI/Battle/Consumable", typeof(GameObject));
        GameObject itemBackgroundPrefab = (GameObject)Resources.Load("Prefabs/UI/Battle/ConsumableBackground", typeof(GameObject));

        for (int i = 0; i < 8; ++i)
        {
            // Slots 0-3 and their backgrounds go into the first tables, slots 4-7 into the second,
            // matching the defence and attack belt split used elsewhere.
            GameObject newBackground = NGUITools.AddChild(i < 4 ? View.ItemBackgroundsTable1.gameObject : View.ItemBackgroundsTable2.gameObject, itemBackgroundPrefab);
            UISprite sprite = newBackground.GetComponent<UISprite>();
            itemBackgroundsList.Add(sprite);
            sprite.MakePixelPerfect();
            sprite.alpha = 0f;

            GameObject newObject = NGUITools.AddChild(i < 4 ? View.ItemsTable1.gameObject : View.ItemsTable2.gameObject, itemPrefab);
            UICooldownImageButton uiCooldownImageButton = newObject.GetComponent<UICooldownImageButton>();
            beltButtons.Add(uiCooldownImageButton);

            uiCooldownImageButton.ValueIconSprite = null;
            
            uiCooldownImageButton.onCheck = onCoooldownButtonCheck;
            uiCooldownImageButton.Visible = false;
        }

        View.ItemsTable1.Reposition();
        View.ItemsTable2.Reposition();

        View.ItemBackgroundsTable1.Reposition();
        View.ItemBackgroundsTable2.Reposition();

        int attackIconsMaterialsIndex = 0;
        int abilityIconsMaterialsIndex = 0;
        // Slots 0-2 use the attack prefab in the attack table; slots 3-5 use the ability prefab
        // and also get a background in the abilities background table.
        for (int i = 0; i < 6; ++i)
        {
            bool isAttackAbility = i < 3;
             
            GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Battle/" + (isAttackAbility ? "AttackAbility" : "ConsumableAbility"), typeof(GameObject));

            UITable currentTable = isAttackAbility ? View.AttackAbilitiesTable : View.AbilitiesTable;
            if (!isAttackAbility)
            {
                GameObject newBackground = NGUITools.AddChild(View.AbilitiesBackgroundsTable.gameObject, itemBackgroundPrefab);
                UISprite background = newBackground.GetComponent<UISprite>();
                abilityBackgroundsList.Add(background);
                background.MakePixelPerfect();
                background.alpha = 0f;
            }
            UIBattleCooldownButton uiCooldownImageButton = UITools.AddUIObject<UIBattleCooldownButton>(currentTable.gameObject, prefab);
            uiCooldownImageButton.onCheck = onCoooldownButtonCheck;
            uiCooldownImageButton.TexturesFolderName = "Abilities";

            // Materials are given out in slot order, one per button that has an icon texture, so
            // the view's material arrays need an entry for each such button.
            if (uiCooldownImageButton.IconTexture != null)
            {
                if (isAttackAbility)
                {
                    uiCooldownImageButton.IconTexture.material = View.AttackIconsMaterials[attackIconsMaterialsIndex];
                    attackIconsMaterialsIndex++;
                }
                else
                {
                    uiCooldownImageButton.IconTexture.material = View.AbilityIconsMaterials[abilityIconsMaterialsIndex];
                    abilityIconsMaterialsIndex++;
                }
            }


            abilityButtons.Add(uiCooldownImageButton);
        }

        View.AbilitiesTable.Reposition();
        View.AbilitiesBackgroundsTable.Reposition();
        View.AttackAbilitiesTable.Reposition();

        View.ComboButton.TexturesFolderName = "Abilities";

        // Checking the modules button turns the battle orb on and plays the booster sound;
        // unchecking turns it off.
        View.ModulesButton.onCheck = (b, u) => 
        { 
            PlayerContext.S.IsBattleOrbEnabled = View.ModulesButton.Checked;
            if (View.ModulesButton.Checked) SoundManager.instance.PlayAudioUI(UISoundPreset.S.Booster);
        };
        
        View.ModuleSelectButton.onCheck = onModuleSelectButtonCheck;

        GameObject lowHealh = UITools.SpawnUIEffect("Prefabs/FX/Interface/Display/FX_MinHeath", View.LowHealthEffectPlaceholder);
        // Under flexible scaling the effect's first child is scaled to half the active screen
        // width and height.
        if (UIRoot.Root.scalingStyle == UIRoot.Scaling.Flexible)
        {
            UITools.SetScaleXY(lowHealh.transform.GetChild(0).transform, UIRoot.Root.activeWidth / 2, UIRoot.Root.activeHeight / 2);
        }

        // The material is cached before the placeholder is deactivated; the effect then stays off
        // until Update needs it.
        LowHealthEffectMaterial = View.LowHealthEffectPlaceholder.GetComponentInChildren<MeshRenderer>().material;
        View.LowHealthEffectPlaceholder.SetActiveRecursively(false);
    }
    
    /// <summary>
    /// Looks the chosen orb up again by template ID; when none matches, the setter resets the
    /// button to its default sprite.
    /// </summary>
    public void UpdateBattleOrb()
    {
        SelectedBuffCharge = PlayerContext.S.Inventory.GetStacksOfType<BattleOrb>().FirstOrDefault(a => a.Item.TemplateID == PlayerContext.S.ChosenBattleOrbID);
    }
    
    private void OnDestroy()
    {
        // Unloads the combo and ability textures, checking each object for null because teardown
        // order among objects is not fixed.
        if (View != null && View.gameObject != null)
        {
            if (View.ComboButton != null && View.ComboButton.gameObject != null)
            {
                UITexturesManager.UnloadTexture(View.ComboButton.IconTexture);
            }

            for (int i = 0; i < abilityButtons.Count; ++i)
            {
                UIBattleCooldownButton button = abilityButtons[i];
                if (button != null && button.gameObject != null)
                {
                    UITexturesManager.UnloadTexture(button.IconTexture);
                }
            }
        }

        if (UIPlayersInformation.Instance != null)
        {
            UIPlayersInformation.Instance.Target.MainShipButton.onClick = null;
        }

        shipButtons.Clear();
        buttonsToShip.Clear();
    }

    public string StatusText
    {
        set
        {
        }
    }
    
    /// <summary>
    /// Uses the slot's item on its bag, logs it in PvP, and marks the belt used for this phase.
    /// Ignored while paused, except in tutorial mode.
    /// </summary>
    private void OnBeltButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.IsPaused && !TutorialController.TutorialMode)
        {
            return;
        }

        BeltInventory.InventoryBagReference bag = (BeltInventory.InventoryBagReference)button.UserData;
        Item item = bag.BagForUse.BaseItem;

        ((IUsable)item).Use(bag);

        if ((BattleInstance.S != null) && BattleInstance.S.IsPvpBattle)
        {
            PlayerContext.S.Pvp.PvpLog.AddEntry(new ItemUsedPvpLogEntry()
                                                    {
                                                        ItemID = item.TemplateID,
                                                        ShipIndex = PlayerContext.S.BattleShip.Index
                                                    });
        }

        for (int i = 0; i < beltButtons.Count; ++i)
        {
            if (beltButtons[i] == button)
            {
                // Any defence item closes the defence belt for the phase.
                if (i < 4)
                {
                    PlayerContext.S.DefenceBelt.WasUsedOnCurrentPhase = true;
                }
                else
                {
                    if (item is Rocket)
                    {
                        BattleInstance.S.PlayerRocketsUsedInPhaseCount++;
                        // The rocket limit per phase is the launcher's NumShots, or 1 without a
                        // launcher; with NumShots 3 the third rocket closes the attack belt. Other
                        // attack items close it at once.
                        int maxCountForPhase = (PlayerContext.S.Ship.ItemsInSlots.Launcher == null) ? 1 : PlayerContext.S.Ship.ItemsInSlots.Launcher.NumShots;
                        if (BattleInstance.S.PlayerRocketsUsedInPhaseCount == maxCountForPhase)
                        {
                            PlayerContext.S.AttackBelt.WasUsedOnCurrentPhase = true;
                        }
                    }
                    else
                    {
                        PlayerContext.S.AttackBelt.WasUsedOnCurrentPhase = true;
                    }
                }
                break;
            }
        }

        BattleInstance.S.CheckTutorialArrows();
    }
    
    private void OnMiningBeltButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.IsPaused && !TutorialController.TutorialMode)
        {
            return;
        }

        // In mining mode UserData is the Item bound in UpdateData; it is used with no bag, and the
        // flag set afterwards makes Update grey out the belt.
        IUsable item = (IUsable)button.UserData;
        item.Use(null);
        MiningInstance.S.HasUsedConsumable = true;
    }

    private void OnAbilityButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.IsPaused && !TutorialController.TutorialMode)
        {
            return;
        }

        // UserData is set by UpdateData; buttons with no ability have no click handler, so a cast
        // here always sees an Ability.
        Ability ability = (Ability)button.UserData;
        if (ability.CanUse())
        {
            ability.Use();
        }
    }

    private void onStoreButtonClick(UIComplexImageButton button)
    {
        BattleInstance.S.ToggleAllEnergySpheres(false);
        UITransitionManager.Instance.StartTransition<BattleConsoleWindow>(true);
    }
    
    private void OnComboButtonClick(UIComplexImageButton button)
    {
        if (PlayerContext.S.IsPaused && !TutorialController.TutorialMode)
        {
            return;
        }
        
        // UserData is the next combo step or the finisher, set by UpdateCombo.
        Ability comboAbility = (Ability)button.UserData;
        if (comboAbility.CanUse())
        {
            comboAbility.Use();
        }
    }

    private void onModuleSelectButtonCheck(UICheckedImageButton button, bool bUserInput)
    {
        if (button.Checked)
        {
			UITransitionManager.Instance.StartTransition<ModulesController>(true);
        }
    }

    /// <summary>
    /// Runs only while Active. Each frame it sets the clickable state of every belt and ability
    /// button, refreshes counts, costs and combo display, updates ship indicators, the orb button
    /// and the energy bar, and drives the low-health effect.
    /// </summary>
    private void Update ()
    {
        if (!Active)
        {
            return;
        }

        // Buttons are allowed while mining if no phase move was made yet, or in battle if the
        // player can act; later checks may only turn Clickable off, never back on.
        bool allowButtons = IsMining && (MiningInstance.S != null) && !MiningInstance.S.MadePhaseMove
                            || !IsMining && (BattleInstance.S != null) && BattleInstance.S.CanPlayerAct;

		for (int i = 0; i < beltButtons.Count; ++i)
		{
            beltButtons[i].Clickable = allowButtons;
		}
		
		for (int i = 0; i < abilityButtons.Count; ++i)
		{
		    UIBattleCooldownButton button = abilityButtons[i];
		    Ability ability = (Ability)button.UserData;
            button.Clickable = allowButtons;
			button.Hilight = allowButtons && ability == hilightedAbility;
		}

        // The rest runs only on the mining or battle screen.
        if (PlayerContext.S.CurrentScreen != GameScreen.Mining && PlayerContext.S.CurrentScreen != GameScreen.Battle)
        {
            return;
        }

        View.ComboButton.Disabled = !allowButtons;

        for (int i = 0; i < beltButtons.Count; ++i)
        {
            UICooldownImageButton beltButton = beltButtons[i];

            if (!IsMining)
            {
                BeltInventory.InventoryBagReference bag = (BeltInventory.InventoryBagReference)beltButton.UserData;

                if (bag != null && bag.Amount > 0)
                {
                    BeltInventory belt = i < 4 ? PlayerContext.S.DefenceBelt : PlayerContext.S.AttackBelt;
                    // A belt already used this phase reports WrongPhase without asking the item;
                    // otherwise the item decides.
                    CanUseStatus result = belt.WasUsedOnCurrentPhase ? new CanUseStatus { Type = CanUseStatus.SType.WrongPhase } : ((IUsable)bag.BagForUse.BaseItem).CanUse();

                    beltButton.SetText(bag.Amount.ToString());
                    // FillAmount 0 shows the slot as usable and 1 covers it as blocked.
                    if (result)
                    {
                        beltButton.FillAmount = 0f;
                    }
                    else
                    {
                        beltButton.Clickable = false;
                        beltButton.FillAmount = 1f;
                    }
                }
                else
                {
                    // A slot whose bag ran out is reset to the empty look and phase 0.
                    beltButton.Phase = 0;
                    beltButton.SetText(String.Empty);
                    beltButton.FillAmount = 1f;
                    beltButton.IconSprite = i < 4 ? "Item_Default" : "Missile_Default";
                    beltButton.Clickable = false;
                }
            }
            else
            {
                Item item = (Item)beltButton.UserData;
                if (item != null && item.Amount > 0)
                {
                    CanUseStatus result = MiningInstance.S.HasUsedConsumable ? new CanUseStatus { Type = CanUseStatus.SType.WrongPhase } : ((IUsable)item).CanUse();

                    // The count comes from the item's bag.
                    beltButton.SetText(item.Bag.Amount.ToString());
                    if (result)
                    {
                        beltButton.FillAmount = 0f;
                    }
                    else
                    {
                        beltButton.Clickable = false;
                        beltButton.FillAmount = 1f;
                    }

                }
                else
                {
                    beltButton.SetText(String.Empty);
                    beltButton.FillAmount = 1f;
                    beltButton.IconSprite = i < 4 ? "Item_Default" : "Missile_Default";
                    beltButton.Clickable = false;
                }
            }
        }

        if (IsMining)
        {
            // While mining only the first ability slot is refreshed, and it is blocked after a
            // phase move.
            abilityButtons[0].Clickable = !MiningInstance.S.MadePhaseMove;
            abilityButtons[0].FillAmount = abilityButtons[0].Clickable ? 0 : 1;
        }
        else
        {

            for (int i = 0; i < abilityButtons.Count; ++i)
            {
                UICooldownImageButton abilityButton = abilityButtons[i];

                Ability ability = (Ability)abilityButton.UserData;

                if (ability == null)
                {
                    abilityButton.FillAmount = 1f;
                    abilityButton.Clickable = false;
                    continue;
                }

                CanUseStatus result = ability.CanUse();
                // The energy cost is shown only when it is above zero.
                if (ability.I.EnergyCostOnUse == 0)
                {
                    abilityButton.SetText(String.Empty);
                }
                else
                {
                    abilityButton.SetText(ability.I.EnergyCostOnUse.ToString());
                }
                if (result.Type == CanUseStatus.SType.CanUse)
                {
                    abilityButton.FillAmount = 0f;
                }
                else
                {
                    abilityButton.FillAmount = 1f;
                    abilityButton.Clickable = false;
                }
            }
        }

        // With no combo bound the combo button and highlight are hidden, and the disabled combo
        // look is shown outside mining.
        if (View.ComboButton.UserData == null)
        {
            View.ComboButton.Visible = false;
            View.ComboHiglight.Visible = false;
            View.DisabledCombo.Visible = !IsMining;
            View.DisabledComboProgressBar.Visible = !IsMining;
        }

        if (View.ComboButton.UserData != null && !IsMining)
        {
            Ability comboAbility = (Ability)View.ComboButton.UserData;

            View.ComboButton.Visible = PlayerContext.S.BattleShip.ComboProgress > 0;
            View.DisabledCombo.Visible = !View.ComboButton.Visible;
            View.DisabledComboProgressBar.Visible = !View.ComboButton.Visible;

            // The highlight shows when every step is done; for a three-step combo at progress 3
            // the bar drops to its minimum and the label shows the finisher's name, otherwise it
            // reads like "2 / 3".
            bool showHilight = View.ComboButton.Visible && !View.ComboButton.Disabled && PlayerContext.S.BattleShip.ComboProgress == PlayerContext.S.BattleShip.CurrentCombo.Count;
            View.ComboHiglight.Visible = showHilight;

            if (PlayerContext.S.BattleShip != null)
            {
                View.ComboBar.Value = showHilight ? View.ComboBar.MinValue : PlayerContext.S.BattleShip.ComboProgress;
            }
            
            View.ComboProgressLabel.Phase = showHilight ? 1 : 0;
            
            if (PlayerContext.S.BattleShip.ComboProgress == 0)
            {
                View.ComboProgressLabel.text = String.Empty;
            }
            else
            {
                View.ComboProgressLabel.text =  showHilight ? comboAbility.I.Name : (View.ComboBar.Value.ToString() + " / " + View.ComboBar.MaxValue.ToString());
            }
        }

        foreach (KeyValuePair<Ship, UIIndicatorButton> recordShipButtons in shipButtons)
        {
            recordShipButtons.Value.UpdateInfo(recordShipButtons.Key);
        }

        if (View.ModulesButton.Visible)
        {
            // A charge that ran out is dropped and the button goes back to the default sprite,
            // unchecked.
            if (selectedBuffCharge != null && selectedBuffCharge.Amount == 0)
            {
                selectedBuffCharge = null;
                View.ModulesButton.SetAllLayersSprite(1, "Module_Default");
                View.ModulesButton.Checked = false;
            }

            if (selectedBuffCharge != null)
            {
                // Counts above 9999 show the infinity symbol; for example 10000 shows the symbol
                // and 9999 shows digits.
                View.ModulesButton.SetText(selectedBuffCharge.Amount > 9999 ? UIGlobal.InfinitySymbol.ToString() : selectedBuffCharge.Amount.ToString());
            }
            else
            {
                View.ModulesButton.SetText(String.Empty);
            }

            View.ModulesButton.Clickable = selectedBuffCharge != null;
            // The orb button is disabled when the player cannot act in battle, or after the phase
            // move in mining; the check icon marks an orb that is on but locked.
            View.ModulesButton.Disabled = (PlayerContext.S.CurrentScreen == GameScreen.Battle && !BattleInstance.S.CanContextAct(PlayerContext.S))
                                        || (PlayerContext.S.CurrentScreen == GameScreen.Mining && MiningInstance.S.MadePhaseMove);
            View.ModuleCheckIcon.Visible = View.ModulesButton.Disabled && View.ModulesButton.Checked;
        }

        UIIngameObjectsController.UpdateShipEnergy(PlayerContext.S.Ship, View.EnergyBar);

        if (IsMining)
        {
            UIPlayersInformation.Instance.Player.UpdateInfoShip(MiningInstance.S.PlayerShip.Ship, false);
            UIPlayersInformation.Instance.Player.UpdateBuffs(PlayerContext.S);
            UIPlayersInformation.Instance.Target.UpdateInfoAsteroid(MiningInstance.S.Asteroid);
        }
        else
        {
            // The effect is switched on once when HP becomes low and off when it recovers; its
            // alpha follows LowHPFactor each frame.
            bool allowLowHealthEffect = PlayerContext.S.Ship.IsLowHP;
            if (allowLowHealthEffect)
            {
                if (!UITools.IsGameObjectActive(View.LowHealthEffectPlaceholder))
                {
                    View.LowHealthEffectPlaceholder.SetActiveRecursively(true);
                }

                LowHealthEffectMaterial.SetFloat("_Alpha", PlayerContext.S.Ship.LowHPFactor);
            }
            else if (UITools.IsGameObjectActive(View.LowHealthEffectPlaceholder))
            {
                View.LowHealthEffectPlaceholder.SetActiveRecursively(false);
            }

            // Name and health are hidden once when the player's battle ship dies.
            if (View.PlayerHealthProgressBar.Visible && PlayerContext.S.BattleShip.IsDead)
            {
                View.PlayerNameLabel.text = String.Empty;
                View.PlayerHealthProgressBar.Visible = false;
                View.PlayerHealthBackground.Visible = false;
            }
        }
    }
    
    /// <summary>
    /// Binds the combo button to the combo state: no progress shows the unknown icon with no
    /// ability, progress mid-combo binds the next required ability and highlights its button, and a
    /// completed combo binds the finisher.
    /// </summary>
    public void UpdateCombo()
    {        
        BattleShip ship = PlayerContext.S.BattleShip;

        hilightedAbility = null;
        String iconToUse = String.Empty;

        if (ship.ComboProgress == 0)
        {
            View.ComboButton.SetText(String.Empty);
            View.ComboButton.UserData = null;

            iconToUse = BattleSettings.S.UnknownComboIcon;
        }
        else if (!ship.IsComboCompleted)
        {
            // CurrentCombo[ComboProgress] is the next step; Single throws unless exactly one of
            // the player's abilities has that type.
            hilightedAbility = PlayerContext.S.Abilities.Single(a => a.I.Type == ship.CurrentCombo[ship.ComboProgress]);
            View.ComboButton.UserData = hilightedAbility;

            iconToUse = hilightedAbility.I.Icon;
        }
        else
        {
            View.ComboButton.SetText(ship.ComboFinishAbility.I.Name);
            View.ComboButton.UserData = ship.ComboFinishAbility;
            iconToUse = ship.ComboFinishAbility.I.Icon;
            
        }

        for (int i = 0; i < abilityButtons.Count; ++i)
        {
            UIBattleCooldownButton button = abilityButtons[i];
            Ability ability = (Ability)button.UserData;
            button.Hilight = ability == hilightedAbility;
        }

        String iconName = extractBaseIconName(iconToUse);
        // Layer 1 gets the normal, pressed and normal again variants of the chosen icon's base
        // name.
        View.ComboButton.SetLayerSprite(1, iconName + NormalIconPostfix, iconName + PressedIconPostfix, iconName + NormalIconPostfix);
        if (ship.ComboProgress == 0)
        {
            View.ComboProgressLabel.text = String.Empty;
        }
        else
        {
            View.ComboProgressLabel.text = ship.ComboProgress.ToString() + "/" + ship.CurrentCombo.Count;
        }
        View.ComboBar.MinValue = 0f;
        // With no progress the bar's maximum is 1 so the range is never zero; at progress 1 of 3
        // the label reads "1/3" and the bar runs from 0 to 3 with value 1.
        View.ComboBar.MaxValue = ship.ComboProgress == 0 ? 1f : ship.CurrentCombo.Count;
        View.ComboBar.Value = ship.ComboProgress;
    }

    public UIComplexImageButton GetAbilityButton(Int32 id)
    {
        // SingleOrDefault returns null when no slot has the ability and throws if more than one
        // does.
        return abilityButtons.SingleOrDefault(a => { return a.UserData != null && ((Ability)a.UserData).I.ID == id; });
    }

    public UIComplexImageButton GetAbilityButton(AbilityTypes type)
    {
        return abilityButtons.SingleOrDefault(a => { return a.UserData != null && ((Ability)a.UserData).I.Type == type; });
    }
    
    /// <summary>
    /// Indexes 0-2 are attack slots and 3-5 the others; other indexes throw.
    /// </summary>
    public UIComplexImageButton GetAbilityButtonByIndex(Int32 i)
    {
        return abilityButtons[i];
    }
    
    /// <summary>
    /// UserData holds a bag reference in battle and an Item in mining, so the match is made per
    /// mode; the first matching slot is returned, or null.
    /// </summary>
    public UIComplexImageButton GetBeltButton(ItemType type)
    {
        if (!IsMining)
        {
            return beltButtons.FirstOrDefault(a => { return a.UserData != null && ((BeltInventory.InventoryBagReference)a.UserData).BagForUse.BaseItem.Type == type; });
        }
        return beltButtons.FirstOrDefault(a => { return a.UserData != null && ((Item)a.UserData).Type == type; });
    }
    
    public UIComplexImageButton GetBeltButton(int itemId)
    {
        if (!IsMining)
        {
            return beltButtons.FirstOrDefault(a => { return a.UserData != null && ((BeltInventory.InventoryBagReference)a.UserData).BagForUse != null && ((BeltInventory.InventoryBagReference)a.UserData).BagForUse.BaseItem.TemplateID == itemId; });
        }
        return beltButtons.FirstOrDefault(a => { return a.UserData != null && ((Item)a.UserData).TemplateID == itemId; });
    }
}
