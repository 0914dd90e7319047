/// <summary>
/// Game clock that stops while paused: time leaves out all paused spans and holds still during a
/// pause, and deltaTime is zero then.
/// </summary>
public class SpaceTime
{
	static bool bPaused = false;
	static float timeBeforePause = 0.0f;
	static float accumulatedTimeDifference = 0.0f;

	public static float time
	{
		get
		{
			return (bPaused ? timeBeforePause: UnityEngine.Time.time) - accumulatedTimeDifference;
		}
	}

	public static float deltaTime
	{
		get
		{
			return bPaused ? 0 : UnityEngine.Time.deltaTime;
		}
	}

	public static bool isPaused
	{
		get
		{
			return bPaused;
		}
		set
		{
			if (value == bPaused) 
				return;

			bPaused = value;
			if (!bPaused)
			{
				// Paused at 10 s and resumed at 13 s adds 3, so time reads 10 right after
				// resuming.
				accumulatedTimeDifference += UnityEngine.Time.time - timeBeforePause;
			}
			else
			{
				timeBeforePause = UnityEngine.Time.time;
			}
		}
	}

	public static float timeScale
	{
		get { return UnityEngine.Time.timeScale; }
	}

	public static float realtimeSinceStartup
	{
		get{ return UnityEngine.Time.realtimeSinceStartup; }
	}
}
