/*
 * Resizes a UI object once by UIQuality.ScaleMutator and then removes itself. Tracked-task buttons
 * and lists are changed in Awake, while clipped panels and other objects are deferred by setting
 * _needMutation and changed on the first Update. After a change, _markedForDeletion is set and the
 * next Update destroys the component. If Awake requested no change, the first Update marks it and
 * the second destroys it without changing anything.
 */
using UnityEngine;

public class ScaleMutator : MonoBehaviour
{
	private bool _markedForDeletion = false;
	private bool _needMutation = false;
	
	private void Update()
	{
		if(!_needMutation && !_markedForDeletion)
		{
			_markedForDeletion = true;
		}
		else if(_needMutation && !_markedForDeletion)
		{
			mutate();
		}
		else
		{
			Destroy(this);
		}
	}
	
	private void Awake()
	{
		// Nothing happens here unless UIQuality requests mutation; Update then only marks and
		// removes the component.
		if(UIQuality.IsNeedMutation)
		{
			mutate();
		}	
	}
	
	private void mutate()
	{
		UIPanel panel = (UIPanel)GetComponent(typeof(UIPanel));
		UIAnchor anchor = (UIAnchor)GetComponent(typeof(UIAnchor));
		UITrackedTaskButton trackedTaskButton = (UITrackedTaskButton)GetComponent(typeof(UITrackedTaskButton));
		UITrackedTasksVirtualList virtualList = (UITrackedTasksVirtualList)GetComponent(typeof(UITrackedTasksVirtualList));

		if(trackedTaskButton != null)
		{
			mutateTrackedTaskButton(trackedTaskButton);
		}
		else if(virtualList != null)
		{
			mutateTrackedTasksVirtualList(virtualList);
		}
		else if(panel != null && panel.clipping != UIDrawCall.Clipping.None && _needMutation)
		{
			// Clipped panels reach here only on the deferred call from Update, when _needMutation
			// is already true.
			mutatePanel(panel);
		}
		else if(panel != null && panel.clipping != UIDrawCall.Clipping.None)
		{
			// On the first pass a clipped panel or a plain object only sets _needMutation; Update
			// calls mutate again, which then takes the panel branch or the default branch.
			_needMutation = true;
			return;
		}
		else if(!_needMutation)
		{
			_needMutation = true;
			return;
		}
		else
		{
			mutateDefaultAndAnchor(anchor);
		}
		// Once a change is applied, the next Update destroys this component instead of mutating
		// again.
		_markedForDeletion = true;
	}
	
	private void mutateTrackedTaskButton(UITrackedTaskButton button)
	{
		CustomBoxCollider collider = (CustomBoxCollider)GetComponent(typeof(CustomBoxCollider));

		for(int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);

			UITools.SetScaleXY(child, UIQuality.ScaleMutator, UIQuality.ScaleMutator);
		}

		if(collider != null)
		{
			Vector3 center = collider.center;
			Vector3 size = collider.size;

			// The collider grows on both axes, and its center moves by half the x growth so the
			// left edge stays put: size.x 100 with factor 1.2 becomes 120, offset 10, and the left
			// edge stays at center minus 50.
			size.x *= UIQuality.ScaleMutator;
			size.y *= UIQuality.ScaleMutator;

			float offset = (size.x - collider.size.x) * 0.5f;
			center.x += offset;

			collider.center = center;
			collider.size   = size;
		}
	}

	private void mutateTrackedTasksVirtualList(UITrackedTasksVirtualList virtualList)
	{
		UIPanel panel = (UIPanel)GetComponent(typeof(UIPanel));

		if(panel != null)
		{	
			float offsetY = 0f;
			float offsetX = 0f;

			if(panel.clipping != UIDrawCall.Clipping.None)
			{
				Vector4 clipRange = panel.clipRange;
				// Clip x, y and height scale by ReverseScaleMutator while width scales by
				// ScaleMutator; offsetY and offsetX are half the change in height and width, old
				// minus new.
				clipRange.x *= UIQuality.ReverseScaleMutator;
				clipRange.y *= UIQuality.ReverseScaleMutator;
				clipRange.z *= UIQuality.ScaleMutator;
				clipRange.w *= UIQuality.ReverseScaleMutator;
				offsetY = (panel.clipRange.w - clipRange.w) * 0.5f;
				offsetX = (panel.clipRange.z - clipRange.z) * 0.5f;
				panel.clipRange = clipRange;
			}
		
			Vector3 localPos = transform.localPosition;

			// The list moves down by offsetY; the scroll indicators move sideways by offsetX and
			// down by offsetY.
			localPos.y -= offsetY;
			transform.localPosition = localPos;

			GameObject scrollIndicators = virtualList.ScrollIndicators;
			if(scrollIndicators != null)
			{
				localPos = scrollIndicators.transform.localPosition;
				localPos.x += offsetX;
				localPos.y -= offsetY;
				scrollIndicators.transform.localPosition = localPos;

				UIComplexImageButton[] buttons = scrollIndicators.GetComponentsInChildren<UIComplexImageButton>();
				if(buttons.Length > 1)
				{
					// The second indicator button gets 2 * offsetY added, cancelling the
					// indicators' downward shift and moving it up by offsetY instead.
					UIComplexImageButton upButton = buttons[1];
					if(upButton != null)
					{
						localPos = upButton.transform.localPosition;
						localPos.y += 2 * offsetY;
						upButton.transform.localPosition = localPos;
					}
				}
			}
		}
	}

	private void mutatePanel(UIPanel panel)
	{
		for(int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);

			UITools.SetScaleXY(child, UIQuality.ScaleMutator, UIQuality.ScaleMutator);
		}

		// The panel's position is scaled along with its children, and all four clip-range
		// components get the same factor.
		Vector3 localPos = transform.localPosition;
		localPos.y *= UIQuality.ScaleMutator;
		localPos.x *= UIQuality.ScaleMutator;
		transform.localPosition = localPos;

		if(panel.clipping != UIDrawCall.Clipping.None )
		{
			Vector4 clipRange = panel.clipRange;
			clipRange.x *= UIQuality.ScaleMutator;
			clipRange.y *= UIQuality.ScaleMutator;
			clipRange.z *= UIQuality.ScaleMutator;
			clipRange.w *= UIQuality.ScaleMutator;
			panel.clipRange = clipRange;
		}
	}
	
	private void mutateDefaultAndAnchor(UIAnchor anchor)
	{
		UITools.SetScaleXY(transform, UIQuality.ScaleMutator, UIQuality.ScaleMutator);
		// Only unanchored objects have their local position scaled; an anchored object's position
		// is left as is.
		if(anchor == null)
		{
			Vector3 localPos = transform.localPosition;
			localPos.y *= UIQuality.ScaleMutator;
			localPos.x *= UIQuality.ScaleMutator;
			transform.localPosition = localPos;
		}
	}
}
