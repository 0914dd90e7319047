/*
 * Hides or restores a UI hierarchy by walking transforms recursively from a root, by default the
 * main UI camera. Hiding zeroes colliders and visual alpha and stores the old values per transform
 * in the caller's map. Showing restores only the transforms found in that map and removes their
 * entries. For each transform, the handlers are tried in order and the first one that finds its
 * component handles it. Some handlers walk the children themselves and stop the generic descent.
 * g_currentIgnoreObjects lets those handlers pass the ignore list down.
 */
using System.Collections.Generic;
using UnityEngine;


public static class UIVisibility
{
	/// <summary>
	/// Values saved at hide time and read back at show time; zero means nothing to restore.
	/// </summary>
	public class HiddenWidgetData
	{
		public float alpha = 0.0f;
		public Vector3 collisionSize = Vector3.zero;
		public bool wasVisible = false;
		public float sphereCollisionRradius = 0.0f;
	}

	private delegate bool SetVisibilityHandler(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap);
	/// <summary>
	/// Ignore list of the ShowUI call in progress, so handlers that walk children can pass it on.
	/// </summary>
	private static Transform[] g_currentIgnoreObjects = null;

	/// <summary>
	/// The order matters: the filter button handler delegates to the complex button handler, and
	/// UIWidget comes last as the generic fallback.
	/// </summary>
	private static SetVisibilityHandler[] g_setVisibility =
	{
		SetVisibility_UILabel,
		SetVisibility_UIFilterButton,
		SetVisibility_UIComplexImageButton,
		SetVisibility_UICellularProgressBar,
		SetVisibility_UITargetPanel,
		SetVisibility_UIShipView,
		SetVisibility_UIEquipmentPanel,
		SetVisibility_UIWidget
	};

	public static void ShowUI( bool bShow, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap )
	{
		ShowUI( WindowManager.MainUICamera.transform, bShow, ref hiddenWidgetsMap );
	}

	public static void ShowUI( Transform t, bool bShow, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap )
	{
		ShowUI(t, bShow, ref hiddenWidgetsMap, null);		
	}


	public static void ShowUI( bool bShow, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap, Transform[] ignoreObjects )
	{
		ShowUI(WindowManager.MainUICamera.transform, bShow, ref hiddenWidgetsMap, ignoreObjects );
	}


	/// <summary>
	/// An ignored transform is skipped together with its whole subtree.
	/// </summary>
	public static void ShowUI(Transform t, bool bShow, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap, Transform[] ignoreObjects)
	{
		g_currentIgnoreObjects = ignoreObjects;
		if( ignoreObjects != null && System.Array.IndexOf( ignoreObjects, t ) >= 0 )
			return;

		HiddenWidgetData data = null;
		// On hide, every visited transform gets a fresh record. On show, only transforms with a
		// record are changed, but their children are still visited.
		if( !bShow )
		{
			data = new HiddenWidgetData();
		}
		else if( hiddenWidgetsMap.ContainsKey( t ) )
		{
			data = hiddenWidgetsMap[ t ];
		}

		bool bSkipChildren = false;
		if( data != null )
		{
			BoxCollider boxCollider = t.GetComponent<BoxCollider>();
			if( boxCollider != null )
			{
				if( !bShow )
				{
					data.collisionSize = boxCollider.size;
					boxCollider.size = Vector3.zero;
				}
				else
				{
					// A collider saved with zero size stays as it is.
					if( data.collisionSize != Vector3.zero )
						boxCollider.size = data.collisionSize;
				}
			}

			SphereCollider sphereCollider = t.GetComponent<SphereCollider>();
			if (sphereCollider != null)
			{
				if (!bShow)
				{
					data.sphereCollisionRradius = sphereCollider.radius;
					sphereCollider.radius = 0.0f;
				}
				else
				{
					if (data.sphereCollisionRradius != 0.0f)
						sphereCollider.radius = data.sphereCollisionRradius;
				}
			}


			foreach (SetVisibilityHandler visibilityHandler in g_setVisibility) 
			{
				if (visibilityHandler(t, data, bShow, ref bSkipChildren, ref hiddenWidgetsMap))
				{
					break;
				}

			}

			// Save hide parameters
			if( !bShow )
			{
				// Dictionary.Add throws if the transform is already in the map, so a subtree must
				// be shown again before it is hidden a second time.
				hiddenWidgetsMap.Add( t, data );
			}
			else
			{
				hiddenWidgetsMap.Remove( t );
			}
		}

		if( bSkipChildren )
			return;

		// Children are visited only when no handler has taken over the descent.
		for( int i = 0; i < t.childCount; ++i )
		{
			Transform child = t.GetChild( i );			
			ShowUI( child, bShow, ref hiddenWidgetsMap, ignoreObjects );
		}
	}

