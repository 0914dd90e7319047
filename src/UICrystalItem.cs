/*
 * Shows a crystal icon and label, storing the crystal type as the icon's phase index.
 */
using UnityEngine;

public class UICrystalItem : MonoBehaviour
{
	public enum CrystalTypes
	{
		RED, PURPLE, BLUE
	}

	public UISprite	Icon;
	public UILabel	Label;

	public CrystalTypes CrystalType
	{
		set { this.Icon.Phase = (int)value; }
		get { return (CrystalTypes)this.Icon.Phase; }
	}
}
