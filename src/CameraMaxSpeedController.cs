/*
 * As a component, it sets the action-screen camera's max speed each frame to the current value
 * clamped to MinSpeed..MaxSpeed plus Acceleration times delta time, then calls OnStopAcceleration
 * and removes itself once the bound in the acceleration's direction is reached or Timeout seconds
 * pass.
 */
using System;
using UnityEngine;

public class CameraMaxSpeedController : MonoBehaviour
{
	private DateTime _startTime;

	public float Acceleration;

	public float MinSpeed;

	public float MaxSpeed = 10000f;

	public int Timeout = 10;

	public Action OnStopAcceleration;

	public bool IsTimeout
	{
		get
		{
			// Counts wall-clock seconds from Start, unlike the speed step, which uses
			// SpaceTime.deltaTime.
			return DateTime.Now - _startTime > TimeSpan.FromSeconds((double)Timeout);
		}
	}

	private void Start()
	{
		_startTime = DateTime.Now;
	}

	private void Update()
	{
		ActionScreenCamera.S.OnTargetSwitchScaledSpeed(0f, Mathf.Clamp(ActionScreenCamera.S.ActualMaxSpeed, MinSpeed, MaxSpeed) + SpaceTime.deltaTime * Acceleration);
		// Zero acceleration passes both direction checks, so it stops at either bound.
		if (IsTimeout || (Acceleration <= 0f && ActionScreenCamera.S.ActualMaxSpeed <= MinSpeed) || (Acceleration >= 0f && ActionScreenCamera.S.ActualMaxSpeed >= MaxSpeed))
		{
			if (OnStopAcceleration != null)
			{
				try
				{
					OnStopAcceleration();
				}
				catch (Exception e)
				{
					// Callback errors are only logged, so the component is still destroyed.
					Log.PrintError(e);
				}
			}
			UnityEngine.Object.Destroy(this);
		}
	}
}
