/*
 * A minimap marker stores its Types value in Phase and can show an info icon for an
 * AdditionalTypes value. It flips horizontally by rotating Contents and OldStates around Y. Player
 * markers use the opposite rotation, so Flip reports the same logical facing for every type.
 */
using System;

public class UIMinimapButton : UICustomCollisionButton {
    public UISprite InfoIcon;
    /// <summary>
    /// Holds the number of Types values (10), set in Awake.
    /// </summary>
    private int maxTypeIndex;
    public UIMinimapButton() {}
    public Types Type {
        get { return (Types) this.Phase; }
        set { this.Phase = (int) value; }
    }
    public AdditionalTypes AdditionalType {
        set {
            // NONE (-1) hides InfoIcon; any other value becomes its phase.
            this.InfoIcon.Visible = value != AdditionalTypes.NONE;
            if (this.InfoIcon.Visible) {
                this.InfoIcon.Phase = (int) value;
            }
        }
    }
    public bool IsFleet {
        get {
            // True for ALLY, PLAYER, ENEMY_BOSS, SINGLE_ENEMY and GROUP_ENEMY.
            if (this.Type != Types.ALLY) {
                return (this.Type == Types.PLAYER || this.Type == Types.ENEMY_BOSS || this.Type == Types.SINGLE_ENEMY || this.Type == Types.GROUP_ENEMY);
            }
            return true;
        }
    }

    public bool Flip {
        // Flip reads as a rotation within 1 degree of 180, inverted for the player. A non-player
        // marker at 180 reads true, and a player marker at 180 reads false.
        get { return ((Math.Abs(this.Contents.transform.localEulerAngles.y - 180f) < 1f) != (this.Type == Types.PLAYER)); }
        set {
            float y = (!value ? 0f : 180f);
            if (this.Type == Types.PLAYER) {
                y = (!value ? 180f : 0f);
            }
            UITools.SetRotationY(this.Contents.transform, y);
            UITools.SetRotationY(this.OldStates.transform, y);
        }
    }
    public override void Awake() {
        base.Awake();
        this.maxTypeIndex = Enum.GetValues(typeof(Types)).Length;
    }
    public override string GetPhaseDescription(int phase) {
        // Phases 10 and above fall back to the base description.
        if (phase >= this.maxTypeIndex) {
            return base.GetPhaseDescription(phase);
        }
        Types type = (Types) phase;
        return type.ToString();
    }
    public enum AdditionalTypes {
        NONE = -1,
        QUEST_OBJECT = 0,
        ELITE_ENEMY = 1
    }
    public enum Types {
        ALLY = 0,
        PLAYER = 1,
        ASTEROID = 2,
        CONTAINER = 3,
        STATION = 4,
        SPACE_OBJECT = 5,
        MARKET = 6,
        ENEMY_BOSS = 7,
        SINGLE_ENEMY = 8,
        GROUP_ENEMY = 9
    }
}
