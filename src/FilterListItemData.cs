/*
 * Sets a filter button's text, layer-1 icon and check handler. It also copies the item ID into
 * UserData so handlers can tell filters apart.
 */
using UnityEngine;

/// <summary>
/// Container for filters list data.
/// </summary>
public class FilterListItemData : ListItemData
{
	public string Text;
	public string IconName;
	public UICheckedImageButton.CheckDelegate onCheck;
	
	public override void Configure(UIComplexImageButton button)
	{
		base.Configure(button);
		
		UICheckedImageButton filter = (UICheckedImageButton)button;
		filter.SetText(Text);
		filter.SetAllLayersSprite(1, IconName);
		filter.onCheck = onCheck;
		filter.UserData = ID;
	}
}
