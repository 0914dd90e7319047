/*
 * Moves the galaxy-map camera over the Y=0 plane. Gesture callbacks accumulate a drag delta, and
 * Update either applies it or runs a smoothed fly-to when GalaxyView asks for focus. Either way,
 * the looked-at ground point is clamped to a box interpolated between the near and far area
 * bounds, and then _UpdateDistance sets how far the camera sits back. A tap that never became a
 * drag raycasts and selects a galaxy object. Nothing runs outside galaxy mode.
 */
using UnityEngine;

public class GalaxyCamera : IgnoreTimeScale
{
	Vector2 manualPoint = Vector2.zero;
	public float MovementSpeed = 1000f;
	public float MinMoveLen = 200f;
	public float MinPlanetHorizontalVisibilityDistance = 390.0f;
	public float MinPlanetTopVerticalVisibilityDistance = 410.0f;
	public float MinPlanetBottomVerticalVisibilityDistance = 270.0f;

	public float NearDistance = 3000;
	public float FarDistance = 6000;

	public GalaxyView galaxyView;

	/// <summary>
	/// A plane through the origin with normal up, which is the Y=0 ground plane all target points
	/// are projected onto.
	/// </summary>
	Plane _zeroPlane = new Plane(Vector3.up, 0);

	Vector3 _nearPoint = Vector3.zero;
	Vector3 _farPoint = Vector3.zero;

	Vector2 dragDelta = Vector2.zero;
	Vector2 _accumulatedDelta = Vector2.zero;
	bool isDragStarted = false;

    void Awake()
	{
		// Set in Awake so other components can reach S during their Start.
		S = this;
	}

	void Start()
	{
		if(Gestures.S == null)
		{
			gameObject.AddComponent<Gestures>();
		}

    	// The bounds are read once here, so later moves of NearArea or FarArea are not picked up.
    	_borderNear = NearArea.GetComponent<BoxCollider>().bounds;
		_borderFar = FarArea.GetComponent<BoxCollider>().bounds;

		Gestures.S.Move += GestureMove;
		Gestures.S.Down += GestureDown;
		Gestures.S.Up += GestureUp;

		_UpdateDistance();
	}

	void _UpdateDistance()
	{
		Vector3 newPointAtZero, curCameraPos = transform.position;
		float outSidePoint = 0;
		// _distanceK blends near and far; for example, 0 gives 3000, 0.5 gives 4500 and 1 gives
		// 6000.
		float distanceTo = Mathf.Lerp(NearDistance, FarDistance, _distanceK);

		// режим зуммирования
		if(_distanceSpeed != 0)
		{
			// вычисляем точку ближней или дальней плоскости в зависимости от точки зуммирования
			// используя проекцию на плоскость Y=0
			newPointAtZero = MathEx.Lerp(_distanceK, _nearPoint, _farPoint);
		
		}
		else // если двигаем камеру - то просто берём абсолютную проекцию точки, куда смотрит камера, на плоскость Y=0
		{
			// outSidePoint becomes the distance along the view ray to Y=0, so newPointAtZero is
			// the ground point in the centre of view.
			_zeroPlane.Raycast(new Ray(curCameraPos, transform.forward), out outSidePoint);
			newPointAtZero = curCameraPos + transform.forward * outSidePoint;
		}

		if(distanceTo != outSidePoint || _distanceSpeed > 0)
		{
			// Backs the camera off from that ground point along its view direction, which keeps
			// the orientation and the centred point while setting the distance.
			curCameraPos = newPointAtZero - transform.forward * distanceTo;
			transform.position = curCameraPos;
		}
	}

	/// <summary>
	/// Returns where the view ray meets the ground plane, which is the point the rest of the class
	/// clamps and moves.
	/// </summary>
	public Vector3 _GetTargetPoint()
	{
    	Vector3 result = transform.position;
		float outSidePoint = 0;
		_zeroPlane.Raycast(new Ray(result, transform.forward), out outSidePoint);
		return result + transform.forward * outSidePoint;
	}

	void _SetTargetPoint(Vector3 point)
	{
    	Vector3 result = transform.position;
		float outSidePoint = 0;
		_zeroPlane.Raycast(new Ray(result, transform.forward), out outSidePoint);
		// Shifts the camera by the offset between the given point and its current ground hit,
		// keeping orientation and distance along the ray.
		result = point - transform.forward * outSidePoint;
		transform.position = result;
	}

