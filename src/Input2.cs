/*
 * Mirrors the static members of UnityEngine.Input. Each getter reads the live Input value and
 * returns whatever Recorder.Point gives back for it, tagged with its own OpCode. Setters write
 * straight to Input without going through Recorder.
 */
using Analysis;
using UnityEngine;

public sealed class Input2
{
    public static bool anyKey
    {
        get
        {
            // Point's context parameter is left at its default throughout, so calls differ only by
            // opcode and value.
            return Recorder.Point<bool>(Recorder.OpCode.input_anyKey, Input.anyKey);
        }
    }

    public static bool anyKeyDown
    {
        get
        {
            return Recorder.Point<bool>(Recorder.OpCode.input_anyKeyDown, Input.anyKeyDown);
        }
    }

    public static Vector2 compositionCursorPos
    {
        get
        {
            return Recorder.Point<Vector2>(Recorder.OpCode.input_compositionCursorPos, Input.compositionCursorPos);
        }

        set
        {
            Input.compositionCursorPos = value;
        }
    }

    public static string compositionString
    {
        get
        {
            return Recorder.Point<string>(Recorder.OpCode.input_compositionString, Input.compositionString);
        }
    }

    public static DeviceOrientation deviceOrientation
    {
        get
        {
            // The enum is passed to Point as an int so it shares the int overload path, then cast
            // back.
            return (DeviceOrientation)Recorder.Point<int>(Recorder.OpCode.input_deviceOrientation, (int)Input.deviceOrientation);
        }
    }

    public static IMECompositionMode imeCompositionMode
    {
        get
        {
            // IMECompositionMode takes the same int round trip, while its setter bypasses
            // Recorder.
            return (IMECompositionMode)Recorder.Point<int>(Recorder.OpCode.input_imeCompositionMode, (int)Input.imeCompositionMode);
        }

        set
        {
            Input.imeCompositionMode = value;
        }
    }

    public static string inputString
    {
        get
        {
            return Recorder.Point<string>(Recorder.OpCode.input_inputString, Input.inputString);
        }
    }

    public static Vector3 mousePosition
    {
        get
        {
            return Recorder.Point<Vector3>(Recorder.OpCode.input_mousePosition, Input.mousePosition);
        }
    }

    public static bool multiTouchEnabled
    {
        get
        {
            return Recorder.Point<bool>(Recorder.OpCode.input_multiTouchEnabled, Input.multiTouchEnabled);
        }

        set
        {
            Input.multiTouchEnabled = value;
        }
    }

    public static int touchCount
    {
        get
        {
            return Recorder.Point<int>(Recorder.OpCode.input_touchCount, Input.touchCount);
        }
    }

    /// <summary>
    /// The live Input.touches array is copied into a new array only while recording. Otherwise null
    /// is passed, so the result comes entirely from Point.
    /// </summary>
    public static Touch[] touches
    {
        get
        {
            Touch[] res = null;
            if (Recorder.Recording)
            {
                Touch[] ts = Input.touches;
                if (ts != null)
                {
                    res = new Touch[ts.Length];
                    for (int i = 0; i != ts.Length; ++i)
                    {
                        res[i] = ts[i];
                    }
                }
            }
            return Recorder.Point<Touch[]>(Recorder.OpCode.input_touches, res);
        }
    }

    /// <summary>
    /// The axis name is used only for the live query; only the value and the opcode reach Point.
    /// </summary>
    public static float GetAxis(string axisName)
    {
        return Recorder.Point<float>(Recorder.OpCode.input_GetAxis, Input.GetAxis(axisName));
    }

    public static float GetAxisRaw(string axisName)
    {
        return Recorder.Point<float>(Recorder.OpCode.input_GetAxis, Input.GetAxisRaw(axisName));
    }

    public static bool GetButton(string buttonName)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetButton, Input.GetButton(buttonName));
    }

    public static bool GetButtonDown(string buttonName)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetButtonDown, Input.GetButtonDown(buttonName));
    }

    public static bool GetButtonUp(string buttonName)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetButtonUp, Input.GetButtonUp(buttonName));
    }

    /// <summary>
    /// KeyCode and string overloads use different opcodes (K and N), so the two forms are never
    /// confused with each other.
    /// </summary>
    public static bool GetKey(KeyCode key)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyK, Input.GetKey(key));
    }

    public static bool GetKey(string name)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyN, Input.GetKey(name));
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyDownK, Input.GetKeyDown(key));
    }

    public static bool GetKeyDown(string name)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyDownN, Input.GetKeyDown(name));
    }

    public static bool GetKeyUp(KeyCode key)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyUpK, Input.GetKeyUp(key));
    }

    public static bool GetKeyUp(string name)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetKeyUpN, Input.GetKeyUp(name));
    }

    public static bool GetMouseButton(int button)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetMouseButton, Input.GetMouseButton(button));
    }

    public static bool GetMouseButtonDown(int button)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetMouseButtonDown, Input.GetMouseButtonDown(button));
    }

    public static bool GetMouseButtonUp(int button)
    {
        return Recorder.Point<bool>(Recorder.OpCode.input_GetMouseButtonUp, Input.GetMouseButtonUp(button));
    }

    public static Touch GetTouch(int index)
    {
        return Recorder.Point<Touch>(Recorder.OpCode.input_GetTouch, Input.GetTouch(index));
    }

    /// <summary>
    /// Resets the live axes first, then passes an empty string under input_ResetInputAxes because
    /// this call has no value of its own.
    /// </summary>
    public static void ResetInputAxes()
    {
        Input.ResetInputAxes();
        Recorder.Point<string>(Recorder.OpCode.input_ResetInputAxes, string.Empty);
    }
}
