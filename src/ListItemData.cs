/*
 * Base item data: ID, prefab and click handler. Configure wires onClick.
 */
using UnityEngine;

public class ListItemData
{
	public object ID;
	public GameObject Prefab;
	public UIComplexImageButton.ClickDelegate onClick;
	
	public virtual void Configure(UIComplexImageButton button)
	{
		button.onClick = onClick;
	}
}