	/// <summary>
	/// Clamps each axis into [lt, rb] and reports whether anything changed; for example, lt (0,0),
	/// rb (10,10) and point (12,-1) give (10,0) and true.
	/// </summary>
	bool _ConstrainPoint(Vector2 lt, Vector2 rb, ref Vector2 point)
	{
		bool result = false;
		if(point.x < lt.x)
		{
			point.x = lt.x;
			result = true;
		}
		if(point.y < lt.y)
		{
			point.y = lt.y;
			result = true;
		}
		if(point.x > rb.x)
		{
			point.x = rb.x;
			result = true;
		}
		if(point.y > rb.y)
		{
			point.y = rb.y;
			result = true;
		}
		return result;
	}

	void _CameraBounds(out Vector2 lt, out Vector2 rb)
	{
    	Vector2 nearlt = Useful.ToXZ(_borderNear.min);
    	Vector2 nearrb = Useful.ToXZ(_borderNear.max);

    	Vector2 farlt = Useful.ToXZ(_borderFar.min);
    	Vector2 farrb = Useful.ToXZ(_borderFar.max);

		// The allowed box shrinks or grows with zoom by interpolating the near and far collider
		// bounds with the same _distanceK.
		lt = MathEx.Lerp(_distanceK, nearlt, farlt);
		rb = MathEx.Lerp(_distanceK, nearrb, farrb);
	}

	void GestureMove(Vector2 p, Vector2 dp)
	{
		if (!GalaxyView.IsInGalaxyMode() || TutorialController.TutorialMode)
			return;

		if (!UIQuality.IsWindows())
			dp *= UIQuality.GetInvertedMultiplier();

		if(!isDragStarted)
		{
			dragDelta += dp;
		}

    	// Movement must add up to 30 pixels before a drag starts; for example, a total of (20,20)
    	// has sqrMagnitude 800, below 900, so it still counts as a tap.
    	if(dragDelta.sqrMagnitude < 30 * 30)
    	{
    		return;
    	}
		if(!isDragStarted)
		{
	    	isDragStarted = true;
			// Starting a drag cancels any fly-to in progress.
			_movementK = 0;
			_movementSpeed = 0;
		}

		_accumulatedDelta.x += dp.x;
		_accumulatedDelta.y += dp.y;
	}

	void GestureUp(Vector2 p)
	{
		if (!GalaxyView.IsInGalaxyMode())
			return;

    	// A release that ends a drag only clears the flag, so dragging never selects anything.
    	if(isDragStarted)
    	{
    		isDragStarted = false;
    		return;
    	}
    	
		Ray r = GalaxyModeController.GalacticCamera.ScreenPointToRay(p);
		RaycastHit hit;
		if (Physics.Raycast(r, out hit))
		{
			IGalaxyObject go = (IGalaxyObject)Useful.GetComponentInParent(hit.transform.gameObject, typeof(IGalaxyObject));
			if (go != null && galaxyView != null)
			{
				// In tutorial mode only the object whose parent is the current shade object can be
				// picked.
				if (!TutorialController.TutorialMode || hit.transform.parent.gameObject == TutorialController.Instance.CurrentShadeObject)
				{
					if (TutorialController.TutorialMode)
					{
						EventsManager.S.TutorialInterfaceActionDone();
					}

					galaxyView.Select(go, true);
				}
			}
		}
	}

	void GestureDown(Vector2 p)
	{
		if (!GalaxyView.IsInGalaxyMode())
			return;
		dragDelta = Vector2.zero;
		isDragStarted = false;
	}

	void OnDestroy()
	{
		S = null;
		// Unsubscribing keeps the shared Gestures instance from calling into this destroyed
		// component.
		if(Gestures.S != null)
		{
			Gestures.S.Down -= GestureDown;
			Gestures.S.Move -= GestureMove;
			Gestures.S.Up -= GestureUp;
		}
	}

