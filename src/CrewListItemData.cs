/*
 * Pushes one crew member's icon, availability, assignment, name, type and check handler onto a
 * crew button, then has the button recalculate its collision.
 */
using System;
using UnityEngine;

public class CrewListItemData : ListItemData
{
	public bool Available = true;
	public bool Assigned;
	public string IconSpriteName;
	public string Name;
	public string Type;
	public UICheckedImageButton.CheckDelegate onCheck;
	
	public override void Configure(UIComplexImageButton button)
	{
		base.Configure(button);
		
		// Uses an as-cast, so a button that is not a UICrewButton gives null here.
		UICrewButton crewButton = button as UICrewButton;
		crewButton.SpriteName = IconSpriteName;
		crewButton.Available = Available;
		// An unavailable crew member is always shown as unassigned.
		crewButton.Assigned = Available ? Assigned : false;
		crewButton.Name = Name;
		crewButton.Type = Type;
		crewButton.onCheck = onCheck;
		crewButton.RecalculateCollision();
	}
}
