// Stands in for the NGUI library: UIButtonSound, which plays a sound when its button gets the chosen
// event.
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnMouseOver,
		OnMouseOut,
		OnPress,
		OnRelease,
	}

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	void OnHover(bool isOver)
	{
		if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) PlaySound();
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) PlaySound();
	}

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick) PlaySound();
	}

	// Project extension: plays the sound whatever the trigger.
	public void PlaySound()
	{
		NGUITools.PlaySound(audioClip, volume, pitch);
	}
}