	void Update()
	{
		if (!GalaxyView.IsInGalaxyMode())
			return;

		UpdateRealTimeDelta();

		// Проверяем границы камеры
		Vector2 borderLt, borderRb;
		_CameraBounds(out borderLt, out borderRb);

		if (galaxyView != null && galaxyView.NeedCameraFocus != null)
		{
			// A focus request discards any pending drag input for this frame.
			_accumulatedDelta = Vector2.zero;

			Vector3 p = galaxyView.NeedCameraFocus.Position;
			p.y = 0.0f;

			_moveFrom = Useful.ToXZ(_GetTargetPoint());
			_moveTo = Useful.ToXZ(p);

			// This is the plain distance, not a squared one; targets closer than MinMoveLen do not
			// move the camera but still report completion.
			float sqrLen = (_moveTo - _moveFrom).magnitude;

			if (sqrLen >= MinMoveLen)
			{
				if (galaxyView.AnimatedCameraFocus)
				{
					_movementK = 0;
					// Dividing the speed by the distance makes the trip last distance /
					// MovementSpeed seconds; for example, 2000 units at 1000 moves _movementK from
					// 0 to 1 in 2 seconds.
					_movementSpeed = MovementSpeed / sqrLen;
				}
				else
				{
					_movementK = 0;
					_movementSpeed = 0;

					Vector3 targetPos = Vector3.zero;
					targetPos.x = MathEx.Clamp(_moveTo.x, borderLt.x, borderRb.x);
					targetPos.z = MathEx.Clamp(_moveTo.y, borderLt.y, borderRb.y);

					galaxyView.OnCameraMoveCompleted();

					_SetTargetPoint(targetPos);
				}
			}
			else
			{
                galaxyView.OnCameraMoveCompleted();
			}

			galaxyView.NeedCameraFocus = null;
		}
		
		if (_movementSpeed > 0)
		{
			_movementK += realTimeDelta * _movementSpeed;

			// SmoothStep eases the fly-to in and out, while _movementK itself grows linearly.
			float newK = Mathf.SmoothStep(0, 1, _movementK);
			Vector2 p = MathEx.Lerp(newK, _moveFrom, _moveTo);

			Vector3 targetPos = Vector3.zero;
			targetPos.x = MathEx.Clamp(p.x, borderLt.x, borderRb.x);
			targetPos.z = MathEx.Clamp(p.y, borderLt.y, borderRb.y);
		
			_SetTargetPoint(targetPos);

			if (_movementK >= 1)
			{
				_movementSpeed = 0;
				galaxyView.OnCameraMoveCompleted();
			}
		}
		else
		{
			// Обычное перемещение камеры перетаскиванием
			Vector3 curPoint = _GetTargetPoint();
			// Subtracting moves the ground point against the drag, so the map follows the finger.
			curPoint.x -= _accumulatedDelta.x;
			curPoint.z -= _accumulatedDelta.y;

			Vector2 curPointXZ = Useful.ToXZ(curPoint);
			// Only the clamped point is used; the bool result is ignored.
			_ConstrainPoint(borderLt, borderRb, ref curPointXZ);
			curPoint.x = curPointXZ.x;
			curPoint.z = curPointXZ.y;

			_SetTargetPoint(curPoint);
			_accumulatedDelta = Vector2.zero;
		}
		_UpdateDistance ();
	}

	public bool IsObjectVisible(IGalaxyObject obj)
	{
		Vector3 objPoint = obj.Position;
		objPoint.y = 0;

		Vector2 cameraPoint = Useful.ToXZ(_GetTargetPoint());
		Vector2 objXZ = Useful.ToXZ(objPoint);

		float dx = objXZ.x - cameraPoint.x;
		float dy = objXZ.y - cameraPoint.y;


		// The visible window is asymmetric: 270 below the centred point, 410 above and 390
		// sideways; for example, dy = -300 is hidden while dy = +300 is visible.
		float minVerticalDistance = dy < 0 ? MinPlanetBottomVerticalVisibilityDistance : MinPlanetTopVerticalVisibilityDistance;

		return Mathf.Abs(dx) < MinPlanetHorizontalVisibilityDistance && Mathf.Abs(dy) < minVerticalDistance;
	}


	/// <summary>
	// распределям элементы View по расстоянию от камеры
	/// </summary>
	void LateUpdate()
	{
		if (!GalaxyView.IsInGalaxyMode())
			return;

		//Ordering labels and view's objects in scene by distance
		GalaxyModeController.UpdateLabels();
	}

	public GameObject NearArea;
	public GameObject FarArea;

	Bounds _borderNear;
	Bounds _borderFar;

	public float DistanceK{get { return _distanceK; }}

	Vector2 _moveFrom = Vector2.zero;
	Vector2 _moveTo = Vector2.zero;
	/// <summary>
	/// Fly-to progress in real time: 0 at the start and 1 or more when the fly-to is done.
	/// </summary>
	float _movementK = 0;
	float _movementSpeed = 0;

	float _distanceK = 0;
	float _distanceSpeed = 0;

	public static GalaxyCamera S { get; private set; }
}
