using System;
using UnityEngine;

/// <summary>
/// Turns raw mouse and touch input (through CustomInput, which holds back what the UI took) into
/// gestures for the game cameras and the player ship: press (Down), release (Up), drag (Move with
/// the position and its change since the last frame), a short press that barely moved (Tap, and
/// TapTouch when made with a finger; InteractionManager gets it first) and zoom (mouse wheel or a
/// two-finger pinch; positive zooms
/// out). Positions are in screen pixels.
/// </summary>
public class Gestures : MonoBehaviour
{
    /// <summary>
    /// A press counts as a tap when released within this many seconds...
    /// </summary>
    private const float TapMaxTime = 0.5f;
    /// <summary>
    /// ...and having moved less than this many pixels in all.
    /// </summary>
    private const float TapMaxDistance = 10f;
    /// <summary>
    /// Pinch change, as a fraction of the screen height, that gives one unit of zoom.
    /// </summary>
    private const float PinchZoomScale = 1f;

    public static Gestures S { get; private set; }

    public event Action<Vector2> Tap;
    public event Action<Vector2> TapTouch;
    public event Action<Vector2> Down;
    public event Action<Vector2> Up;
    public event Action<Vector2, Vector2> Move;
    public event Action<float> Zoom;

    private bool isPressed;
    private bool isTouchPress;
    private Vector2 pressPosition;
    private Vector2 lastPosition;
    private float pressTime;
    private float movedDistance;
    private bool isPinching;
    private float lastPinchDistance;

    void Awake()
    {
        S = this;
    }

    void OnDestroy()
    {
        if (S == this)
        {
            S = null;
        }
    }

    void Update()
    {
        if (CustomInput.touchCount >= 2)
        {
            UpdatePinch();
            return;
        }
        isPinching = false;

        if (CustomInput.touchCount == 1)
        {
            Touch touch = CustomInput.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    Press(touch.position, true);
                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (!isPressed)
                    {
                        Press(touch.position, true);
                    }
                    Drag(touch.position);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if (isPressed)
                    {
                        Drag(touch.position);
                        Release(touch.position);
                    }
                    break;
            }
            return;
        }

        Vector2 mouse = CustomInput.mousePosition;
        if (CustomInput.GetMouseButtonDown(0))
        {
            Press(mouse, false);
        }
        else if (isPressed && CustomInput.GetMouseButton(0))
        {
            Drag(mouse);
        }
        else if (isPressed)
        {
            Drag(mouse);
            Release(mouse);
        }

        float wheel = CustomInput.GetAxis("Mouse ScrollWheel");
        if (wheel != 0 && Zoom != null)
        {
            // Wheel forward zooms in.
            Zoom(-wheel);
        }
    }

    private void Press(Vector2 p, bool isTouch)
    {
        isPressed = true;
        isTouchPress = isTouch;
        pressPosition = p;
        lastPosition = p;
        pressTime = Time.realtimeSinceStartup;
        movedDistance = 0;
        if (Down != null)
        {
            Down(p);
        }
    }

    private void Drag(Vector2 p)
    {
        Vector2 delta = p - lastPosition;
        if (delta.x == 0 && delta.y == 0)
        {
            return;
        }
        movedDistance += delta.magnitude;
        lastPosition = p;
        if (Move != null)
        {
            Move(p, delta);
        }
    }

    private void Release(Vector2 p)
    {
        isPressed = false;
        if (Up != null)
        {
            Up(p);
        }
        if (Time.realtimeSinceStartup - pressTime <= TapMaxTime && movedDistance < TapMaxDistance)
        {
            // A tap on an object's click area goes to that object only.
            if (InteractionManager.HandleTap(pressPosition))
            {
                return;
            }
            if (Tap != null)
            {
                Tap(pressPosition);
            }
            if (isTouchPress && TapTouch != null)
            {
                TapTouch(pressPosition);
            }
        }
    }

    /// <summary>
    /// Two fingers end any press without a tap and zoom by the change of their distance: moving
    /// them apart zooms in.
    /// </summary>
    private void UpdatePinch()
    {
        Touch t0 = CustomInput.GetTouch(0);
        Touch t1 = CustomInput.GetTouch(1);
        float dist = (t0.position - t1.position).magnitude;
        if (isPressed)
        {
            isPressed = false;
            movedDistance = float.MaxValue;
            if (Up != null)
            {
                Up(lastPosition);
            }
        }
        if (isPinching && Zoom != null && Screen.height > 0)
        {
            float change = (dist - lastPinchDistance) / Screen.height;
            if (change != 0)
            {
                Zoom(-change * PinchZoomScale);
            }
        }
        isPinching = true;
        lastPinchDistance = dist;
    }
}
