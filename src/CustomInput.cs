/*
 * Static wrapper over Unity's Input in which most members pass straight through. Mouse button
 * queries return false while that button's flag in BlockedMouseButtonStates is set. Touch queries
 * read the shared touchesList whenever UICamera.mainCamera exists, and fall back to Input
 * otherwise. The protected static arrays and list are shared with subclasses such as
 * CustomInputController, which set the flags and fill the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomInput
{
	/// <summary>
	/// Indexed by mouse button number. An index of 6 or more passed to the GetMouseButton methods
	/// throws.
	/// </summary>
	protected static bool[] BlockedMouseButtonStates = new bool[6]; //only first 3 are used by Unity, the others are custom, by UICamera
	/// <summary>
	/// Per-touch blocking flags for touch indices 0 to 9.
	/// </summary>
	protected static bool[] BlockedTouches = new bool[10];
	/// <summary>
	/// Served in place of Input's touches while a UICamera main camera exists.
	/// </summary>
	protected static List<Touch> touchesList = new List<Touch>(0);
	
	public static bool disableGuiInput { get; set; }
	public static bool anyKey { get { return Input.anyKey; } }
	public static bool anyKeyDown { get { return Input.anyKeyDown; } }
	public static Vector3 mousePosition { get { return Input.mousePosition; } }
	public static string inputString { get { return Input.inputString; } }
	public static bool multiTouchEnabled { get { return Input.multiTouchEnabled; } set { Input.multiTouchEnabled = value; } }
	public static DeviceOrientation deviceOrientation { get { return Input.deviceOrientation; } }
	
	public static float GetAxis(string axisName)
	{
		return Input.GetAxis(axisName);
	}
	
	public static float GetAxisRaw(string axisName)
	{
		return Input.GetAxisRaw(axisName);
	}
	
	public static bool GetButton(string buttonName)
	{
		return Input.GetButton(buttonName);
	}
	
	public static bool GetButtonDown(string buttonName)
	{
		return Input.GetButtonDown(buttonName);
	}
	
	public static bool GetButtonUp(string buttonName)
	{
		return Input.GetButtonUp(buttonName);
	}
	
	public static bool GetKey(string name)
	{
		return Input.GetKey(name);
	}
	
	public static bool GetKey(KeyCode key)
	{
		return Input.GetKey(key);
	}
	
	public static bool GetKeyDown(string name)
	{
		return Input.GetKeyDown(name);
	}
	
	public static bool GetKeyDown(KeyCode key)
	{
		return Input.GetKeyDown(key);
	}
	
	public static bool GetKeyUp(string name)
	{
		return Input.GetKeyUp(name);
	}
	
	public static bool GetKeyUp(KeyCode key)
	{
		return Input.GetKeyUp(key);
	}
	
	public static void ResetInputAxes()
	{
		Input.ResetInputAxes();
	}
	
	public static bool GetMouseButtonDown(int button)
	{
		// For example, with BlockedMouseButtonStates[0] set, a real left-button press still
		// returns false.
		return BlockedMouseButtonStates[button] ? false : Input.GetMouseButtonDown(button);
	}
	
	public static bool GetMouseButtonUp(int button)
	{
		return BlockedMouseButtonStates[button] ? false : Input.GetMouseButtonUp(button);
	}
	
	public static bool GetMouseButton(int button)
	{
		return BlockedMouseButtonStates[button] ? false : Input.GetMouseButton(button);
	}
	
	public static Touch[] touches
	{
		get
		{
			// Builds a new array on each call through touchCount and GetTouch, so both follow the
			// same source, either touchesList or Input.
			Touch[] tchs = new Touch[touchCount];
			for(int i = 0; i < touchCount; ++i)
				tchs[i] = GetTouch(i);
			
			return tchs; //return just a copy of the touches list, making the list variable stay behind the scenes
		}
	}
	
	public static int touchCount
	{
		get
		{
			//if there is no camera, call the old methods
			if(UICamera.mainCamera == null)
				return Input.touchCount;
			
			// Counts only the touches registered into the list, not every touch Input reports.
			return touchesList.Count;
		}
	}
	
	public static Touch GetTouch(int index)
	{
		if(UICamera.mainCamera == null)
			return Input.GetTouch(index);
			
		// Indexes the registered list, so index i need not match Input's touch i.
		return touchesList[index];
	}
}
