/*
 * A checked image button that shows one contract entry. It has nine labels addressed by the index
 * constants, a persona icon texture loaded by name, a localized difficulty label, and a status
 * icon with its background. The New flag and Status combine: a new contract shows a dedicated
 * status phase, and the status background is visible whenever the contract is new or its status is
 * not NORMAL. Checking or pressing the button updates the icon frame phase. The background is
 * widened by CheckedStateBackgroundDelta relative to the width captured in Awake.
 */
using UnityEngine;

public class UIContractButton : UICheckedImageButton
{
    /// <summary>
    /// These indices must stay within the nine labels reported by GetLabelsCount.
    /// </summary>
    public const int NameLabelIndex = 0;
    public const int TextBlockLabelIndex = 1;
    public const int DecorativeLabelIndex = 2;
    public const int DifficultyLabelIndex = 3;
    public const int DurationLabelIndex = 4;
    public const int DurationValueLabelIndex = 5;
    public const int RewardsLabelIndex = 6;
    public const int ExperienceRewardLabelIndex = 7;
    public const int MonetaryRewardLabelIndex = 8;

    private enum DifficultyTypes
    {
        EASY,
        NORMAL,
        HARD
    }

    public enum ContractStatus
    {
        NORMAL,
        ACTIVE,
        COMPLETED,
        OVERDUE
    }

    public enum BackgroundTypes
    {
        DEFAULT,
        GREEN
    }

    public enum FrameType
    {
        DEFAULT,
        SELECTED
    }

    /// <summary>
    /// Equals 4, one past OVERDUE (3). Status icon phases 0 to 3 follow ContractStatus, and phase 4
    /// marks a new contract.
    /// </summary>
    public const int NewContractStatusPhase = ((int)ContractStatus.OVERDUE) + 1;

    public UISprite Background;
    public UITexture IconTexture;
    public UISprite IconFrame;
    public UISprite StatusIcon;
    public UISprite StatusBackground;
    public UISprite ExperienceIcon;
    public UISprite MoneyIcon;
    public UILabel DifficultyTypeLabel;
    /// <summary>
    /// Added to the Background x scale while the button is checked or pressed.
    /// </summary>
    public float CheckedStateBackgroundDelta;

    private ContractStatus status;
    private float defaultBackgroundWidth;
    private bool bNewContract = false;

    public override bool Checked
    {
        get
        {
            return base.Checked;
        }
        set
        {
            // The frame is refreshed after the base state changes, so updateFrame reads the new
            // Checked value.
            base.Checked = value;
            updateFrame();
        }
    }

