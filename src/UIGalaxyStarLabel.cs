/*
 * Wraps a star's text label: Visible sets its alpha, Value reads and writes its text, and State
 * maps the label's integer Phase to the named States.
 */
using UnityEngine;

public class UIGalaxyStarLabel : MonoBehaviour
{
	public UILabel Label;

	Transform _transform = null;

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	public bool Visible
	{
		set { Label.alpha = value ? 1.0f : 0.0f; }
	}

	/// <summary>
	/// The cast is unchecked, so a Phase outside 0 to 4 gives a States value with no name.
	/// </summary>
	public UIGalaxyStarLabel.States State
	{
		get { return (UIGalaxyStarLabel.States)Label.Phase; }
		set { Label.Phase = (int)value; }
	}

	public string Value
	{
		get { return Label.text; }
		set { Label.text = value; }
	}

	public enum States
	{
		GREEN = 0,
		VIOLET = 1,
		BROWN = 2,
		RED = 3,
		PURPLE = 4
	}
}
