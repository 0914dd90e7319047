/*
 * An equipment slot cell shows either an item icon or, when empty, a placeholder icon for its slot
 * type. Its Phase carries the item-quality tint, the highlight or the hidden state. Setting
 * Highlight or Unavailable recomputes Phase and then re-applies IconSpriteName, which swaps
 * between the item icon and the placeholder CellIcon. CellType picks the placeholder from parsed
 * item data and clears the item layer. Awake must run before GetPhaseDescription so that the
 * CellState count is known.
 */
using System;
using UnityEngine;
using Data;

[UnityEngine.ExecuteInEditMode]
public class UIEquipmentCell : UIEquipmentButton, IDraggableCell {
    public const int defaultColorIndex = 0;
    public const int brokenColorIndex = 1;
    public UISprite CellIcon;
    /// <summary>
    /// Backing value for CellType, kept so that the null branch of IconSpriteName can re-apply it.
    /// </summary>
    private UIEquipmentCell.CellTypes cellType;
    /// <summary>
    /// Holds the number of CellState values, set in Awake and used as the upper bound in
    /// GetPhaseDescription.
    /// </summary>
    private int maxCellTypeIndex;
    private bool bUnavailable;
    public UIEquipmentCell() {}
    public int InventoryID { get; set; }
    /// <summary>
    /// True when the layer-2 sprite name equals the dummy sprite name.
    /// </summary>
    public bool EmptyCell { get { return (this.IconSpriteName == UIComplexImageButton.DummySpriteName); } }
    public string IconSpriteName {
        // The item icon name lives in the normal sprite name of layer index 2, the same layer that
        // SetAllLayersSprite(2, ...) writes.
        get { return this.NormalSpriteNames[2]; }
        set { 
            // A null value resets the cell. Phase becomes 0 (DEFAULT_COMMON), or 4 (HIDDEN) when
            // unavailable. Re-applying CellType restores the placeholder and clears layer 2, and
            // the tint goes back to StateColors[0].
            if (value == null) {
                this.Phase = (!this.Unavailable ? 0 : 4);
                this.CellType = this.cellType;
                this.icon.color = StateColors[0];
                this.icon.spriteName = UIComplexImageButton.DummySpriteName;
            } else {
                this.updateIconAtlas(value);
                // The placeholder is shown only when the dummy name is passed. Passing the dummy
                // shows CellIconName, while passing any item icon name sets CellIcon to the dummy.
                this.CellIcon.spriteName = (value == UIComplexImageButton.DummySpriteName ? this.CellIconName : UIComplexImageButton.DummySpriteName);
                this.icon.spriteName = value;
                this.SetAllLayersSprite(2, value);
            }
        }
    }
    public string OverlaySpriteName {
        get { return this.NormalSpriteNames[1]; }
    }
    public bool Unavailable {
        get { return this.bUnavailable; }
        set {
            this.bUnavailable = value;
            // Assigning Highlight to itself reruns its setter, so Phase and the icon follow the
            // new availability.
            this.Highlight = this.Highlight;
        }
    }
    public UIEquipmentCell.CellTypes CellType {
        get { return this.cellType; }
        set {
            this.cellType = value;
            this.CellIcon.spriteName = this.CellIconName;
            // The overlay sprite is cleared unless the cell is in phase 4 (HIDDEN).
            if (this.Phase != 4) {
                this.overlay.spriteName = UIComplexImageButton.DummySpriteName;
            }
            this.SetAllLayersSprite(2, UIComplexImageButton.DummySpriteName);
        }
    }
    public string CellIconName {
        get {
            // Expanders, Drill and Afterburner use the empty-slot icon of one specific item type.
            // Every other cell type is converted to an ItemGroup by Useful.CastEnum and uses that
            // group's SlotIcon.
            if (this.cellType == UIEquipmentCell.CellTypes.Expanders) {
                return EditorParsedData.S.ItemTypes[ItemType.CargoExtender].NewSlotsEmptyIcon;
            }
            if (this.cellType == UIEquipmentCell.CellTypes.Drill) {
                return EditorParsedData.S.ItemTypes[ItemType.LaserDrill].NewSlotsEmptyIcon;
            }
            if (this.cellType == UIEquipmentCell.CellTypes.Afterburner) {
                return EditorParsedData.S.ItemTypes[ItemType.WarpDrive].NewSlotsEmptyIcon;
            }
            return EditorParsedData.S.ItemGroups[Useful.CastEnum<ItemGroup>(this.cellType)].SlotIcon;
        }
    }
    public bool Highlight {
        // Highlighted means Phase 3, which is CellState.HIGHLIGHTED.
        get { return (this.Phase == 3); }
        set {
            // The current icon is captured before Phase changes and re-applied at the end. When
            // unavailable, it is replaced by the dummy name, which makes the placeholder show.
            string iconSpriteName = this.IconSpriteName;
            if (this.Unavailable) {
                this.Phase = 4;
                iconSpriteName = UIComplexImageButton.DummySpriteName;
            } else {
                CellState state = CellState.HIGHLIGHTED;
                // When not highlighted, Quality picks the default state; for example, Rare gives
                // Phase 2. A quality with no case keeps HIGHLIGHTED, because state starts there.
                if (!value) {
                    switch (this.Quality) {
                        case ItemQuality.Advanced: {
                            state = CellState.DEFAULT_ADVANCED;
                            break;
                        }
                        case ItemQuality.Common: {
                            state = CellState.DEFAULT_COMMON;
                            break;
                        }
                        case ItemQuality.Rare: {
                            state = CellState.DEFAULT_RARE;
                            break;
                        }
                        default: {
                            break;
                        }
                    }
                }
                this.Phase = (int) state;
            }
            this.IconSpriteName = iconSpriteName;
        }
    }
    public override void Awake() {
        base.Awake();
        // CellState has 5 values, so phases 0 to 4 get names.
        this.maxCellTypeIndex = Enum.GetValues(typeof(CellState)).Length;
    }
    public override void OnDropCallback(GameObject draggedObject) {}
    public override int GetLabelsCount() {
        return 0;
    }
    public override string GetPhaseDescription(int phase) {
        // Phase 5 and above return null; phase 3, for example, returns "HIGHLIGHTED".
        if (phase >= this.maxCellTypeIndex) {
            return null;
        }
        CellState state = (CellState) phase;
        return state.ToString();
    }
    /// <summary>
    /// The declaration order gives the Phase numbers used by Highlight, IconSpriteName and
    /// CellType.
    /// </summary>
    private enum CellState {
        DEFAULT_COMMON,
        DEFAULT_ADVANCED,
        DEFAULT_RARE,
        HIGHLIGHTED,
        HIDDEN
    }
    /// <summary>
    /// SecondaryWeapon is pinned to 3, so value 2 is skipped and the following members run from
    /// Engine = 4 to Afterburner = 13.
    /// </summary>
    public enum CellTypes {
        PrimaryWeapon,
        Launcher,
        SecondaryWeapon = 3,
        Engine,
        FuelTank,
        HyperDrive,
        Shield,
        Armor,
        Subsystems,
        Artefacts,
        Expanders,
        Drill,
        Afterburner
    }
}
