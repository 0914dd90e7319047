/*
 * One award row. Points writes a number into its label, and Visible shows or hides the icon,
 * crystals icon and label together.
 */
using UnityEngine;

public class PVPActionItem : MonoBehaviour
{
	public UISprite Icon;
    public UISprite CrystalsIcon;
	public UILabel PointsLabel;

	private bool bVisible = true;
	
	public int Points
	{
		set { PointsLabel.text = value.ToString(); }
	}

	public bool Visible
	{
		set
		{
			bVisible = value;
			Icon.Visible = bVisible;
            CrystalsIcon.Visible = bVisible;
            PointsLabel.Visible = bVisible;
		} 
		get { return bVisible; }
	}
}
