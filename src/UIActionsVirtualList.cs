using UnityEngine;

/// <summary>
/// UIVirtualList for the Ship Actions Panel
/// </summary>
public class UIActionsVirtualList : UIVirtualList
{
	public override bool Initialize(GameObject prefab, int itemsCount, Material[] UITextureMaterials = null)
	{
		bool result = base.Initialize(prefab, itemsCount, UITextureMaterials);
		// The collider is recalculated after base setup, so the layout is correct from the start.
		onItemsCountChange();
		
		return result;
	}
	
	protected override void onItemsCountChange()
	{
		base.onItemsCountChange();

		//align list to the center of it, if possible
		if(Items < CompletelyVisibleItems || CompletelyVisibleItems == 0)
		{
			Vector3 center = listCollider.center;
			Vector3 size = listCollider.size;
			
			size.x = ItemSize.x * Items;
			center.x = size.x * 0.5f;
			
			listCollider.center = center;
			listCollider.size = size;
		}
		else
		{
			UpdateListCollider();
		}
	}
}
