/*
 * A virtual task list whose touch collider can be capped at MaxCollisionWidth. When the items do
 * not fill the view, the collider height is cut to fit them. Whenever an item scrolls out of view,
 * the idle guide arrow is hidden.
 */
using UnityEngine;

public class UITrackedTasksVirtualList : UIAnimatedVirtualList
{
	/// <summary>
	/// Don't updata collider width if this value is negative.
	/// </summary>
	public float MaxCollisionWidth = -1;
	
	public override bool Initialize (GameObject prefab, int itemsCount, Material[] UITextureMaterials = null)
	{				
		bool isInitiazlized = base.Initialize(prefab, itemsCount, UITextureMaterials);
		// Sizes the collider for the first item count.
		onItemsCountChange();
		return isInitiazlized;
	}
	
	public override void UpdateListCollider()
	{
		base.UpdateListCollider();
		
		if (MaxCollisionWidth >= 0)
		{
			if (listCollider.size.x > MaxCollisionWidth)
			{
				listCollider.size = new Vector3(MaxCollisionWidth, listCollider.size.y, listCollider.size.z);
				// The collider extends right and down from the origin: width 300 and height 200
				// put its center at (150, -100).
				listCollider.center = new Vector3(listCollider.size.x * 0.5f, - listCollider.size.y * 0.5f, listCollider.center.z);
			}
		}
	}
	
	protected override void onItemBecameInvisible (UIVirtualListItemData data)
	{
		base.onItemBecameInvisible (data);
		
		ArrowGuide.S.HideIdleArrow(true);
	}
	
	protected override void onItemsCountChange ()
	{
		base.onItemsCountChange ();
		
		// With fewer items than fully fit in view, or none fully visible, the height is set by
		// item count: 3 items of 50 give 150, centered at -75.
		if (Items < CompletelyVisibleItems || CompletelyVisibleItems == 0)
		{
			Vector3 newCenter = listCollider.center;
			Vector3 newSize = listCollider.size;
			
			newSize.y = ItemSize.y * Items;
			newCenter.y = - newSize.y * 0.5f;

			listCollider.center = newCenter;
			listCollider.size = newSize;
		}
		else
		{
			UpdateListCollider();
		}
	}	
}
