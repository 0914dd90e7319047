using UnityEngine;

/// <summary>
/// Small modal window with a header, a description and an optional show button; the texts and
/// the callback are set through the static properties before it opens.
/// </summary>
public class EventInfoWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ShowButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UIInteractiveCollision GlobalCollision;
	public UITexture Shade;

	public static EventInfoWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static string HeaderText { get; set; }
	public static string DescriptionText { get; set; }
	/// <summary>
	/// Null hides the show button.
	/// </summary>
	public static string ShowButtonText { get; set; }
	/// <summary>
	/// False closes the window at once instead of through the closing transition.
	/// </summary>
	public static bool AnimatedClosure { get; set; }
	public static Events.TaskProgress CurrentTask { get; set; }
	public static UIComplexImageButton.ClickDelegate OnShowButtonClickCallback { get; set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<EventInfoWindow>(UIPaths.EventsPrefabs + "EventInfoWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<EventInfoWindow>())
		{
			return;
		}

		WindowManager.PopWindow<EventInfoWindow>();
		OnShowButtonClickCallback = null;
		CurrentTask = null;
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	private void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		ShowButton.onClick = onShowButtonClick;
		if (GlobalCollision != null)
		{
			GlobalCollision.onClick = closeWindow;
		}

		HeaderLabel.text = HeaderText;
		DescriptionLabel.text = DescriptionText;
		ShowButton.Visible = ShowButtonText != null;
		if (ShowButtonText != null)
		{
			ShowButton.SetText(ShowButtonText);
		}

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	/// <summary>
	/// The callback takes over while the window is still on top, so it can close it its own way;
	/// without a callback the button only closes the window.
	/// </summary>
	private void onShowButtonClick(UIComplexImageButton button)
	{
		if (OnShowButtonClickCallback != null)
		{
			OnShowButtonClickCallback(button);
		}
		else
		{
			closeWindow();
		}
	}

	private void closeWindow()
	{
		if (AnimatedClosure)
		{
			UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
			UITransitionManager.Instance.StartTransition<EventInfoWindow>(false);
		}
		else
		{
			RemoveFromScene();
		}
	}
}
