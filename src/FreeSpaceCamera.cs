/*
 * A camera that follows the player's transform from Distance back along its own forward direction.
 * While the game is paused, a drag past a threshold switches to manual panning. On unpause it
 * glides back to the follow position, moving faster the farther it has left to go. Start needs
 * PlayerContext.S and its FreeSpacePlayer, hooks up the gesture and unpause events, and OnDestroy
 * unhooks them.
 */
using UnityEngine;

internal class FreeSpaceCamera : MonoBehaviour
{
	public float Distance;
	public float SpeedK;
	public float MaxSpeed;
	
	public float DragThreshold;
	public float DragSpeed;
	
	public Transform TargetTransform;
	
	public static FreeSpaceCamera S { get; private set; }

	private void Start()
	{
		S = this;
		this.forward = transform.forward;
		this.TargetTransform = PlayerContext.S.FreeSpacePlayer.transform;

		Gestures.S.Up += GestureUp;
		Gestures.S.Down += GestureDown;
		Gestures.S.Move += GestureMove;
		PlayerContext.S.Unpaused += Unpaused;
	}

	/// <summary>
	/// Records how far the manual point is from the follow position, and LateUpdate spends that
	/// distance gliding back.
	/// </summary>
	private void Unpaused()
	{
		if (isManual)
		{
			isManual = false;

			Vector2 destination = Useful.ToGamePlane(TargetTransform.position - forward * Distance);
			distToTarget = (destination - manualPoint).magnitude;
		}
	}

	private void GestureUp(Vector2 p)
	{
		if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
			return;
	}

	private void GestureDown(Vector2 p)
	{
		if (!PlayerContext.S.IsPaused)
			return;
		
		if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
			return;
		this.downPoint = p;
	}

	Vector2 downPoint;
	Vector2 manualPoint;

	private void GestureMove(Vector2 p, Vector2 dp)
	{
		if (!PlayerContext.S.IsPaused)
			return;
		
		if (WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress)
			return;
		// Manual panning starts only when no glide is in progress and the pointer has moved past
		// the platform-scaled threshold. The comparison uses squared lengths.
		if(!isManual && distToTarget == 0)
		{
			float thresh = UITools.PlatformScale(this.DragThreshold);
			if ((p - this.downPoint).sqrMagnitude > thresh*thresh)
			{
				isManual = true;
				manualPoint = Useful.ToGamePlane(transform.position);
			}
		}

		if(isManual)
		{
			// The pan is scaled by Distance, so a farther camera moves more for the same drag.
			manualPoint -= dp*Distance*DragSpeed;
		}
	}

	float distToTarget = 0;
	bool isManual = false;
	private Vector3 forward;

	private void LateUpdate()
	{
		float y = -Distance * forward.y;
		if(isManual)
		{
			transform.position = new Vector3(manualPoint.x, y, manualPoint.y);
		}
		else if(distToTarget == 0)
		{
			transform.position = TargetTransform.position - forward * Distance;
		}
		else
		{
			Vector2 cam= Useful.ToGamePlane(transform.position);
			Vector2 destination = Useful.ToGamePlane(TargetTransform.position - forward * Distance);

			Vector2 thisFrame;
			// Speed is sqrt(remaining distance) times SpeedK, capped at MaxSpeed. With 100 left
			// and SpeedK 2, that is 20 units per second times deltaTime, and once a step covers
			// the rest the camera snaps into place.
			float toMove = Mathf.Min(Mathf.Sqrt(distToTarget)*this.SpeedK, this.MaxSpeed)*SpaceTime.deltaTime;
			if(toMove >= distToTarget)
			{
				distToTarget = 0;
				thisFrame = destination;
			}
			else
			{
				distToTarget -= toMove;
				// Keeps the camera the remaining distance back from the follow position, along the
				// line toward where it is now. The follow position moves with the target, so the
				// glide tracks a moving player.
				thisFrame = destination + (cam - destination).normalized*distToTarget;
			}

			transform.position = new Vector3(thisFrame.x, y, thisFrame.y);
		}

		// Runs after the camera has moved, so in-game UI positions match this frame.
		UIIngameObjectsController.UpdateAllPositions();
	}

	private void OnDestroy()
	{
		if (PlayerContext.S != null)
		{
			Gestures.S.Up -= GestureUp;
			Gestures.S.Down -= GestureDown;
			Gestures.S.Move -= GestureMove;
			PlayerContext.S.Unpaused -= Unpaused;
		}
		S = null;
	}
}
