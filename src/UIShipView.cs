/*
 * Shows one ship model through its own camera and lets the user spin it around the vertical axis.
 * updateModel picks a prefab name from the current screen mode. SetShip builds the model under a
 * centring holder, sizes it from the view's sphere collider and a bounds limit, and swaps it in as
 * currentModel. Update then turns currentModel each frame, either by the decaying force a quick
 * fling leaves behind or, after an idle delay, by a slow constant spin. GestureDown, GestureMove
 * and GestureUp share _timeRotateStart as the "press in progress" marker, and Pause and Resume
 * shift the frame-time base.
 */
using System;
using UnityEngine;

public class UIShipView : MonoBehaviour
{
	private enum ViewState
	{
		Normal,
		Showing,
		Hiding
	}

	/// <summary>
	/// Real time of the current press. Any negative value means no press is active; auto-rotation
	/// runs only then, and GestureMove and GestureUp do nothing.
	/// </summary>
	private float _timeRotateStart = -1f;
	private Vector2 _startRotatePos = new Vector2(0.0f, 0.0f);
	private Vector2 _prevRotatePos = new Vector2(0.0f, 0.0f);
	/// <summary>
	/// Real time of the previous Update, used to get the per-frame delta. Resume moves it back so
	/// the first delta after a pause matches the one stored by Pause.
	/// </summary>
	private float _prevRotateTime = 0f;
	public float HorizontalAngle = 130;
	public float AutoRotateRPM = 5f;
	public float MaxRotateRPM = 300f;
	public float VerticalAngle = -30f;
	public float MinForceThreshold = 30f;
	public float BigForceScale = 5f;
	public float SmallForceScale = 2f;
	public float DeltaRotateScale = 45f;
	public float Screen2ForceK = 1f;
	public float AutorotateDelay = 2.0f;
	public bool autoRotation = true;
	/// <summary>
	/// Time elapsed since the last Update at the moment Pause was called.
	/// </summary>
	float deltaBeforePause;

	GameObject currentModel;
	GameObject nextModel;
	bool m_bRotate;
	ViewState _viewState = ViewState.Normal;
	float m_rotateForce;
	/// <summary>
	/// Per-second change added to m_rotateForce, with the opposite sign to the fling, so the spin
	/// slows down.
	/// </summary>
	float m_deltaRotate;
	/// <summary>
	/// Seconds left before auto-rotation starts again; reset to AutorotateDelay whenever a press is
	/// released or a fling stops.
	/// </summary>
	float _autorotateDelayTimer;
	public Camera ViewCamera;
	/// <summary>
	/// Converts gesture pixel deltas into degrees: 1 on Windows, otherwise the inverted quality
	/// multiplier.
	/// </summary>
	float PIXEL_SCALE;
	/// <summary>
	/// With AutoRotateRPM 5 the auto spin is 5 × 6 = 30 degrees per second, and MaxRotateRPM 300
	/// limits a fling to 1800 degrees per second.
	/// </summary>
	const float RPM_2_ANGLE = 6f; //360.0f / 60.0f;

	private bool isEnabled = true;

	private bool isVisible = true;

	public bool Enabled
	{
		set
		{
			// Clearing _timeRotateStart as well means a press that began earlier stops turning the
			// model at once.
			isEnabled = value;
			_timeRotateStart = -1f;
		}
	}

	void Start()
	{
		PIXEL_SCALE = UIQuality.IsWindows() ? 1f : UIQuality.GetInvertedMultiplier();
		// Only a value of exactly 30 is flipped to -30; every other angle is kept.
		if (VerticalAngle == 30)
			VerticalAngle = -30;
		autoRotation = true;
		// Seeding the time base here keeps the first Update delta to one frame instead of the time
		// since startup.
		_prevRotateTime = SpaceTime.realtimeSinceStartup;
		_autorotateDelayTimer = AutorotateDelay;
		transform.localRotation = Quaternion.Euler (VerticalAngle, 0, 0); //we need this just to drive gestures, when model is Null
		return;
	}

