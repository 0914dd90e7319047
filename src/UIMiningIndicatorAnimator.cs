using UnityEngine;

/// <summary>
/// This class is used to animate the surface of the mining indicator.
/// The animated alpha values are applied to the indicator widgets; a negative value leaves the widget untouched.
/// </summary>
[RequireComponent(typeof(UIMiningIndicator))]
[ExecuteInEditMode]
public class UIMiningIndicatorAnimator : MonoBehaviour
{
	private UIMiningIndicator indicator;
	
	public float BackgroundAlpha = -1;
	public float OverlayAlpha = -1;
	public float HilightedBackgroundAlpha = -1;
	public float HilightedOverlayAlpha = -1;
	
	/// <summary>
	/// Setting -1 stops the animator from overriding any widget alpha.
	/// </summary>
	public void Reset()
	{
		BackgroundAlpha = -1;
		OverlayAlpha = -1;
		HilightedBackgroundAlpha = -1;
		HilightedOverlayAlpha = -1;
	}
	
	private void Start()
	{
		// Until Start has run, LateUpdate does nothing, including calls made directly from the
		// indicator.
		indicator = GetComponent<UIMiningIndicator>();
	}
	
	/// <summary>
	/// Applies the animated alpha values to the indicator widgets.
	/// The mining indicator also calls this directly when an animation is skipped, so the final values are rendered.
	/// </summary>
	public void LateUpdate()
	{
		if(indicator == null)
			return;
		
		setWidgetAlpha(indicator.Background, BackgroundAlpha);
		setWidgetAlpha(indicator.Overlay, OverlayAlpha);
		setWidgetAlpha(indicator.HilightedBackground, HilightedBackgroundAlpha);
		setWidgetAlpha(indicator.HilightedOverlay, HilightedOverlayAlpha);
	}
	
	private void setWidgetAlpha(UIWidget widget, float alpha)
	{
		// Negative values mean "not animated". The alpha is only written when it has changed,
		// which avoids extra widget updates.
		if(alpha >= 0 && widget.alpha != alpha)
			UITools.SetWidgetAlpha(widget, alpha);
	}
}
