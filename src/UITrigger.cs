/*
 * Passes a click message on to the onClick delegate when one is assigned.
 */
using UnityEngine;

public class UITrigger : MonoBehaviour
{
	public delegate void ClickDelegate();
	public ClickDelegate onClick;

	public void OnClick()
	{
		if( onClick != null )
			onClick();
	}
}
