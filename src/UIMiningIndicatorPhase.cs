/*
 * One mining phase: its icon, plus a background whose Phase value marks it active or normal.
 */
using UnityEngine;

public class UIMiningIndicatorPhase : MonoBehaviour
{
	public UISprite Background;
	public UISprite PhaseIcon;
	
	/// <summary>
	/// The values map to Background.Phase: NORMAL is 0 and ACTIVE is 1.
	/// </summary>
	private enum BackgroundPhase
	{
		NORMAL,
		ACTIVE
	}
	
	private bool bVisible = true;
	
	public string Icon
	{
		get
		{
			return PhaseIcon.spriteName;
		}
		set
		{
			PhaseIcon.spriteName = value;
		}
	}
	
	public bool Active
	{
		get
		{
			return Background.Phase == (int)BackgroundPhase.ACTIVE;
		}
		set
		{
			Background.Phase = value ? (int)BackgroundPhase.ACTIVE : (int)BackgroundPhase.NORMAL;
		}
	}
	
	public bool Visible
	{
		get
		{
			return bVisible;
		}
		set
		{
			// The alphas are written only when the value changes, so repeated sets do nothing.
			if(bVisible != value) //different logic value
			{
				bVisible = value;
				Background.alpha = bVisible ? 1 : 0;
				PhaseIcon.alpha = bVisible ? 1 : 0;
			}
		}
	}
}
