/*
 * Each frame, disables the visible attached button while the PVP connection is down and enables it
 * once the connection is back.
 */
using UnityEngine;

[RequireComponent(typeof(UIComplexImageButton))]
public class NetButtonEnabler : MonoBehaviour
{
	private UIComplexImageButton _button;

	void Start()
	{
		_button = GetComponent<UIComplexImageButton>();
	}

	void Update()
	{
		if (!_button.Visible) { return; }

		_button.Disabled = !PlayerContext.S.Pvp.Connected;
	}
}
