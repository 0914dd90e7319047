/*
 * Pairs an event launch info with a settable flag saying whether it can launch.
 */
using UnityEngine;


public class OwnedEventWithStatus
{
	public OwnedEventWithStatus(GameEventLaunchInfo evnt)
	{
		Event = evnt;
	}

	public GameEventLaunchInfo Event
	{
		get;
		private set;
	}
	
	public bool CanBeLaunched
	{
		get;
		set;
	}
}
