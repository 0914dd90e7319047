/*
 * An item slot button with four labels: name, description, requirements and quantity. Awake finds
 * its sprites by index: background at 0, overlay at 1, icon at 2 and plate at 3. Phase is one of
 * six values combining equipment or consumable with the item's quality. The icon draws from the
 * primary, secondary or ship atlas by name lookup. A ship texture can instead be loaded into
 * ExternalTexture, switching which of the two objects is active. Hide blanks the labels, icon and
 * overlay, saving the overlay name so Show can restore it. In fitting mode, drags and drops go to
 * the fitting mode controller.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIEquipmentButton : UICheckedImageButton
{
    private enum EquipmentPhases
    {
        EQUIPMENT_COMMON,
        EQUIPMENT_ADVANCED,
        EQUIPMENT_RARE,
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE
    }

    public enum EquipmentType
    {
        EQUIPMENT,
        CONSUMABLE
    }

    #region Public constants

    public const string DefaultIconSpriteName = "noIcon";

    public const int NameLabelIndex = 0;
    public const int DescriptionLabelIndex = 1;
    public const int RequirementsLabelIndex = 2;
    public const int QuantityLabelIndex = 3;

    public const int IconSpriteIndex = 2;
    private const int PlateSpriteIndex = 3;

    #endregion Public constants

    #region Public members

    public UIAtlas PrimaryIconsAtlas;
    public UIAtlas SecondaryIconsAtlas;
    public UIAtlas ShipIconsAtlas;

    public UnityEngine.Color[] StateColors = new Color[] { Color.white, Color.white, Color.white, Color.white, Color.white, Color.white };

    public UIEquipmentPanel EquipmentPanel;
    public UISprite Background;

    public UITexture ExternalTexture;

    #endregion Public members

    #region protected members

    protected UISprite icon;
    protected UISprite overlay;
    protected EquipmentType type = EquipmentType.EQUIPMENT;

    #endregion protected members

    #region Private members

    private UISprite plate;

    private ItemQuality quality;
    /// <summary>
    /// The overlay sprite name saved when it is not the dummy sprite. Show writes it back, and it
    /// is empty until first saved.
    /// </summary>
    private string overlaySpriteName = string.Empty;

    #region Properties

    private int maxTypeIndex;

    #endregion Properties

    #endregion Private members

    #region Properties

    public Item EquipmentItem { get; set; }

    public UISprite ItemIcon
    {
        get
        {
            return icon;
        }
    }

    public string SpriteName
    {
        set
        {
            // Switching from a ship texture back to an atlas sprite reactivates the icon and
            // deactivates ExternalTexture.
            if (!icon.gameObject.activeSelf)
            {
                icon.gameObject.SetActive(true);
                if (ExternalTexture != null)
                {
                    ExternalTexture.gameObject.SetActive(false);
                }
            }

            // The atlas is chosen before the name is set on the icon and across the layers.
            updateIconAtlas(value);
            if (icon != null)
            {
                icon.spriteName = value;
            }
            SetAllLayersSprite(IconSpriteIndex, value);
        }
    }

    public string ShipSpriteName
    {
        set
        {
            // Null names are ignored. A default sprite name is passed to the loader along with the
            // ship icons path.
            if (ExternalTexture != null && value != null)
            {
                if (icon.gameObject.activeSelf)
                { 
                    icon.gameObject.SetActive(false);
                    ExternalTexture.gameObject.SetActive(true);
                }
                UITexturesManager.LoadTexture(ExternalTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", value, DefaultIconSpriteName, true);
                ExternalTexture.MarkAsChangedLite();
            }
        }
    }

    public virtual EquipmentType Type
    {
        get
        {
            return type;
        }
        set
        {
            type = value;
            updatePhase();
        }
    }

    public ItemQuality Quality
    {
        get
        {
            return quality;
        }
        set
        {
            quality = value;
            updatePhase();
        }
    }

    public UISprite Plate
    {
        get
        {
            return plate;
        }
    }

    public bool ShowPlate
    {
        set
        {
            if (plate != null)
            {
                plate.alpha = value ? 1.0f : 0.0f;
            }
        }
    }

    #endregion Properties

    #region Public methods

    public void Hide()
    {
        SetText(NameLabelIndex, string.Empty);
        SetText(DescriptionLabelIndex, string.Empty);
        SetText(RequirementsLabelIndex, string.Empty);
        SetText(QuantityLabelIndex, string.Empty);

        if (icon != null)
        {
            icon.spriteName = UIEquipmentButton.DummySpriteName;
        }
        // Only a real overlay name is saved, so calling Hide twice does not replace the saved name
        // with the dummy.
        if (overlay != null && overlay.spriteName != UIEquipmentButton.DummySpriteName)
        {
            overlaySpriteName = overlay.spriteName;
        }
        if (overlay != null)
        {
            overlay.spriteName = UIEquipmentButton.DummySpriteName;
        }
    }

    public void Show(bool bIcon, string spriteName)
    {
        if (bIcon)
        {
            updateIconAtlas(spriteName);
        }
        else
        {
            // When bIcon is false, the icon uses the overlay's atlas instead of the name lookup.
            icon.atlas = overlay.atlas;
        }
        icon.spriteName = spriteName;
        icon.MakePixelPerfect();
        // Restores the overlay saved by Hide or updatePhase.
        overlay.spriteName = overlaySpriteName;
    }

    public void MakeIconPixelPerfect()
    {
        icon.MakePixelPerfect();
    }

    #endregion Public methods

    #region Functions

    #region UIComplexImageButton functions overrides

    public override int GetLabelsCount()
    {
        return 4;
    }

    #endregion UIComplexImageButton functions overrides

    #region MonoBehavior methods

    public override void OnDestroy()
    {
        if (ExternalTexture != null)
        {
            // The external texture is released before the base teardown.
            UITexturesManager.UnloadTexture(ExternalTexture);
        }
        base.OnDestroy();
    }

    public override void Awake()
    {
        base.Awake();
        // A panel on this object is preferred; children are searched only when there is none.
        EquipmentPanel = GetComponent<UIEquipmentPanel>();
        if (EquipmentPanel == null)
        {
            EquipmentPanel = GetComponentInChildren<UIEquipmentPanel>();
        }

        // Holds the number of EquipmentPhases, which is 6. Phases 0 to 5 are described by their
        // enum names.
        maxTypeIndex = System.Enum.GetValues(typeof(EquipmentPhases)).Length;

        ForEachSprite(findIcons);
    }

    public override void Update()
    {
        base.Update();
    }

    #endregion MonoBehavior methods

    #region UI Events

    public override void OnDropCallback(GameObject draggedObject)
    {
        // In fitting mode any drop on this button cancels the drag, and the base drop handling is
        // not called.
        if (FittingModeControler.Instance != null && WindowManager.IsOnTop<FittingModeControler>())
        {
            FittingModeControler.Instance.CancelDragAndDrop();
        }
    }

    public override void OnDragCallback(GameObject draggedObject, Vector2 delta)
    {
        // Base drag handling runs only when the drag is forwarded, with the same conditions as the
        // consumable cell.
        if (FittingModeControler.Instance != null && WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.PVPData == null && draggedObject != null)
        {
            base.OnDragCallback(draggedObject, delta);
            FittingModeControler.Instance.ProcessDragAndDrop(null, draggedObject, delta);
        }
    }

    #endregion UI Events

    #region IComplexGUIElement methods

    public override string GetPhaseDescription(int phase)
    {
        if (phase >= maxTypeIndex)
        {
            return base.GetPhaseDescription(phase);
        }

        EquipmentPhases equipmentPhase = (EquipmentPhases)phase;
        return equipmentPhase.ToString();
    }

    protected override void onPhaseChange()
    {
        base.onPhaseChange();
        // Re-runs atlas selection for the current icon name after the base phase handling.
        updateIconAtlas(icon.spriteName);
    }

    #endregion IComplexGUIElement methods

    protected void updatePhase()
    {
        // Buttons with a single phase keep it, and the overlay name is not saved.
        if (phasesList.Count == 1)
        {
            return;
        }

        bool bEquipment = type == EquipmentType.EQUIPMENT;
        EquipmentPhases phase = EquipmentPhases.EQUIPMENT_COMMON;
        // For example, Consumable with Rare gives CONSUMABLE_RARE, which is phase 5. An unlisted
        // quality gives EQUIPMENT_COMMON whatever the type.
        switch (Quality)
        {
            case ItemQuality.Advanced:
                phase = bEquipment ? EquipmentPhases.EQUIPMENT_ADVANCED : EquipmentPhases.CONSUMABLE_ADVANCED;
                break;
            case ItemQuality.Common:
                phase = bEquipment ? EquipmentPhases.EQUIPMENT_COMMON : EquipmentPhases.CONSUMABLE_COMMON;
                break;
            case ItemQuality.Rare:
                phase = bEquipment ? EquipmentPhases.EQUIPMENT_RARE : EquipmentPhases.CONSUMABLE_RARE;
                break;
        }
        
        Phase = (int)phase;

        // Saves the current overlay name after the phase change so Show can restore it later.
        if (overlay != null && overlay.spriteName != UIEquipmentButton.DummySpriteName)
        {
            overlaySpriteName = overlay.spriteName;
        }
    }

    /// <summary>
    /// Maps sprites by index. Because the method is virtual, a subclass can change which sprite
    /// fills each field.
    /// </summary>
    protected virtual void findIcons(UISprite sprite, int index)
    {
        if (index == IconSpriteIndex)
        {
            icon = sprite;
        }
        else if ( index == NameLabelIndex)
        {
            Background = sprite;
        }
        else if (index == DescriptionLabelIndex)
        {
            overlay = sprite;
        }
        else if (index == PlateSpriteIndex)
        {
            plate = sprite;
        }
    }

    public void updateIconAtlas(string spriteName)
    {
        // A placeholder name leaves the atlas as it is. If the name is not in the primary atlas
        // and SecondaryIconsAtlas is null, the atlas also stays unchanged.
        if (icon != null && spriteName != "-= Placeholder =-")
        {
            if (PrimaryIconsAtlas.SpriteNames.Contains(spriteName))
            {
                icon.atlas = PrimaryIconsAtlas;
            }
            else if (SecondaryIconsAtlas != null)
            {
                // Any name missing from both the primary and secondary atlases selects the ship
                // atlas.
                icon.atlas = SecondaryIconsAtlas.SpriteNames.Contains(spriteName) ? SecondaryIconsAtlas : ShipIconsAtlas;
            }
        }
    }

    #endregion Functions
}
