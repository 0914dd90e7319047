/*
 * Sizes a background widget and this object's box collider to one child control's height plus top
 * and bottom padding, once at Start and again on every Reposition call.
 */
using UnityEngine;

public class AutoHeightPanel : MonoBehaviour
{
	public UIWidget Background;
	public GameObject Control;
	public int PaddingTop;
	public int PaddingBottom;
	
	public void Reposition()
	{
		if(Background == null || Control == null)
			return;
		
		// Move Control to Top
		Useful.SetLocY(Control.transform, -PaddingTop);

		// Scale Background to Control height
		float newHeight = 0.0f;
		// A UILabel is measured first, then a UITable; a control with neither falls back to its
		// own y scale.
		if(Control.GetComponent<UILabel>() != null)
		{
			newHeight = UITools.getLabelHeight(Control.GetComponent<UILabel>());
		}
		else if(Control.GetComponent<UITable>() != null)
		{
			UITable table = Control.GetComponent<UITable>();
			newHeight = table.TableSize.y;
		}
		else
		{
			newHeight = Control.transform.localScale.y;
		}

		newHeight += PaddingTop;
		newHeight += PaddingBottom;
		
		Vector3 newScale = Background.transform.localScale;
		// Example: a label 37.6 high with padding 10 and 5 gives 52.6, truncated to 52.
		newScale.y = (int)newHeight;
		Background.transform.localScale = newScale;

		// Change BoxCollider size
		BoxCollider collider = GetComponent<BoxCollider>();
		if(collider != null)
		{
			Vector3 newCenter = collider.center;
			Vector3 newSize = collider.size;
			newSize.y = (int)newHeight;
			// The centre sits at minus half the height, so the collider spans from the origin
			// downward; height 52 gives centre -26.
			newCenter.y = (int)(-newHeight/2);
			
			collider.center = newCenter;
			collider.size = newSize;
		}
		
	}
	
	public void Start()
	{
		Reposition();
	}
}
