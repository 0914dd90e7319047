/*
 * Shows a value between MinValue and MaxValue by stretching a sliced sprite and swapping its
 * sprite name by percent, with value labels and an OnValueChanged callback. Awake records the
 * bar's minimum and full width and marks the bar ready. SetProgress does nothing before that, or
 * when the value and range are unchanged. The Value setter feeds SetProgress, and clicking the bar
 * toggles the labels between value/max and a percent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class SlicedProgressBarData
{
    public string spriteName;
    public int maxProgress;

    public SlicedProgressBarData(string spriteName, int maxProgress)
    {
        this.spriteName = spriteName;
        this.maxProgress = maxProgress;
    }
}

[ExecuteInEditMode]
public class UISlicedProgressBar : MonoBehaviour
{
    public UISprite Background;
    public UISlicedSprite Bar;

    public float MinValue = 0f;
    public float MaxValue = 1f;

    public UILabel MinLabel;
    public UILabel MaxLabel;
    public UILabel Separator;

    /// <summary>
    /// getProgressTexture scans this list in order; the first entry whose maxProgress reaches the
    /// percent supplies the sprite name.
    /// </summary>
    public List<SlicedProgressBarData> textures = new List<SlicedProgressBarData>(1);

    public Action OnValueChanged;

    [SerializeField]
    [HideInInspector]
    private float curValue = 1f;

    /// <summary>
    /// float.MaxValue marks that nothing has been drawn yet, so the first SetProgress after Awake
    /// runs.
    /// </summary>
    private float _prevMinValue = float.MaxValue;
    private float _prevMaxValue = float.MaxValue;
    private float _prevValue = float.MaxValue;

    private Transform _transform;
    private float minWidth;
    private float maxWidth;
    private bool bVisible = true;
    /// <summary>
    /// Set in Awake; until then SetProgress returns early, since minWidth and maxWidth are unset.
    /// </summary>
    private bool bInitialized = false;
    private bool bShowValueInPercents = false;
    private Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = null;

    public Transform cachedTransform
    {
        get
        {
            if (_transform == null)
                _transform = transform;
            return _transform;
        }
    }

    public float Value
    {
        get { return curValue; }
        set
        {
            curValue = value;
            SetProgress(curValue);
        }
    }

    public bool Visible
    {
        get { return bVisible; }
        set
        {
            if (bVisible != value)
            {
                bVisible = value;
                if (!bVisible && hiddenWidgetsMap == null)
                    hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(3);
                UIVisibility.ShowUI(transform, bVisible, ref hiddenWidgetsMap);
                // bVisible starts true, so every show follows a hide that created this map.
                if (bVisible)
                    hiddenWidgetsMap.Clear();
            }
        }
    }

    private bool ShowValueInPercents
    {
        get { return bShowValueInPercents; }
        set
        {
            if (bShowValueInPercents != value)
            {
                bShowValueInPercents = value;
                updateLabels();
            }
        }
    }

    void Awake()
    {
        // The sprite's outer width is the smallest non-zero length, and the bar's current scale is
        // taken as its full length.
        minWidth = Bar.outer.width;
        maxWidth = Bar.cachedTransform.localScale.x;

        bInitialized = true;
        SetProgress(Value);

        // add special behaviour for some widgets
        UIInteractiveCollision collision = Bar != null ? Bar.GetComponent<UIInteractiveCollision>() : null;
        if (collision != null)
            collision.onClick = onInteractiveCollisionClick;
    }

    public void ChangeMaxProgressBarWidth(float width)
    {
        // Takes effect only on the next SetProgress that passes its change check; nothing is
        // redrawn here.
        maxWidth = width;
    }

    public void AddTexture(string spriteName, int maxProgress)
    {
        SlicedProgressBarData data = new SlicedProgressBarData(spriteName, maxProgress);
        textures.Add(data);
    }

    public void RemoveTexture(int index)
    {
        if (index < 0 || index >= textures.Count)
            return;
        textures.RemoveAt(index);
    }

    public void SetProgress(float progress)
    {
        if (!bInitialized || (_prevMinValue == MinValue && _prevMaxValue == MaxValue && _prevValue == progress))
            return;

        _prevMinValue = MinValue;
        _prevMaxValue = MaxValue;
        _prevValue = progress;

        float percent = MaxValue - MinValue == 0f ? 0f : Mathf.Clamp((progress - MinValue) / (MaxValue - MinValue), 0f, 1f);
        // Example: range 0..100, progress 37, maxWidth 200 and minWidth 12 give 74. Progress 2
        // gives 4, which is raised to 12, and progress 0 gives scale 0.
        UITools.SetScaleX(Bar.cachedTransform, percent == 0f ? 0f : Mathf.Max(minWidth, Mathf.Round(maxWidth * percent)));

        string texture = getProgressTexture(percent * 100);
        // A null name leaves the current sprite in place.
        if (texture != null)
            Bar.spriteName = texture;

        updateLabels();

        if (OnValueChanged != null)
            OnValueChanged();
    }

    private string getProgressTexture(float progressInPercents)
    {
        for (int i = 0; i < textures.Count; i++)
        {
            SlicedProgressBarData data = textures[i];
            if (progressInPercents <= data.maxProgress)
                return data.spriteName;
        }
        // An empty list returns null without a log.
        if (textures.Count > 0)
            Debug.Log("Failed to get texture for progress " + progressInPercents);
        return null;
    }

    private void updateLabels()
    {
        if (MinLabel != null)
            MinLabel.text = ShowValueInPercents ? string.Empty : UITools.BuildProgressBarValue(Value);
        if (MaxLabel != null)
            MaxLabel.text = ShowValueInPercents ? string.Empty : UITools.BuildProgressBarValue(MaxValue);
        if (Separator != null)
            Separator.text = bShowValueInPercents ? Mathf.RoundToInt(Value / MaxValue * 100).ToString() + " %" : "/";
    }

    private void onInteractiveCollisionClick()
    {
        ShowValueInPercents = !ShowValueInPercents;
    }
}