	/// <summary>
	/// Picks the ship to show: the PvP opponent's ship, then the hangar ship, then the player's own
	/// ship. With no player context, or in the main menu (no free-space controller), the view falls
	/// back to the default ship.
	/// </summary>
	public void updateModel()
	{
		if (PlayerContext.S == null || FreeSpaceModeController.Instance == null)
		{
			SetShip(null, false);
			return;
		}
		string prefab = null;
		// The PvP test runs first, so a PvP info screen wins when the hangar test would also be
		// true.
		if (IsPVPPlayerInfoMode)
		{
			prefab = FittingModeControler.Instance.PVPData.Ship.GraphicsModel;
		}	
		else if (IsHangarMode)
		{
			// With no current hangar ship, prefab stays null and SetShip loads the default
			// battleship.
			if (FittingModeControler.Instance.CurrentHangarShip != null)
				prefab = FittingModeControler.Instance.CurrentHangarShip.GraphicsModel;
		}
		else if (PlayerContext.S != null && PlayerContext.S.Ship != null)
		{
			prefab = PlayerContext.S.Ship.GraphicsModel;
		}
		SetShip (prefab, false);
	}

	// функцию нужно вызывать при переключении окна
	public void SetVisible(bool v)
	{
		// показ/скрытие ShipView только в одном окне одновременно
		if (FittingModeControler.Instance != null && !WindowManager.IsOnTop<FittingModeControler> ())
				v = false;
		
		// Only a real change toggles the camera and cancels a press; repeated calls with the same
		// value do nothing.
		if (isVisible != v)
		{
			isVisible = v;
			ViewCamera.enabled = isVisible;
			_timeRotateStart = -1f;
		}
	}

	public void SetShip(string prefabName, bool animated)
	{
		Log.Debug (Log.Subsystems.Interface, "UIShipView.SetShip - name = " + prefabName);
		if(_viewState != ViewState.Normal)
			EndChanging();

		// The new holder takes over the shown model's rotation, so the viewing angle survives a
		// ship swap; with no model it starts at HorizontalAngle about Y.
		Quaternion initialRotation = Quaternion.Euler (0, HorizontalAngle, 0);
		if (currentModel != null)
			initialRotation = currentModel.transform.localRotation;

		// After EndChanging, nextModel still refers to the shown holder, so this destroys the
		// current model; its rotation has already been captured above.
		if (nextModel != null)
			Destroy(nextModel);
		nextModel = null;

		GameObject ship = null;

		//load new ship
		if (FreeSpaceModeController.Instance == null) // in main menu HangarTest used
		{
			// In the main menu prefabName is ignored and HangarTest's prefab is used.
			ship = GameObject.Instantiate(HangarTest.Instance.ShipPrefab) as GameObject;
		}
		else
		{
			if (prefabName != null)
			{
				ShipSlotInventory slots = null;
				if (IsHangarMode)
				{
					// Hangar ships are built without a slot inventory.
					slots = null;
				}
				else if (IsPVPPlayerInfoMode)
				{
					slots = FittingModeControler.Instance.PVPData.ShipSlots;
				}
				else
				{
					slots = PlayerContext.S.ShipSlots;
				}
				
				ship = VisualFactory.createShip(prefabName, slots, VisualFactory.CreateMode.UI, false);
			}
			else
			{
				GameObject loadedShip;
				loadedShip = Resources.Load("Prefabs/Visual/SpaceShip/Predator/Ship_Battleship", typeof(GameObject)) as GameObject;
				ship = GameObject.Instantiate(loadedShip) as GameObject;
			}
		}
		Useful.SetLayerRecursively(ship, 17); // camera only render one layer, see in inspector

		// ship model scaling, it is varying in catalog
		float scale = 1f;
		// Searched on this view before the new ship is parented, so the new ship's own colliders
		// are not found here. The scale is radius / ShipModelScale, e.g. 26 / 2 = 13.
		SphereCollider defaultCollider = GetComponentInChildren<SphereCollider> ();
		MeshRenderer ren = ship.GetComponentInChildren<MeshRenderer> ();
		if (ren != null)
		{
			float modelScale = FittingModeControler.Instance != null ? FittingModeControler.Instance.ShipModelScale : HangarTest.ShipModelScale;
			scale = defaultCollider.radius / modelScale; // for default ship ~ 13
		}
		nextModel = new GameObject("ShipHolder"); // helper transform for centering
		nextModel.layer = 10;
		Transform modelTransform = ship.transform;
		Transform holderTransform = nextModel.transform;

		modelTransform.parent = holderTransform;
		modelTransform.localPosition = Vector3.zero;
		modelTransform.localScale = new Vector3(scale, scale, scale);
		modelTransform.localRotation = Quaternion.identity;
		if (ren != null)
			modelTransform.localPosition = -(ren.bounds.center - modelTransform.position);

		holderTransform.parent = transform;
		holderTransform.localPosition = Vector3.zero;
		holderTransform.localScale = Vector3.one;
		holderTransform.localRotation = initialRotation;

		StartChanging(animated);
		EndChanging();

		bShipModelSet = true;
		
		// Runs last so any shrink multiplies the scale already set.
		TransformScaleByBounds(ship);
	}