    public string IconName
    {
        set
        {
            // A null name hides the texture and unloads it. Otherwise the texture is loaded from
            // the quality-dependent personas folder, with a default texture name passed along.
            IconTexture.Visible = value != null;

            if(value != null)
            {
                UITexturesManager.LoadTexture(IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Personas/", value, "Quest_Unknown_Small", true);
                IconTexture.MarkAsChangedLite();
            }
            else
            {
                UITexturesManager.UnloadTexture(IconTexture);
            }
        }
    }

    public string Name
    {
        get
        {
            // Uses the parameterless GetText and SetText overloads, not NameLabelIndex.
            return GetText();
        }
        set
        {
            SetText(value);
        }
    }

    public string TextBlock
    {
        get
        {
            return GetText(TextBlockLabelIndex);
        }
        set
        {
            SetText(TextBlockLabelIndex, value);
        }
    }

    public string DecorativeText
    {
        get
        {
            return GetText(DecorativeLabelIndex);
        }
        set
        {
            SetText(DecorativeLabelIndex, value);
        }
    }

    public string Difficulty
    {
        get
        {
            return GetText(DifficultyLabelIndex);
        }
        set
        {
            SetText(DifficultyLabelIndex, value);
        }
    }

    public string Duration
    {
        get
        {
            return GetText(DurationLabelIndex);
        }
        set
        {
            SetText(DurationLabelIndex, value);
        }
    }

    public string DurationValue
    {
        get
        {
            return GetText(DurationValueLabelIndex);
        }
        set
        {
            SetText(DurationValueLabelIndex, value);
        }
    }

    public string Rewards
    {
        get
        {
            return GetText(RewardsLabelIndex);
        }
        set
        {
            SetText(RewardsLabelIndex, value);
        }
    }

    public string Experience
    {
        get
        {
            return GetText(ExperienceRewardLabelIndex);
        }
        set
        {
            SetText(ExperienceRewardLabelIndex, value);
        }
    }

    public string Money
    {
        get
        {
            return GetText(MonetaryRewardLabelIndex);
        }
        set
        {
            SetText(MonetaryRewardLabelIndex, value);
        }
    }

    public GeneratedContractDifficulty DifficultyType
    {
        set 
        {
            // Hard, Nightmare and Impossible all share the HARD phase and the "Difficulty.Hard"
            // text. Any other value leaves the label unchanged.
            switch(value)
            {
                case GeneratedContractDifficulty.Easy:
                    DifficultyTypeLabel.Phase = (int)DifficultyTypes.EASY;
                    DifficultyTypeLabel.text = Localization.Instance.Get("Difficulty.Easy");
                    break;
                case GeneratedContractDifficulty.Normal:
                    DifficultyTypeLabel.Phase = (int)DifficultyTypes.NORMAL;
                    DifficultyTypeLabel.text = Localization.Instance.Get("Difficulty.Normal");
                    break;
                case GeneratedContractDifficulty.Hard:
                case GeneratedContractDifficulty.Nightmare:
                case GeneratedContractDifficulty.Impossible:
                    DifficultyTypeLabel.Phase = (int)DifficultyTypes.HARD;
                    DifficultyTypeLabel.text = Localization.Instance.Get("Difficulty.Hard");
                    break;
            }
        }
    }

    public ContractStatus Status
    {
        get
        {
            return status;
        }
        set
        {
            status = value;
            // For example, New with ACTIVE gives phase 4 and alpha 1, while not new with NORMAL
            // gives phase 0 and alpha 0.
            StatusIcon.Phase = bNewContract ? NewContractStatusPhase : (int)value;
            StatusBackground.alpha = bNewContract || (int)value != (int)ContractStatus.NORMAL ? 1.0f : 0.0f;
        }
    }

    public bool New
    {
        get
        {
            return bNewContract;
        }
        set
        {
            bNewContract = value;
            // The self-assignment re-runs the Status setter, so the icon and background pick up
            // the changed flag.
            Status = Status;
        }
    }

    public bool HideContractIcons
    {
        set
        {
            ExperienceIcon.Visible = !value;
            MoneyIcon.Visible = !value;
        }
    }

    public bool ShowIconFrame
    {
        get
        {
            return IconFrame.Visible;
        }
        set
        {
            IconFrame.Visible = value;
        }
    }

    #region UI Events

    public override void OnPressCallback(bool bPressed)
    {
        base.OnPressCallback(bPressed);
        updateFrame();
    }

    #endregion UI Events

    public override int GetLabelsCount()
    {
        // Must match the nine label index constants, 0 through 8.
        return 9;
    }

    public override void Awake()
    {
        base.Awake();
        // Captured once, so the width updateSprites computes never accumulates the delta.
        // Background must be assigned before Awake runs.
        defaultBackgroundWidth = Background.cachedTransform.localScale.x;
    }

    protected override void updateSprites(UISprite sprite, int index)
    {
        if (sprite == Background)
        {
            // For example, a width of 200 with a delta of 10 gives 210 while checked or pressed,
            // and 200 otherwise.
            UITools.SetScaleX(Background.cachedTransform, Checked || bPressed ? defaultBackgroundWidth + CheckedStateBackgroundDelta : defaultBackgroundWidth);
        }
        else if (sprite == StatusBackground && !bNewContract && status == ContractStatus.NORMAL)
        {
            // Returns before base.updateSprites, so a normal, non-new contract keeps its status
            // background hidden.
            sprite.alpha = 0.0f;
            return;
        }

        base.updateSprites(sprite, index);
    }

    #region Frame

    private void updateFrame()
    {
        // Hidden buttons skip the update. IconFrame only changes phase while it is shown, so it
        // keeps its previous phase while hidden.
        if (Visible)
        {
            FrameType frame = FrameType.DEFAULT;
            if (Checked || bPressed)
            {
                frame = FrameType.SELECTED;
            }

            if (ShowIconFrame)
            {
                IconFrame.Phase = (int)frame;
            }
        }    
    }

    #endregion Frame
}
