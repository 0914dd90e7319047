using UnityEngine;

/// <summary>
/// Check box: a click checks it and the next click unchecks it again.
/// </summary>
[AddComponentMenu("NGUI/Custom/Checkbox Button")]
[ExecuteInEditMode]
public class UICheckboxButton : UICheckedImageButton
{
	public override void Awake()
	{
		base.Awake();
		AllowDeselection = true;
	}
}