	/// <summary>
	/// Shrinks oversized meshes: when the largest mesh-bounds side exceeds _masterBoundsThreshold
	/// (17), the mesh's parent is scaled by 17 / max and raised by half the height lost. A mesh 34
	/// tall gives ratio 0.5 and deltaY (34 − 17) / 2 = 8.5; meshes up to 17 are left alone.
	/// </summary>
	private void TransformScaleByBounds(GameObject model)
	{
		var smr = model.GetComponentInChildren<MeshFilter> ();
		if(smr != null)
		{
			float max = 0;
			Bounds b = smr.mesh.bounds;
			if(b.size.x > max)
				max = b.size.x;
			if(b.size.y > max)
				max = b.size.y;
			if(b.size.z > max)
				max = b.size.z;
			
			if(max > _masterBoundsThreshold)
			{
				float normalizedRatio = _masterBoundsThreshold / max;
				float deltaY = (b.size.y - b.size.y * normalizedRatio) / 2;
				
				var scale = smr.gameObject.transform.parent.localScale;
				var position = smr.gameObject.transform.parent.localPosition;
				scale.x *= normalizedRatio;
				scale.y *= normalizedRatio;
				scale.z *= normalizedRatio;
				position.y += deltaY;
				smr.gameObject.transform.parent.localScale = scale;
				smr.gameObject.transform.parent.localPosition = position;
			}
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance is hangar mode.
	/// </summary>
	/// <value><c>true</c> if this instance is hangar mode; otherwise, <c>false</c>.</value>
	private bool IsHangarMode
	{
		get
		{
			return FreeSpaceModeController.Instance == null || (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.HANGAR);
		}
	}

	private bool IsPVPPlayerInfoMode
	{
		get
		{
			// Also true whenever FreeSpaceModeController is absent; updateModel and SetShip read it
			// only while the controller exists.
			return FreeSpaceModeController.Instance == null || ( WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.PVPData != null);
		}
	}
	
	private void StartChanging(bool animated)
	{
		// Stops any fling in progress.
		m_bRotate = false;
		m_rotateForce = 0f;

	}
	void EndChanging()
	{
		_viewState = ViewState.Normal;
		GameObject prevModel = currentModel;
		currentModel = nextModel;
		if(prevModel != null)
			Destroy(prevModel);
	}

	void OnDestroy()
	{
		if (Gestures.S != null)
		{
			Gestures.S.Up -= GestureUp;
			Gestures.S.Down -= GestureDown;
			Gestures.S.Move -= GestureMove;
		}
	}

	static private float _masterBoundsThreshold = 17;
	
	void Update()
	{
		// Nothing rotates until SetShip has run at least once.
		if (!bShipModelSet) 
			return;
		
		//--- check device rotate time ---
		float realtimeSinceStartup = SpaceTime.realtimeSinceStartup;
		// The delta is taken and the time base advanced before the state check, so skipped frames
		// do not build up into one large step later.
		var delta = realtimeSinceStartup -_prevRotateTime;

		_prevRotateTime = realtimeSinceStartup;
		if (_viewState != ViewState.Normal)
			return;
		if (m_bRotate)
		{
			// Limits the per-frame angle to MaxRotateRPM × 6 × delta while keeping the sign: at
			// 300 RPM and 0.02 s that is 36 degrees.
			m_rotateForce = Math.Sign(m_rotateForce) * Math.Min(Math.Abs(m_rotateForce), MaxRotateRPM * RPM_2_ANGLE * delta);
			currentModel.transform.Rotate(Vector3.up, m_rotateForce);
			m_rotateForce += m_deltaRotate * delta;
			// The fling ends once the slowdown has pushed the force to zero or past it. Example:
			// force 5 and m_deltaRotate -45 at 0.02 s per frame lose 0.9 per frame, reaching -0.4
			// after six frames.
			if ((m_deltaRotate > 0 && m_rotateForce > 0f) || (m_deltaRotate < 0 && m_rotateForce < 0) || m_deltaRotate == 0 || m_rotateForce == 0)
			{
				m_rotateForce = 0;
				m_bRotate = false;
				_autorotateDelayTimer = AutorotateDelay;
			}
		}
		else if (autoRotation && _timeRotateStart < 0)
		{
			if (_autorotateDelayTimer > 0)
			{
				_autorotateDelayTimer -= delta;
			}
			else
			{
				currentModel.transform.Rotate(Vector3.up, AutoRotateRPM * RPM_2_ANGLE * delta);
			}
		}
	}

	public void Pause()
	{
		deltaBeforePause = SpaceTime.realtimeSinceStartup - _prevRotateTime;
		StartChanging(false);
		_timeRotateStart = -1f;
		autoRotation = false;
	}

	public void Resume()
	{
		autoRotation = true;
		_prevRotateTime = SpaceTime.realtimeSinceStartup - deltaBeforePause;
	}

	/// <summary>
	/// Small flings (below MinForceThreshold) start at force × SmallForceScale degrees per frame,
	/// larger ones at a fixed ±BigForceScale: with the defaults, force 10 gives 20 and force 50
	/// gives 5.
	/// </summary>
	private void addRotateForce(float force)
	{
		m_bRotate = true;
		if (Math.Abs(force) < MinForceThreshold)
			m_rotateForce = force * SmallForceScale;
		else
			m_rotateForce = Math.Sign(force) * BigForceScale;
		m_deltaRotate = Math.Sign(-force) * DeltaRotateScale;
	}
	
	public void GestureUp(Vector2 p)
	{
		if (_timeRotateStart < 0)
			return;
		
		var delta = SpaceTime.realtimeSinceStartup - _timeRotateStart;
		// Only presses shorter than 0.3 s count as flings; the force comes from start x minus
		// release x.
		if (delta < 0.3f) // fast fling
			addRotateForce((_startRotatePos.x - p.x) * PIXEL_SCALE * Screen2ForceK);
		
		_timeRotateStart = -1f;
		_autorotateDelayTimer = AutorotateDelay;
	}
	
	public void GestureDown(Vector2 p)
	{
		// Presses are ignored while the view is disabled, hidden or changing, which leaves
		// _timeRotateStart negative for the whole gesture.
		if (!isEnabled || !isVisible || _viewState != ViewState.Normal)
			return;
		
		_startRotatePos = p;
		_prevRotatePos = p;
		_timeRotateStart = SpaceTime.realtimeSinceStartup;
	}

	public void GestureMove(Vector2 p, Vector2 dp)
	{
		if (_timeRotateStart < 0)
			return;
		
		// Previous minus current, so a finger moving 10 pixels right turns the model by -10 ×
		// PIXEL_SCALE × Screen2ForceK degrees.
		Vector2 delta = _prevRotatePos - p;
		
		// rotate ship
		currentModel.transform.Rotate(Vector3.up, delta.x * PIXEL_SCALE * Screen2ForceK);
		
		_prevRotatePos = p; //save gestures point
	}
	private bool bShipModelSet;
}
