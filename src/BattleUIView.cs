/*
 * Holds the inspector-wired widgets of the battle HUD and switches them on or off together through
 * the Visible property. A change of Visible reads the current screen and the battle settings,
 * works out whether the modules, combo and mining parts may show, and applies those flags to
 * labels, buttons, bars and sprite alphas. It also fades every child sprite of several tables.
 * Setting the same value again does nothing.
 */
using UnityEngine;

public class BattleUIView : MonoBehaviour
{
    public enum BattleLabelStates
    {
        PLAYER,
        ENEMY,
        NEUTRAL
    };

    public enum MineralLabelStates
    {
        DEFAULT,
        WARNING
    };

    public enum ComboLabelTypes
    {
        COMBO_PROGRESS,
        COMBO_HIGHLIGHT
    };

    private bool bVisible = true;
    public bool Visible
    {
        get { return bVisible; }
        set
        {
            // The early exit makes repeated sets free, but it also means a change of screen or
            // settings only takes effect on the next real toggle.
            if (bVisible != value)
            {
                bVisible = value;
                float alpha = bVisible ? 1 : 0;

                bool isMining = PlayerContext.S.CurrentScreen == GameScreen.Mining;
                // The ternary binds last, so this reads as (isMining || !ModulesDisplayCondition)
                // ? false : bVisible. Modules show only off the mining screen, with the setting
                // on, while the HUD is visible.
                bool isModulesStateAvailable = isMining ||
                    !BattleSettings.S.ModulesDisplayCondition ?
                        false : bVisible;
                // && binds before ||, so a non-null battle whose IsNotWeaponAbility is true also
                // hides combo. For example, visible, not mining, setting on and IsNotWeaponAbility
                // true gives false, which later shows DisabledCombo.
                bool isComboStateAvailable = isMining ||
                    !BattleSettings.S.ComboDisplayCondition || BattleInstance.S != null && BattleInstance.S.IsNotWeaponAbility ?
                        false : bVisible;

                TimerLabel.Visible = bVisible;
                StatusLabel.Visible = bVisible;
                BattleModeLabel.Visible = bVisible;
                MineralLabel.Visible = isMining;
                ComboProgressLabel.Visible = isComboStateAvailable;
                EnergyBar.Visible = bVisible && !isMining;
                EnergyBar.MinLabel.Visible = bVisible && !isMining;
                
                ModulesButton.Visible = isModulesStateAvailable;
                ModuleSelectButton.Visible = isModulesStateAvailable;
                ModuleCheckIcon.Visible = isModulesStateAvailable;

                ComboButton.Visible = isComboStateAvailable;
                ComboBar.Visible = isComboStateAvailable;
                ComboHiglight.Visible = false;
                
                // These read the Visible values assigned just above, so they must stay after those
                // lines. Each placeholder appears when the HUD is visible off the mining screen
                // and its real control is hidden.
                DisabledCombo.Visible = bVisible && !isMining && !ComboButton.Visible;
                DisabledComboProgressBar.Visible = bVisible && !isMining && !ComboBar.Visible;
                DisabledEnergyProgressBar.Visible = bVisible && !isMining && !EnergyBar.Visible;

                MiningButton.Visible = isMining;
                MiningIndicator.Visible = isMining;

                LeftAbilitiesFramePart.alpha = isMining ? 0 :alpha;
                RightAbilitiesFramePart.alpha = isMining ? 0 :alpha;
                AttackFrame.alpha = isMining ? 0 :alpha;
                ModuleFrame.alpha = isModulesStateAvailable ? 1 : 0;
                MiningFrame.alpha = 0;
                MiningButtonFrame.alpha = isMining ? 1 : 0;
                MiningButtonGlow.alpha = isMining ? 1 : 0;
                ConsumablesBackground.alpha = alpha;
                LeftOverlay.alpha = alpha;

                // The store button and its curve are only forced off here. Making the HUD visible
                // again leaves them hidden until other code shows them.
                if (!bVisible)
                {
                    StoreButton.Visible = false;
                    StoreButtonCurve.alpha = 0;
                }

                setChildrenSpritesAlpha(OverlaysTable.cachedTransform, alpha);
                setChildrenSpritesAlpha(AbilitiesBackgroundsTable.cachedTransform, alpha);
                setChildrenSpritesAlpha(ItemBackgroundsTable1.cachedTransform, alpha);
                setChildrenSpritesAlpha(ItemBackgroundsTable2.cachedTransform, alpha);
                // Mining phases are two levels deep: the sprites under each phase child are set,
                // and they are fully opaque only when the HUD is visible on the mining screen.
                for (int i = 0; i < MiningPhasesTable.cachedTransform.childCount; i++)
                {
                    Transform child = MiningPhasesTable.cachedTransform.GetChild(i);
                    setChildrenSpritesAlpha(child, bVisible && isMining ? 1 : 0);
                }
            }
        }
    }

