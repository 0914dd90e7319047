/*
 * Tracked task panel that places a progress text in parentheses right after the last line of the
 * task description, and can scale that label around its position. Progress and ProgressLabelScale
 * both call initializeProgressLabel first, so the default scale is captured once, before any
 * scaling changes it.
 */
using UnityEngine;

public class UITrackedTaskButton : UIComplexImageButton
{
    public UILabel TitleLabel;
    public UILabel TaskDescriptionLabel;
    public UILabel TaskProgressLabel;
    public UISprite Background;
    public UITexture FlareImage;
    public UITexture VictoryImage;
    public UIComplexImageButton ShowButton;
    public UIComplexImageButton ShowInfoButton;

    private bool bInitilizedProgressLabel;
    private float defaultProgressLabelScale;
    private float progressLabelScale = 1f;


    /// <summary>
    /// Типы фонов
    /// </summary>
    public enum BackgroundStates
    {
        QUEST,
        CONTRACT
    }

    /// <summary>
    /// Phases of ShowInfoButton.
    /// </summary>
    public enum InfoButtonStates
    {
        DEFAULT,
        THANKSGIVINGDAY
    }

    /// <summary>
    /// Phases of ShowButton; it is hidden once the task is completed.
    /// </summary>
    public enum ShowButtonStates
    {
        DEFAULT,
        INVISIBLE
    }


    /// <summary>
    /// Прогресс выполнения задания
    /// </summary>
    public string Progress
    {
        get
        { return TaskProgressLabel.text; }
        set
        {
            initializeProgressLabel();

            if (string.IsNullOrEmpty(value))
            {
                TaskProgressLabel.text = string.Empty;
            }
            else
            {
                // Two leading spaces separate the progress from description text on the same line;
                // an empty last line gets none.
                if (TaskDescriptionLabel.LastLineWidth == 0f)
                {
                    TaskProgressLabel.text = "(" + value + ")";
                }
                else
                {
                    TaskProgressLabel.text = "  (" + value + ")";
                }
            }

            if (TaskProgressLabel.text.Length > 0f)
            {
                float currentScale = ProgressLabelScale;
                // The scale is reset to 1 so the label is measured and placed at its default size.
                // It is restored at the end, which reapplies the scale offset from the new
                // position.
                ProgressLabelScale = 1f;
                if (TaskDescriptionLabel.relativeSize.y < 3f)
                {
                    // When relativeSize.y is below 3 and the last line's pixel width plus the
                    // progress width exceeds MaxLineWidth, the progress moves to a new line and
                    // drops its leading spaces.
                    bool isFitToLine = (TaskDescriptionLabel.LastLineWidth * TaskDescriptionLabel.font.atlas.pixelSize + UITools.getLabelWidth(TaskProgressLabel)) <= TaskDescriptionLabel.MaxLineWidth;
                    if (!isFitToLine)
                    {
                        TaskDescriptionLabel.text = TaskDescriptionLabel.text + '\n';
                        TaskProgressLabel.text = value != null ? "(" + value + ")" : string.Empty;
                    }
                }
                // x starts where the last description line ends, converted to pixels by the atlas
                // pixel size.
                float xProgressLabelPos = TaskDescriptionLabel.cachedTransform.localPosition.x + TaskDescriptionLabel.LastLineWidth * TaskDescriptionLabel.font.atlas.pixelSize;
                float yProgressLabelPos = TaskDescriptionLabel.cachedTransform.localPosition.y;
                // y shifts up by half the progress label height when relativeSize.y is below 2,
                // down by half when it is above 2, and stays put at exactly 2.
                if (TaskDescriptionLabel.relativeSize.y < 2f)
                {
                    yProgressLabelPos = yProgressLabelPos + TaskProgressLabel.cachedTransform.localScale.y * 0.5f;
                }
                else if (TaskDescriptionLabel.relativeSize.y > 2f)
                {
                    yProgressLabelPos = yProgressLabelPos - TaskProgressLabel.cachedTransform.localScale.y * 0.5f;
                }

                UITools.RepositionXY(TaskProgressLabel.cachedTransform, xProgressLabelPos, yProgressLabelPos, true);

                ProgressLabelScale = currentScale;
            }
        }
    }


    public float ProgressLabelScale
    {
        get
        { return progressLabelScale; }
        set
        {
            if (progressLabelScale != value)
            {
                progressLabelScale = value;
                initializeProgressLabel();
                // Example: a default of 20 at scale 1.5 gives round(30) = 30; scale 1 returns
                // exactly to the default, without rounding.
                float progressLabelTargetScale = progressLabelScale == 1f ? defaultProgressLabelScale : Mathf.Round(defaultProgressLabelScale * progressLabelScale);
                UITools.SetScaleXY(TaskProgressLabel.cachedTransform,
                                  progressLabelTargetScale,
                                  progressLabelTargetScale);

                if (ProgressLabelScale != 1f)
                {
                    // Continuing with a label width of 80: the xy offset is round(10 × 0.5) = 5
                    // and the extra x offset is round(20) × 0.5 = 10, so the label moves 15 left
                    // and 5 up.
                    float xyProgressLabelOffset = Mathf.Round((progressLabelTargetScale - defaultProgressLabelScale) * 0.5f);
                    float xProgressLabelOffset = Mathf.Round(UITools.getLabelWidth(TaskProgressLabel) / 4f) * (progressLabelScale - 1f);
                    UITools.RepositionXY(TaskProgressLabel.cachedTransform, TaskProgressLabel.cachedTransform.localPosition.x - xyProgressLabelOffset - xProgressLabelOffset, TaskProgressLabel.cachedTransform.localPosition.y + xyProgressLabelOffset, true);
                }
            }
        }
    }


    private void initializeProgressLabel()
    {
        // The guard keeps defaultProgressLabelScale from being re-read after scaling has changed
        // the transform.
        if (bInitilizedProgressLabel)
        {
            return;
        }
        TaskProgressLabel.Initialize();
        defaultProgressLabelScale = TaskProgressLabel.cachedTransform.localScale.x;
        bInitilizedProgressLabel = true;
    }
}
