/*
 * A pop-up panel that holds buttons in a UITable. AddButton adds a button from a prefab, fits the
 * background height to the table, and picks the animations and clip centre set up for that button
 * count. Reposition places the panel beside a controlling button and hides it instantly.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Custom/Pop-up Buttons Panel")]
[ExecuteInEditMode]
public class UIPopUpButtonsPanel : UIBasePanel
{
    public UITable ButtonsTable;
    public List<AnimationData> animations = new List<AnimationData>(0);

    protected override void Awake()
    {
        bAnimate = true;
    }

    public UIComplexImageButton AddButton(GameObject buttonPrefab)
    {
        if (ButtonsTable == null)
        {
            Debug.Log("Pop-up buttons panel is not properly ");
            return null;
        }

        GameObject child = NGUITools.AddChild(ButtonsTable.gameObject, buttonPrefab);
		UIComplexImageButton b = child.GetComponent<UIComplexImageButton>();
        // The table is repositioned before TableSize is read for the background height.
        ButtonsTable.ForceReposition();

        // setting vertical size of the background
		if (Background != null)
        {
            UITools.SetScale(Background.transform, Background.transform.localScale.x, ButtonsTable.TableSize.y, Background.transform.localScale.z);
        }
		// recalculating animations
		ActivationAnimation = null;
		VanishingAnimation = null;
		// Both animations are cleared just above and stay null when no entry matches the new child
		// count.
		for (int i = 0; i < animations.Count; i++)
		{
			AnimationData data = animations[i];
			// Example: once a third button is added the table has three children, and the first
			// entry with Items 3 wins.
			if (data.Items == ButtonsTable.transform.childCount)
			{
				ActivationAnimation = data.ActivationAnimation;
            	VanishingAnimation = data.VanishingAnimation;
				
                UIPanel panel = GetComponent<UIPanel>();
                if (panel != null)
                {
                    Vector4 clipRange = panel.clipRange;
                    clipRange.y = data.clippingCenterY;
                    panel.clipRange = clipRange;
                }
				break;
			}
		}

        return b;
    }

    public void Reposition(UIComplexImageButton controllerButton)
    {
        float xPos = controllerButton.transform.parent.localPosition.x + controllerButton.transform.localPosition.x;
        // Example: a parent at (100, 50) and a button at (20, 30) put the panel at (120, 20); y is
        // subtracted, not added.
        float yPos = controllerButton.transform.parent.localPosition.y - controllerButton.transform.localPosition.y;
        // setting coordinates
        UITools.Reposition(this.transform, xPos, yPos, controllerButton.transform.localPosition.z + 1f, true);

		// hiding without animation
		bAnimate = false;
		Visible = false;
		// Turning bAnimate back on straight after the hide keeps later shows animated.
		bAnimate = true;
    }

    public bool Contains(UIComplexImageButton button)
    {
        for (int i = 0; i < ButtonsTable.transform.childCount; i++)
        {
            Transform trans = ButtonsTable.transform.GetChild(i);
            // Only direct children of the table count, and a null button is never contained.
            if (trans != null && button != null && trans == button.transform)
                return true;
        }
        return false;
    }
}