    /// <summary>
    /// Sets alpha on the direct children of t only, not on deeper levels. Each child must carry a
    /// UISprite, since GetComponent yields null otherwise and the assignment throws.
    /// </summary>
    private void setChildrenSpritesAlpha(Transform t, float alpha)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            UISprite p = child.GetComponent<UISprite>();
            p.alpha = alpha;
        }
    }

    public GameObject Anchor;

    public UITable ItemsTable1;
    public UITable ItemsTable2;
    public UITable ItemBackgroundsTable1;
    public UITable ItemBackgroundsTable2;

    public UITable AbilitiesTable;
    public UITable AbilitiesBackgroundsTable;
    public UITable AttackAbilitiesTable;

    /// <summary>
    /// Each direct child of OverlaysTable, AbilitiesBackgroundsTable and the two item background
    /// tables must be a UISprite, because the Visible setter fades them all through
    /// setChildrenSpritesAlpha.
    /// </summary>
    public UITable OverlaysTable;

    public UITable MiningPhasesTable;

    public UITable EnemyShipsTable;
    public UITable PlayerShipsTable;

    public UIPanel Panel;
    public UIPanel PlayerPanel;

    public UILabel TimerLabel;
    public UILabel StatusLabel;
    public UILabel BattleModeLabel;
    public UILabel PlayerNameLabel;
    public UILabel MineralLabel;
    public UILabel ComboProgressLabel;

    public UICustomProgressBar EnergyBar;
    public UICustomProgressBar ComboBar;
    public UICustomProgressBar PlayerHealthProgressBar;

    public UICheckedImageButton ModulesButton;
    public UICheckedImageButton ModuleSelectButton;
    public UIComboButton ComboButton;

    public UIComplexImageButton StoreButton;
    public UIComplexImageButton MiningButton;

    public UIMiningIndicator MiningIndicator;

    public UISprite LeftAbilitiesFramePart;
    public UISprite RightAbilitiesFramePart;
    public UISprite AttackFrame;
    public UISprite ModuleFrame;
    public UISprite MiningFrame;
    public UISprite MiningButtonFrame;
    public UISprite MiningButtonGlow;
    public UISprite ConsumablesBackground;
    public UISprite LeftOverlay;
    public UISprite ComboHiglight;
    public UISprite DisabledCombo;
    public UISprite DisabledComboProgressBar;
    public UISprite DisabledEnergyProgressBar;
    public UISprite ModuleCheckIcon;
    public UISprite PlayerHealthBackground;
    public UISprite StoreButtonCurve;

    public GameObject BottomItems;
    public GameObject BattlePanelBottomObjects;
    public GameObject LowHealthEffectPlaceholder;

    public Transform BottomLeftPanelItems;
    public Transform BottomRightPanelItems;
    public Transform CenteredItems;
    public Transform BottomLeftItems;
    public Transform BottomRightItems;

    public float xSingleAbilityFramePartPos;
    public float xTwoAbilitiesFramePartPos;

    public float PlayerDataYOffset;

    public Material[] AbilityIconsMaterials;
    public Material[] AttackIconsMaterials;
}
