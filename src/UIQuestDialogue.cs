/*
 * Drives a quest dialogue panel that pages through an array of text phases and resizes itself to
 * fit the current text. Awake records the design-time layout: the background height, the height of
 * the default text and the resting Y positions of buttons and reward widgets. Later resizes work
 * from those baselines, so the panel grows downward by the difference between the measured text
 * height and the default one. SetDialoguePhases loads the phases and shows the first; the
 * next-phase button advances one phase, and the skip button jumps past the end, which raises
 * onLastPhase. The Visible, ChoiceMode, HideNextPhaseButton and IsSingleReplica flags together
 * decide which buttons show, and choice mode switches to a header, reward icons and two action
 * buttons that SetChoiceModeData lays out.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIQuestDialogue : MonoBehaviour
{
    /// <summary>
    /// Callback type raised when the phase index is pushed past the last text phase.
    /// </summary>
    public delegate void LastPhaseDelegate();

    public UISlicedSprite Background;
    public UIComplexImageButton NextPhaseButton;
    public UIComplexImageButton SkipDialogButton;
    public UIComplexImageButton LeftActionButton;
    public UIComplexImageButton RightActionButton;
    public UISprite ExperienceIcon;
    public UISprite MoneyIcon;
    public UILabel HeaderLabel;
    public UILabel TextLabel;
    public UILabel DialoguePartLabel;
    public UILabel ExperienceLabel;
    public UILabel MoneyLabel;
    /// <summary>
    /// Raised when DialoguePhase is set to a value at or beyond the phase count. While it is null
    /// and ManualMode is off, the next-phase button is disabled on the last phase instead.
    /// </summary>
    public LastPhaseDelegate onLastPhase;
    private Transform _transform;
    private String[] textPhases;
    private int curDialoguePhase;
    /// <summary>
    /// Baselines captured once in Awake from the scene layout. DialoguePhase, SetText and
    /// SetChoiceModeData position elements relative to these, so the layout in place at Awake
    /// defines every later resize.
    /// </summary>
    private float minBackgroundHeight;
    private float defaultTextHeight;
    private float defaultNextPhaseButtonHeight;
    private float defaultDialoguePartLabelYPos;
    private float defaultNextPhaseButtonYPos;
    private float defaultActionButtonsYPos;
    private float yDefaultTextLabelPos;
    /// <summary>
    /// Offsets of the reward icons and labels from the background's Y position, so
    /// SetChoiceModeData can re-anchor them below the text's bottom edge.
    /// </summary>
    private float yDefaultExperienceIconPos;
    private float yDefaultMoneyIconPos;
    private float yDefaultExperienceLabelPos;
    private float yDefaultMoneyLabelPos;
    /// <summary>
    /// -1 means the text label is measured. Any other value N sizes the text as (N - 1) default
    /// heights; for example, 4 gives three default heights.
    /// </summary>
    private int fixedLinesCount = -1;
    private bool bChoiceMode;
    private bool bVisible = true;
    private bool bSingleReplica;
    private bool bHideNextPhaseButton;

    /// <summary>
    /// Looks up the transform on first use and reuses it afterwards.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (_transform == null)
            {
                _transform = transform;
            }
            return _transform;
        }
    }

    /// <summary>
    /// When true, DialoguePhase only moves the index and the layout. TextLabel's text and the
    /// next-phase button's enabled state are left to the caller.
    /// </summary>
    public bool ManualMode
    {
        get;
        set;
    }

    public bool HideNextPhaseButton
    {
        get
        {
            return bHideNextPhaseButton;
        }
        set
        {
            if (bHideNextPhaseButton != value)
            {
                bHideNextPhaseButton = value;

                // The next-phase button shows only while the panel is visible, not explicitly
                // hidden and not in choice mode. The ChoiceMode and Visible setters recompute the
                // same rule, so all three stay consistent.
                NextPhaseButton.Visible = Visible && !bHideNextPhaseButton && !ChoiceMode;
                // The caption is cleared while the button is hidden, so a hidden button carries no
                // text.
                NextPhaseButton.SetText(NextPhaseButton.Visible ? Localization.Instance.Get("FreeSpace.NextDialogPhase") : String.Empty);

                if (SkipDialogButton != null)
                {
                    // The skip button follows the same rule and also stays hidden when
                    // IsSingleReplica is set.
                    SkipDialogButton.Visible = Visible && !bHideNextPhaseButton && !ChoiceMode && !IsSingleReplica;
                    SkipDialogButton.SetText(SkipDialogButton.Visible ? Localization.Instance.Get("Global.SkipDialog") : String.Empty);
                }
            }
        }
    }

    public bool ChoiceMode
    {
        get
        {
            return bChoiceMode;
        }
        set
        {
            if (bChoiceMode != value)
            {
                bChoiceMode = value;

                NextPhaseButton.Visible = Visible && !bChoiceMode && !HideNextPhaseButton;
                NextPhaseButton.SetText(NextPhaseButton.Visible ? Localization.Instance.Get("FreeSpace.NextDialogPhase") : String.Empty);

                if (SkipDialogButton != null)
                {
                    SkipDialogButton.Visible = Visible && !bChoiceMode && !IsSingleReplica && !HideNextPhaseButton;
                    SkipDialogButton.SetText(SkipDialogButton.Visible ? Localization.Instance.Get("Global.SkipDialog") : String.Empty);
                }

                // Choice mode also toggles the header, the reward widgets and the action buttons.
                updateChoiceModeElementsVisibility();
            }
        }
    }

    public bool IsSingleReplica
    {
        get
        {
            return bSingleReplica;
        }
        set
        {
            if (bSingleReplica != value)
            {
                bSingleReplica = value;

                if (SkipDialogButton != null)
                {
                    SkipDialogButton.Visible = Visible && !bChoiceMode && !IsSingleReplica && !HideNextPhaseButton;
                    SkipDialogButton.SetText(SkipDialogButton.Visible ? Localization.Instance.Get("Global.SkipDialog") : String.Empty);
                }
            }
        }
    }

    public int DialoguePhase
    {
        get
        {
            return curDialoguePhase;
        }
        set
        {
            // With no phases loaded, the value is ignored and the index keeps its old value.
            if (textPhases == null)
            {
                return;
            }

            // A value at or beyond the count, as the skip button sends, leaves the index and text
            // unchanged and only raises onLastPhase if one is set. Negative values fall through
            // both branches and are ignored.
            if (value >= textPhases.Length)
            {
                if (onLastPhase != null)
                {
                    onLastPhase();
                }
            }
            else if (value >= 0)
            {
                if (onLastPhase == null && !ManualMode)
                {
                    // With 3 phases, setting 2 disables the button, so the last text can't be
                    // advanced past when no end callback exists.
                    NextPhaseButton.Disabled = ((value >= textPhases.Length - 1));
                }

                curDialoguePhase = value;

                if (!ManualMode)
                {
                    TextLabel.text = textPhases[curDialoguePhase];
                }

                if (DialoguePartLabel != null)
                {
                    // Shows a one-based counter; for example, index 1 of 3 phases reads "2 / 3".
                    DialoguePartLabel.text = (curDialoguePhase + 1) + " / " + textPhases.Length;
                }


                // The label has just received the phase text, so its measured height fits that
                // text. differenceHeight is the growth over the Awake default: 60 measured against
                // 20 gives 40. The background then grows by 40, and each button and the counter
                // below move down by 40.
                float textHeight = fixedLinesCount == -1 ? UITools.getLabelHeight(TextLabel) : defaultTextHeight * (fixedLinesCount - 1);
                float differenceHeight = textHeight - defaultTextHeight;
                
                // Background height is its Y scale, so scaling it is how the panel resizes.
                UITools.SetScaleY(Background.cachedTransform, minBackgroundHeight + differenceHeight);
                UITools.RepositionY(NextPhaseButton.cachedTransform, defaultNextPhaseButtonYPos - differenceHeight, true);

                if (SkipDialogButton != null) 
                {
                    UITools.RepositionY(SkipDialogButton.cachedTransform, defaultNextPhaseButtonYPos - differenceHeight, true);
                }

                if (LeftActionButton != null)
                {
                    UITools.RepositionY(LeftActionButton.cachedTransform, defaultActionButtonsYPos - differenceHeight, true);
                }
                if (RightActionButton != null)
                {
                    UITools.RepositionY(RightActionButton.cachedTransform, defaultActionButtonsYPos - differenceHeight, true);
                }

                if (DialoguePartLabel != null)
                {
                    UITools.RepositionY(DialoguePartLabel.cachedTransform, defaultDialoguePartLabelYPos - differenceHeight, true);
                }
            }
        }
    }

    public bool Visible
    {
        get
        {
            return bVisible;
        }
        set
        {
            if (bVisible != value)
            {
                bVisible = value;

                Background.alpha = bVisible ? 1.0f : 0.0f;
                TextLabel.alpha = bVisible ? 1.0f : 0.0f;
                NextPhaseButton.Visible = bVisible && !HideNextPhaseButton && !ChoiceMode;
                NextPhaseButton.SetText(NextPhaseButton.Visible ? Localization.Instance.Get("FreeSpace.NextDialogPhase") : String.Empty);
                if (SkipDialogButton != null)
                {
                    SkipDialogButton.Visible = bVisible && !HideNextPhaseButton && !ChoiceMode && !IsSingleReplica;
                    SkipDialogButton.SetText(SkipDialogButton.Visible ? Localization.Instance.Get("Global.SkipDialog") : String.Empty);
                }
                
                updateChoiceModeElementsVisibility();

                if (DialoguePartLabel != null)
                {
                    DialoguePartLabel.alpha = bVisible ? 1.0f : 0.0f;
                }
            }
        }
    }

    public void SetFixedLinesCount(int lines)
    {
        fixedLinesCount = lines;
    }

    public void SetDialoguePhases(String[] textPhases)
    {
        this.textPhases = textPhases;
        DialoguePhase = 0;
    }

    /// <summary>
    /// Shows one text directly, outside the phase list, and resizes the panel to it. textPhases and
    /// the phase index are left untouched.
    /// </summary>
    public void SetText(String text)
    {
        TextLabel.text = text;

        if (HeaderLabel != null)
        {
            // Puts the text label back at its Awake position, because SetChoiceModeData moves it
            // below the header.
            UITools.RepositionY(TextLabel.cachedTransform, yDefaultTextLabelPos, true);
        }

        // Uses the same sizing as DialoguePhase. When the next-phase button is hidden, its
        // collider height is also taken off, so the background shrinks by that much and the
        // buttons move up by it.
        float textHeight = fixedLinesCount == -1 ? UITools.getLabelHeight(TextLabel) : defaultTextHeight * (fixedLinesCount - 1);
        float differenceHeight = textHeight - defaultTextHeight;

        if (HideNextPhaseButton)
        {
            differenceHeight -= defaultNextPhaseButtonHeight;
        }

        UITools.SetScaleY(Background.cachedTransform, minBackgroundHeight + differenceHeight);
        UITools.RepositionY(NextPhaseButton.cachedTransform, defaultNextPhaseButtonYPos - differenceHeight, true);

        if (SkipDialogButton != null)
        {
            UITools.RepositionY(SkipDialogButton.cachedTransform, defaultNextPhaseButtonYPos - differenceHeight, true);
        }
    }

    /// <summary>
    /// Lays out choice mode from top to bottom. The header goes at the text's default spot and the
    /// text goes below it. The reward icons and labels sit at their Awake offsets below the text's
    /// bottom edge, the action buttons go under the experience icon, and the background is sized
    /// last to reach the buttons.
    /// </summary>
    public void SetChoiceModeData(String headerText, String text, int money, int experience)
    {
        // Outside choice mode the method logs an error and positions nothing, since those widgets
        // are shown only in choice mode.
        if (!ChoiceMode)
        {
            UnityEngine.Debug.LogError("Invalid logic!");
            return;
        }
        
        ExperienceLabel.text = experience.ToString();
        MoneyLabel.text = money.ToString();

        HeaderLabel.text = headerText;
        TextLabel.text = text;

        // The value is negative because Y decreases downward; a 20-high header puts the text 30
        // units below the header's position.
        float spaceHeight = -UITools.getLabelHeight(HeaderLabel) * 1.5f;
        UITools.RepositionY(HeaderLabel.cachedTransform, yDefaultTextLabelPos , true);
        UITools.RepositionY(TextLabel.cachedTransform, HeaderLabel.cachedTransform.localPosition.y + spaceHeight, true);

        float textHeight = UITools.getLabelHeight(TextLabel);
        // The text's bottom edge, which the reward widgets are positioned from.
        float bottomPos = TextLabel.cachedTransform.localPosition.y - textHeight;
        UITools.RepositionY(ExperienceIcon.cachedTransform, bottomPos + yDefaultExperienceIconPos, true);
        UITools.RepositionY(MoneyIcon.cachedTransform, bottomPos + yDefaultMoneyIconPos, true);
        UITools.RepositionY(ExperienceLabel.cachedTransform, bottomPos + yDefaultExperienceLabelPos, true);
        UITools.RepositionY(MoneyLabel.cachedTransform, bottomPos + yDefaultMoneyLabelPos, true);

        // The buttons go one icon scale plus one default text height below the experience icon,
        // shifted by the icon's stored offset and rounded to whole units.
        float buttonsNewYPos = Mathf.Round(ExperienceIcon.cachedTransform.localPosition.y - ExperienceIcon.cachedTransform.localScale.y - defaultTextHeight + yDefaultExperienceIconPos);

        UITools.RepositionY(LeftActionButton.cachedTransform, buttonsNewYPos, true);
        UITools.RepositionY(RightActionButton.cachedTransform, buttonsNewYPos, true);

        // For example, buttons at -200 with a 40-high collider and an icon offset of -10 give |200
        // + 20 + 10| = 230.
        float newBackgroundHeight = Mathf.Abs(-buttonsNewYPos + LeftActionButton.BoxCollision.size.y * 0.5f - yDefaultExperienceIconPos);
        UITools.SetScaleY(Background.cachedTransform, newBackgroundHeight);
    }

    /// <summary>
    /// Labels are initialized first, and the baseline reads below then measure TextLabel's height.
    /// </summary>
    private void Awake()
    {
        TextLabel.Initialize();
        if (DialoguePartLabel != null)
        {
            DialoguePartLabel.Initialize();
        }
        if (HeaderLabel != null)
        {
            HeaderLabel.Initialize();
        }
        if (ExperienceLabel != null)
        {
            ExperienceLabel.Initialize();
        }
        if (MoneyLabel != null)
        {
            MoneyLabel.Initialize();
        }

        // The background's Y scale is its height and also the smallest height that DialoguePhase
        // and SetText start from.
        minBackgroundHeight = Background.cachedTransform.localScale.y;
        defaultTextHeight = UITools.getLabelHeight(TextLabel);
        defaultNextPhaseButtonYPos = NextPhaseButton.cachedTransform.localPosition.y;
        // Optional widgets that are absent get a baseline of 0.
        defaultActionButtonsYPos = LeftActionButton != null ? LeftActionButton.cachedTransform.localPosition.y : 0;
        defaultDialoguePartLabelYPos = DialoguePartLabel != null ? DialoguePartLabel.cachedTransform.localPosition.y : 0;

        yDefaultTextLabelPos = TextLabel.cachedTransform.localPosition.y;
        // These are stored relative to the background so they can be reapplied below any text
        // height.
        yDefaultExperienceIconPos = ExperienceIcon != null ? ExperienceIcon.cachedTransform.localPosition.y - Background.cachedTransform.localPosition.y : 0;
        yDefaultMoneyIconPos = MoneyIcon != null ? MoneyIcon.cachedTransform.localPosition.y - Background.cachedTransform.localPosition.y : 0;
        yDefaultExperienceLabelPos = ExperienceLabel != null ? ExperienceLabel.cachedTransform.localPosition.y - Background.cachedTransform.localPosition.y : 0;
        yDefaultMoneyLabelPos = MoneyLabel != null ? MoneyLabel.cachedTransform.localPosition.y - Background.cachedTransform.localPosition.y : 0;

        // Collider height of the next-phase button; SetText subtracts it while that button is
        // hidden.
        BoxCollider bc = NextPhaseButton.GetComponent<BoxCollider>();
        defaultNextPhaseButtonHeight = bc.size.y;
        
        NextPhaseButton.onClick = onNextPhaseButtonClick;
        if (SkipDialogButton != null)
        {
            // The skip caption is set only long enough to measure it. The collider widens by the
            // text width plus 20, and its center moves left by half of that, so the hit area grows
            // leftward only: a 100-wide caption adds 120 to the width and moves the center 60
            // left.
            SkipDialogButton.SetText(Localization.Instance.Get("Global.SkipDialog"));
            float widthExtention = UITools.getLabelWidth(SkipDialogButton.Labels[0].label) + 20;
            Vector3 size = SkipDialogButton.BoxCollision.size;
            Vector3 center = SkipDialogButton.BoxCollision.center;
            size.x += widthExtention;
            center.x -= widthExtention * 0.5f;
            SkipDialogButton.BoxCollision.size = size;
            SkipDialogButton.BoxCollision.center = center;
            // The caption is cleared again until a visibility setter shows the skip button.
            SkipDialogButton.SetText(String.Empty);
            SkipDialogButton.onClick = onSkipDialogButtonClick;
        }

        // Sets the choice widgets to match the initial Visible and ChoiceMode values.
        updateChoiceModeElementsVisibility();
    }

    private void updateChoiceModeElementsVisibility()
    {
        // Choice widgets show only while the panel is both visible and in choice mode. Sprites are
        // hidden through their alpha and labels through their color alpha.
        bool inChoiceMode = Visible && ChoiceMode;
        if (LeftActionButton != null)
        {
            LeftActionButton.Visible = inChoiceMode;
        }
        if (RightActionButton != null)
        {
            RightActionButton.Visible = inChoiceMode;
        }
        if (ExperienceIcon != null)
        {
            ExperienceIcon.alpha = inChoiceMode ? 1.0f : 0.0f;
        }
        if (MoneyIcon != null)
        {
            MoneyIcon.alpha = inChoiceMode ? 1.0f : 0.0f;
        }
        if (ExperienceLabel != null)
        {
            ExperienceLabel.SetColorAlpha(inChoiceMode ? 1.0f : 0.0f);
        }
        if (MoneyLabel != null)
        {
            MoneyLabel.SetColorAlpha(inChoiceMode ? 1.0f : 0.0f);
        }
        if (HeaderLabel != null)
        {
            HeaderLabel.SetColorAlpha(inChoiceMode ? 1.0f : 0.0f);
        }
    }

    private void onNextPhaseButtonClick(UIComplexImageButton button)
    {
        // Goes through the DialoguePhase setter, so stepping past the last phase raises
        // onLastPhase.
        DialoguePhase++;
    }

    private void onSkipDialogButtonClick(UIComplexImageButton button)
    {
        if (textPhases != null)
        {
            // Jumps to the count, which the setter treats as past the end, so only onLastPhase
            // runs.
            DialoguePhase = textPhases.Length;
        }
    }
}
