/*
 * Panel with header and description labels, three crew icons and three buttons. SetPhase applies
 * one phase value to the background, buttons and labels, while the other methods fill in a
 * button's text, icon and click handler or the crew sprites.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Info Panel")]
public class UIInfoPanel : UIBasePanel
{
	public UISprite CrewIcon1;
	public UISprite CrewIcon2;
	public UISprite CrewIcon3;

	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;

	public UIComplexImageButton TopButton;
	public UICheckedImageButton MiddleButton;
	public UIComplexImageButton BottomButton;

	public void SetPhase(int phase)
	{
		// Phase changes are made between two InstantVisibilitySwitch calls, and any part with no
		// reference is skipped.
		InstantVisibilitySwitch();

		if (Background != null)
		{
			Background.Phase = phase;
		}
		if (TopButton != null)
		{
			TopButton.Phase = phase;
		}
		if (MiddleButton != null)
		{
			MiddleButton.Phase = phase;
		}
		if (BottomButton != null)
		{
			BottomButton.Phase = phase;
		}
		if (HeaderLabel != null)
		{
			HeaderLabel.Phase = phase;
		}
		if (DescriptionLabel != null)
		{
			DescriptionLabel.Phase = phase;
		}

		InstantVisibilitySwitch();
	}

	public void ConfigurePanelButton(UIComplexImageButton button, string text, string iconSpriteName, UIComplexImageButton.ClickDelegate callback)
	{
		if (button == null)
		{
			Debug.Log("Invalid button!");
			return;
		}

		button.SetText(text);
		button.onClick = callback;
		// The icon is placed on sprite layer 1 of the button.
		button.SetAllLayersSprite(1, iconSpriteName);
	}

	public void SetCrew(string crewMemberSpriteName1, string crewMemberSpriteName2, string crewMemberSpriteName3)
	{
		if (CrewIcon1 != null)
		{
			// A null name falls back to the placeholder sprite name, and the same holds for the
			// other two icons.
			CrewIcon1.spriteName = (crewMemberSpriteName1 != null) ? crewMemberSpriteName1 : "-= Placeholder =-";
		}
		if (CrewIcon2 != null)
		{
			CrewIcon2.spriteName = (crewMemberSpriteName2 != null) ? crewMemberSpriteName2 : "-= Placeholder =-";
		}
		if (CrewIcon3 != null)
		{
			CrewIcon3.spriteName = (crewMemberSpriteName3 != null) ? crewMemberSpriteName3 : "-= Placeholder =-";
		}
	}
}
