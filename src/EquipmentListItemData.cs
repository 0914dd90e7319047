/*
 * Configures an equipment button from an Item: its type, icon, quality, text slots and check
 * handler.
 */
using System;
using UnityEngine;

public class EquipmentListItemData : ListItemData
{
	public bool ObsoleteUI = true;
	public Item EquipmentItem;
	public UICheckedImageButton.CheckDelegate onCheck;
	
	public override void Configure(UIComplexImageButton button)
	{
		base.Configure(button);
		
		UIEquipmentButton equipButton = (UIEquipmentButton)button;
		equipButton.EquipmentItem = EquipmentItem;
		// Clickability follows the ObsoleteUI flag.
		equipButton.Clickable = this.ObsoleteUI;
		equipButton.Type = EquipmentItem.IsEquipmentIcon ? UIEquipmentButton.EquipmentType.EQUIPMENT : UIEquipmentButton.EquipmentType.CONSUMABLE;
		
		string iconName = EquipmentItem.Icon;
		// A null, empty or placeholder icon name falls back to the "noIcon" sprite.
		if(iconName == null || iconName == "-= Placeholder =-" || iconName == string.Empty)
			iconName = "noIcon";
	
		equipButton.Quality = EquipmentItem.Quality;
		equipButton.SpriteName = iconName;
		
		equipButton.SetText(0, string.Empty);
		equipButton.SetText(1, EquipmentItem.TypeString);
		equipButton.SetText(2, string.Empty);
		// Only consumables show the bag amount; equipment leaves slot 3 empty.
		equipButton.SetText(3, EquipmentItem.IsEquipmentIcon ? string.Empty : EquipmentItem.Bag.Amount.ToString());
		equipButton.onCheck = onCheck;
	}
}
