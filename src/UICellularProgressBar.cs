/*
 * Colours a row of child UISprite cells to show a value between MinValue and MaxValue. The cell
 * list is rebuilt from the children every frame, but sprites are only recoloured in setValue.
 * setValue runs from Start and whenever Value or Alpha is set. Cells below the value take one
 * colour chosen from colors by overall percent, the cell the value falls in is faded by its
 * fractional part, and the rest take the transparent DefaultColor.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ColorData
{
    public Color color;
    public int maxProgress;

    public ColorData(Color color, int maxProgress)
    {
        this.color = color;
        this.maxProgress = maxProgress;
    }
}

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Cellular Progress Bar")]
public class UICellularProgressBar : MonoBehaviour
{
    public float MinValue = 0;
    public float MaxValue = 1;

    public UILabel MinLabel;
    public UILabel MaxLabel;

    /// <summary>
    /// getCellColor scans this list in order, so the maxProgress limits must ascend for every range
    /// to be reachable.
    /// </summary>
    public List<ColorData> colors = new List<ColorData>(0);
    
    [HideInInspector]
    [SerializeField]
    private float curValue = 1;
    
    /// <summary>
    /// Alpha is 0, so cells beyond the value, and percents above every maxProgress, are invisible.
    /// </summary>
    private Color DefaultColor = new Color(0,0,0,0);
    private List<UISprite> cells = new List<UISprite>(0);
    private float globalAlpha = 1f;

    public float Alpha
    {
        get { return globalAlpha; }
        set
        {
            if (globalAlpha != value)
            {
                globalAlpha = value;
                setValue(Value);
            }
        }
    }

    public float Value
    {
        get { return curValue; }
        set
        {
            setValue(value);
        }
    }

    public void AddCellColor(Color color, int maxProgress)
    {
        ColorData data = new ColorData(color, maxProgress);
        colors.Add(data);
    }

    public void RemoveCellColor(int index)
    {
        if (index < 0 || index >= colors.Count)
            return;
        colors.RemoveAt(index);
    }

    void Start()
    {
        updateCells();
        setValue(Value);
    }

	// called on every frame - refresh the list of cells
    void Update()
    {
        updateCells();
    }

    private void updateCells()
    {
        cells.Clear();
        UITools.ForEachChild(transform, processChild);
    }

    private void processChild(Transform child)
    {
        UISprite sprite = child.GetComponent<UISprite>();
        if (sprite != null)
            cells.Add(sprite);
    }

    private void setValue(float newValue)
    {
        // Example: a range of 0..1 with 4 cells and value 0.6 gives 0.25 per cell and cellNumber
        // 2.4. Cells 0 and 1 are fully coloured, cell 2 gets alpha 0.4 and cell 3 stays
        // transparent.
        float valuePerCell = (MaxValue - MinValue) / cells.Count;
        float cellNumber = (newValue - MinValue) / valuePerCell;

        float fullyActivatedCell = Mathf.Floor(cellNumber);
        float cellActivationProgress = cellNumber - fullyActivatedCell;

        float progressInPercents = (newValue - MinValue) / (MaxValue - MinValue) * 100;
        for (int i = 0; i < cells.Count; i++)
        {
            Color color = i <= fullyActivatedCell ? getCellColor(progressInPercents) : DefaultColor;
			
			// For the partial cell the fraction replaces the colour entry's own alpha. At an exact
			// boundary such as 0.5 the fraction is 0, so that cell is hidden.
			if (i == fullyActivatedCell)
                color.a = cellActivationProgress;

            color.a *= globalAlpha;

            cells[i].color = color;
        }

        curValue = newValue;

        if (MinLabel != null)
            MinLabel.text = UITools.BuildProgressBarValue(curValue);
        if (MaxLabel != null)
            MaxLabel.text = UITools.BuildProgressBarValue(MaxValue);
    }

    private Color getCellColor(float progressInPercents)
    {
        for (int i = 0; i < colors.Count; i++)
        {
            ColorData data = colors[i];
            if (progressInPercents <= data.maxProgress)
                return data.color;
        }
        return DefaultColor;
    }
}
