/*
 * Configures a ship button's ship, index, state, text, check handler and layer-1 icon.
 */
using System;
using UnityEngine;

public class ShipsListItemData : ListItemData
{
	public int Index;
	public string Text;
	public string IconSpriteName;
	public UICheckedImageButton.CheckDelegate onCheck;
	public UIShipButton.ButtonState State;
	
	public override void Configure(UIComplexImageButton button)
	{
		base.Configure(button);
		
		UIShipButton shipButton = (UIShipButton)button;
		// ID must hold a Ship, or null; any other type throws here.
		shipButton.Ship = (Ship)ID;
		shipButton.Index = Index;
		shipButton.State = State;
		shipButton.SetText(Text);
		shipButton.onCheck = onCheck;
		shipButton.SetAllLayersSprite(1, IconSpriteName);
	}
}
