// Stands in for the NGUI library: UICheckbox, a toggle (or, with a radio button root, one of a group
// of options) that a click switches.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	static public UICheckbox current;

	public UISprite checkSprite;
	public bool startsChecked = true;
	public Transform radioButtonRoot;
	public bool optionCanBeNone = false;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;

	bool mChecked = true;
	bool mStarted = false;

	public bool isChecked
	{
		get { return mChecked; }
		set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
	}

	void Awake()
	{
		mChecked = startsChecked;
	}

	void Start()
	{
		mStarted = true;
		Set(startsChecked, true);
	}

	void OnClick()
	{
		if (enabled) isChecked = !isChecked;
	}

	void Set(bool state, bool force = false)
	{
		if (!force && mChecked == state) return;
		// Checking one option of a group unchecks the others.
		if (radioButtonRoot != null && state)
		{
			UICheckbox[] group = radioButtonRoot.GetComponentsInChildren<UICheckbox>();
			for (int i = 0; i < group.Length; ++i)
				if (group[i] != this && group[i].radioButtonRoot == radioButtonRoot) group[i].Set(false);
		}
		mChecked = state;
		if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
		current = this;
		if (onStateChange != null) onStateChange(state);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, state, SendMessageOptions.DontRequireReceiver);
		current = null;
	}
}
