/*
 * Shrinks an edge sprite so that the edge and a label together keep the width the edge had in
 * Awake, recomputing each time the label's value changes.
 */
using UnityEngine;

public class UIDynamicFrame : MonoBehaviour
{
    public UISlicedSprite Edge;
    public UILabel Label;

    private float maxEdgeWidth;

    private void Awake()
    {
        maxEdgeWidth = Edge.transform.localScale.x;
        Label.onValueChanged = onLabelValueChange;
    }

    private void onLabelValueChange(UILabel label)
    {
        // The label's rendered width, rounded to a pixel, is taken from the edge's starting width:
        // an edge of 300 and a label of 120 leave an edge of 180.
        float labelWidth = Mathf.Round(label.relativeSize.x * label.cachedTransform.localScale.x);
        UITools.SetScaleX(Edge.transform, maxEdgeWidth - labelWidth);
    }
}
