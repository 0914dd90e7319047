using System;

/// <summary>
/// Counts a grace period that runs only while a condition holds. start() opens the period and
/// calls onStart; tick(), called every frame, adds the real time passed since the previous tick
/// while canTick holds, and once periodSeconds have been counted the period closes like reset():
/// counting stops and onEnd is called.
/// </summary>
public class GracePeriodTicker
{
	private readonly float periodSeconds;
	private readonly Action onStart;
	private readonly Action onEnd;
	private readonly Func<bool> canTick;

	private bool running;
	private float elapsedSeconds;
	private float lastTickTime;

	public GracePeriodTicker(float periodSeconds, Action onStart, Action onEnd, Func<bool> canTick)
	{
		this.periodSeconds = periodSeconds;
		this.onStart = onStart;
		this.onEnd = onEnd;
		this.canTick = canTick;
	}

	public void start()
	{
		running = true;
		elapsedSeconds = 0;
		lastTickTime = UnityEngine.Time.realtimeSinceStartup;
		onStart();
	}

	public void tick()
	{
		if (!running)
		{
			return;
		}
		float now = UnityEngine.Time.realtimeSinceStartup;
		// Time while the condition fails is skipped, not counted later.
		if (canTick())
		{
			elapsedSeconds += now - lastTickTime;
		}
		lastTickTime = now;
		if (elapsedSeconds >= periodSeconds)
		{
			reset();
		}
	}

	public void reset()
	{
		running = false;
		elapsedSeconds = 0;
		onEnd();
	}
}
