using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of an equipment or ship description: icon, name and value, or a text block. The value is
/// coloured by its type (better, worse, changed) with the colour of that type in ValueColors.
/// </summary>
public class UIEquipmentFeature : MonoBehaviour
{
	/// <summary>
	/// Indexes ValueColors.
	/// </summary>
	public enum FeatureValueType
	{
		DEFAULT = 0,
		GOOD = 1,
		BAD = 2,
		INCREASED = 3,
		DECREASED = 4
	}

	public UISprite TypeIcon;
	public UILabel NameLabel;
	public UILabel ValueLabel;
	public UILabel TextBlock;
	public Color[] ValueColors = new Color[0];

	private FeatureValueType valueType = FeatureValueType.DEFAULT;
	private bool bVisible = true;
	private Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = null;

	private Transform _transform;
	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
				_transform = transform;
			return _transform;
		}
	}

	public string Name
	{
		get { return (NameLabel != null) ? NameLabel.text : string.Empty; }
		set
		{
			if (NameLabel != null)
				NameLabel.text = (value != null) ? value : string.Empty;
		}
	}

	public string Value
	{
		get { return (ValueLabel != null) ? ValueLabel.text : string.Empty; }
		set
		{
			if (ValueLabel != null)
				ValueLabel.text = (value != null) ? value : string.Empty;
		}
	}

	public FeatureValueType ValueType
	{
		get { return valueType; }
		set
		{
			valueType = value;
			// A type without a colour in ValueColors keeps the label's current colour.
			if (ValueLabel != null && (int)value < ValueColors.Length)
				ValueLabel.color = ValueColors[(int)value];
		}
	}

	public bool Visible
	{
		get { return bVisible; }
		set
		{
			if (bVisible != value)
			{
				bVisible = value;
				if (!bVisible && hiddenWidgetsMap == null)
					hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(4);
				UIVisibility.ShowUI(cachedTransform, bVisible, ref hiddenWidgetsMap);
				if (bVisible)
					hiddenWidgetsMap.Clear();
			}
		}
	}
}