	static bool SetVisibility_UILabel(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UILabel lbl = t.GetComponent<UILabel>();
		if (lbl == null)
		{
			return false;
		}
		// The label alpha is saved from color and zeroed through SetColorAlpha.
		if (!bShow)
			data.alpha = lbl.color.a;
		lbl.SetColorAlpha(bShow ? data.alpha : 0.0f);

		return true;
	}

	static bool SetVisibility_UIFilterButton(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UIFilterButton button = t.GetComponent<UIFilterButton>();
		if (button == null)
		{
			return false;
		}
		// Special is cleared on hide and left unchanged on show.
		if (!bShow)
		{
			button.Special = false;
		}
		return SetVisibility_UIComplexImageButton( t, data, bShow, ref bSkipChildren, ref hiddenWidgetsMap );
	}

	static bool SetVisibility_UIComplexImageButton(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UIComplexImageButton button = t.GetComponent<UIComplexImageButton>();
		if (button == null)
		{
			return false;
		}

		if (!bShow)
		{
			// Hiding cancels a pending press on this button and skips its animation.
			if (CustomInputController.PressedButton == button)
			{
				CustomInputController.PressedButton.CancelPressedState();
			}

			button.skipAnimation();
		}

		UIExpiration exp = button.GetComponent<UIExpiration>();
		if (exp != null)
			exp.Active = bShow;

		// Hide all other widgets, except the OldStates map
		Transform[] ignoreObjects = g_currentIgnoreObjects;
		// The button walks its own children so it can leave out its OldStates object;
		// bSkipChildren then stops the generic loop from visiting them a second time.
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.gameObject != button.OldStates)
				ShowUI(child, bShow, ref hiddenWidgetsMap, ignoreObjects);
		}

		bSkipChildren = true;

		return true;
	}


	static bool SetVisibility_UICellularProgressBar(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UICellularProgressBar bar = t.GetComponent<UICellularProgressBar>();
		if (bar == null)
		{
			return false;
		}

		if (!bShow)
			data.alpha = bar.Alpha;

		// The bar's own alpha covers its children, so they are not visited.
		bar.Alpha = bShow ? data.alpha : 0.0f;
		bSkipChildren = true;

		return true;
	}

	static bool SetVisibility_UITargetPanel(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UITargetPanel targetPanel = t.GetComponent<UITargetPanel>();
		if (targetPanel == null)
		{
			return false;
		}
		// Active follows bShow, while the panel's children are still visited by the generic loop.
		targetPanel.Active = bShow;

		if (!bShow)
		{
			targetPanel.SkipAnimation();
		}

		return true;
	}

	static bool SetVisibility_UIShipView(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UIShipView shipView = t.GetComponent<UIShipView>();
		if (shipView == null)
		{
			return false;
		}

		shipView.SetVisible(bShow);

		return true;
	}

	static bool SetVisibility_UIEquipmentPanel(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		UIEquipmentPanel panel = t.GetComponent<UIEquipmentPanel>();
		if (panel == null)
		{
			return false;
		}

		// prevent HW skills animation going when props window is turning on\off

		if (bShow && data.wasVisible)
		{
			// When the panel was recorded as visible, showing turns it back on with its animation
			// skipped and updates it once. Otherwise, a visible panel is recorded as visible and
			// hidden.
			panel.Visible = true;
			panel.SkipAnimation();
			panel.Update();
		}
		else if (panel.Visible)
		{
			data.wasVisible = true;
			panel.Visible = false;
			panel.SkipAnimation();
		}

		return true;
	}

	static bool SetVisibility_UIWidget(Transform t, HiddenWidgetData data, bool bShow, ref bool bSkipChildren, ref Dictionary<Transform, HiddenWidgetData> hiddenWidgetsMap)
	{
		// Generic fallback: saves the widget alpha and sets it through UITools.SetWidgetAlpha.
		UIWidget widget = t.GetComponent<UIWidget>();
		if (widget == null)
		{
			return false;
		}
		if (!bShow)
			data.alpha = widget.alpha;
		UITools.SetWidgetAlpha( widget, bShow ? data.alpha : 0.0f );

		return true;
	}

}
