using UnityEngine;

public class CustomInputController : CustomInput
{
	public static bool IsOneOfTheTouchesBlocked;
	public static UIComplexImageButton PressedButton = null;
	
	public static void BlockMouseButtonState(int index, bool bBlock)
	{
		// Negative indices are not checked here.
		if(index >= BlockedMouseButtonStates.Length)
			return;
		
		BlockedMouseButtonStates[index] = bBlock;
	}
	
	public static void ResetMouseButtonStates()
	{
		for(int i = 0 ; i < BlockedMouseButtonStates.Length; ++i)
		{
			BlockedMouseButtonStates[i] = false;
		}
	}
	
	public static void ResetTouches()
	{
		// Clearing the flag lets BuildTouchesList rebuild the list again.
		IsOneOfTheTouchesBlocked = false;
		touchesList.Clear();
	}
	
	public static void BlockTouch(int index, bool bBlock)
	{
		if(index >= BlockedTouches.Length) //skip when index is out of play range
			return;
		
		if(bBlock)
			IsOneOfTheTouchesBlocked = true; //notify the fast run-time optimization flag - as soon as this is true, do not rebuild the touch list
		
		BlockedTouches[index] = bBlock;
	}
	
	public static void RegisterTouch(int index, Touch touch)
	{
		//if there is one blocked touch before the touch we're trying to register, just skip it
		if(index < BlockedTouches.Length && BlockedTouches[index])
			return;
		
		touchesList.Add(touch);
	}
	
	public static void BuildTouchesList()
	{
		//if multi-touch is enabled or there were one or more blocked touches, just skip rebuilding the touch list
		//we check if multi touch is enabled, because in this case, touches count would be more than 10 and BlockedTouches would not be able to handle that
		//if any of the touches is blocked - we not need to rebuilt the touch list either
		if(UICamera.AllowMultiTouch || IsOneOfTheTouchesBlocked)
			return;
		
		touchesList.Clear();
		for(int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch(i);
			touchesList.Add(touch);
		}
	}
}
