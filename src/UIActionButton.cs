/*
 * Button whose phase number is an ActionType, so Type just casts Phase and phase descriptions use
 * the enum names.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class UIActionButton : UIComplexImageButton
{
	private int maxTypeIndex;

	public override void Awake()
	{
		base.Awake();
		this.maxTypeIndex = Enum.GetValues(typeof(UIActionButton.ActionType)).Length;
	}

	public override string GetPhaseDescription(int phase)
	{
		// Phases at or above the enum's member count, eight here, have no name and use the base
		// description.
		if (phase >= this.maxTypeIndex)
		{
			return base.GetPhaseDescription(phase);
		}
		return ((UIActionButton.ActionType)phase).ToString();
	}

	public UIActionButton.ActionType Type
	{
		get
		{
			return (UIActionButton.ActionType)this.Phase;
		}
		set
		{
			this.Phase = (int)value;
		}
	}

	public enum ActionType
	{
		NONE,
		ATTACK,
		CHAT,
		MINE,
		PICK_UP,
		LAND_ON_PLANET,
		BOARD_STATION,
		BOARD_SHIP
	}
}
