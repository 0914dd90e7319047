/*
 * Shows a floating label over a world object. The label stays fully opaque for a second, fades
 * over half a second while rising, and then reports itself through the onHide callback. Init
 * places the label and sets its timers. Each LateUpdate fades and drifts the label and re-projects
 * it from world to UI space, trailing the target. ShiftScreenPosition adds a lasting screen
 * offset, and GetBoundingRect uses the label size measured in Init.
 */
using System;
using UnityEngine;

public class UIFlyingNumber : MonoBehaviour {
	private Action<UIFlyingNumber> _onHide;

	private UILabel _label;

	private float _alphaDelay;

	private float _alphaFade;

	private float _alphaFadeTime;

	private float _moveTimer;

	private Vector2 _velocity;

	private Vector3 _deltaPosition;

	private Vector3 _worldPosition;

	private NavigationBase _target;

	private Vector2 _pixelSize;

	/// <summary>
	/// In minimap mode the minimap camera is used, so the projection matches what is on screen.
	/// </summary>
	private Camera MainCamera {
		get {
			Camera result = Camera.main;
			if (FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode && ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapCamera != null) {
				result = ActionScreenCamera.S.MinimapCamera.camera;
			}
			return result;
		}
	}

	public void Init(NavigationBase target, FlyingNumbers.FlyNumberType type, string val, Action<UIFlyingNumber> onHide) {
		ModulesControllerType = typeof(ModulesController);
		_onHide = onHide;
		_deltaPosition = Vector3.zero;
		_target = target;
		_worldPosition = ((!(_target != null)) ? Vector3.zero : _target.transform.position);
		_label = GetComponent<UILabel>();
		_label.text = val;
		_label.CheckScale = true;
		base.transform.position = UITools.ProjectWorldPointToUIPosition(_worldPosition, MainCamera, WindowManager.MainUICamera, 10f);
		Useful.SetLocZ(base.transform, 10f);
		_label.MakePixelPerfect();
		_label.SetColorAlpha(1f);
		_label.Phase = (int)type;
		if (PlayerContext.S.CurrentScreen == GameScreen.Battle || PlayerContext.S.CurrentScreen == GameScreen.Mining) {
			_label.transform.localScale *= 2f;
		}
		_alphaDelay = 1f;
		// The label holds full alpha for 1 second, then fades for 0.5 seconds. It moves for 1.5
		// seconds at 50 units per second along +y, about 75 units in total.
		_alphaFade = (_alphaFadeTime = 0.5f);
		_moveTimer = 1.5f;
		_velocity = new Vector2(0f, 50f);
		_pixelSize = new Vector2(UITools.getLabelWidth(_label), UITools.getLabelHeight(_label));
	}

	public void ShiftScreenPosition(Vector2 delta) {
		_deltaPosition.x += delta.x;
		_deltaPosition.y += delta.y;
	}

	public Rect GetBoundingRect(Vector2 posDelta) {
		return new Rect(base.transform.localPosition.x + posDelta.x, base.transform.localPosition.y + posDelta.y, _pixelSize.x, _pixelSize.y);
	}

	public void Kill() {
		_onHide(this);
	}

	private Type ModulesControllerType;

	public void LateUpdate() {
		Camera mainCamera = MainCamera;
		UICamera mainUICamera = WindowManager.MainUICamera;
		if (mainCamera == null || mainUICamera == null) {
			return;
		}
		// During a window transition, the label is hidden unless the transition belongs to
		// ModulesController. When other windows are above it, the label is also hidden. In both
		// cases its timers pause.
		if (!UITransitionManager.IsAnimationInProgress || UITransitionManager.CurrentWindowType == ModulesControllerType) {
			if (WindowManager.HasWindows && !WindowManager.IsOnTop(ModulesControllerType)) {
				_label.SetColorAlpha(0f);
				return;
			}
			float deltaTime = SpaceTime.deltaTime;
			float num = 0f;
			if (_alphaDelay > 0f) {
				_alphaDelay -= deltaTime;
				num = 1f;
			} else if (_alphaFade > 0f) {
				_alphaFade -= deltaTime;
				// Example: 0.25 seconds of fade left out of 0.5 gives alpha 0.5.
				num = MathEx.Clamp(Mathf.Lerp(0f, 1f, _alphaFade / _alphaFadeTime), 0f, 1f);
			}
			_label.SetColorAlpha(num);
			if (num <= 0f) {
				Kill();
				return;
			}
			if (_moveTimer > 0f) {
				_moveTimer -= deltaTime;
				_deltaPosition.x += _velocity.x * deltaTime;
				_deltaPosition.y += _velocity.y * deltaTime;
			}
			if (_target != null) {
				Vector3 position = _target.transform.position;
				Vector3 vector = position - _worldPosition;
				float magnitude = vector.magnitude;
				if (magnitude > 0.001f) {
					vector *= 1f / magnitude;
					// The anchor chases the target's current position at 0.4 of the target's speed
					// and never overshoots. For example, speed 100 and a 0.02 second frame move it
					// 0.8 units.
					float num2 = Mathf.Min(_target.SpeedMagnitude * 0.4f * deltaTime, magnitude);
					_worldPosition += vector * num2;
				}
			}
			base.transform.position = UITools.ProjectWorldPointToUIPosition(_worldPosition, mainCamera, mainUICamera, 0f);
			Vector3 localPosition = base.transform.localPosition;
			// Ceil snaps the label to whole pixels after the screen offset is added.
			localPosition.x = Mathf.Ceil(localPosition.x + _deltaPosition.x);
			localPosition.y = Mathf.Ceil(localPosition.y + _deltaPosition.y);
			localPosition.z = 10f;
			base.transform.localPosition = localPosition;
		} else {
			_label.SetColorAlpha(0f);
		}
	}
}
