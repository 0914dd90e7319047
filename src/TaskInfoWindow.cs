using UnityEngine;

/// <summary>
/// Modal window with one task of a quest: the quest name, the task text, the quest hint while the
/// quest is not completed, and an optional show button. Set the static properties before it opens.
/// </summary>
public class TaskInfoWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;
	public UIComplexImageButton ShowButton;
	public UILabel HeaderLabel;
	public UILabel DescriptionLabel;
	public UILabel HintHeaderLabel;
	public UILabel HintLabel;
	public UILabel StatusLabel;
	public UIInteractiveCollision GlobalCollision;
	public UITexture Shade;

	public static TaskInfoWindow Instance { get; private set; }

	public static UITexture WindowShade
	{
		get { return Instance != null ? Instance.Shade : null; }
	}

	public static GameEventStaticInfo CurrentQuest { get; set; }
	public static Events.TaskProgress CurrentTask { get; set; }
	public static bool IsTaskCompleted { get; set; }
	/// <summary>
	/// Null hides the show button.
	/// </summary>
	public static string ShowButtonText { get; set; }
	/// <summary>
	/// False closes the window at once instead of through the closing transition.
	/// </summary>
	public static bool AnimatedClosure { get; set; }
	public static UIComplexImageButton.ClickDelegate OnShowButtonClickCallback { get; set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<TaskInfoWindow>(UIPaths.TasksWindowPrefabs + "TaskInfoWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<TaskInfoWindow>())
		{
			return;
		}

		WindowManager.PopWindow<TaskInfoWindow>();
		OnShowButtonClickCallback = null;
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

		HeaderLabel.text = CurrentQuest != null ? CurrentQuest.Name : string.Empty;
		DescriptionLabel.text = CurrentTask != null ? CurrentTask.I.Description : string.Empty;

		// The hint only helps while the quest is still open.
		bool bShowHint = !IsTaskCompleted && CurrentQuest != null && CurrentQuest.QuestHint != null;
		HintHeaderLabel.text = bShowHint ? Localization.Instance.Get("TaskInfoWindow.Hint") : string.Empty;
		HintLabel.text = bShowHint ? CurrentQuest.QuestHint : string.Empty;
		StatusLabel.text = IsTaskCompleted || (CurrentTask != null && CurrentTask.IsCompleted) ? Localization.Instance.Get("TaskInfoWindow.Completed") : string.Empty;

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
	/// The callback takes over while the window is still on top (the task's own show handler
	/// closes it); without one the button only closes the window.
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
			UITransitionManager.Instance.StartTransition<TaskInfoWindow>(false);
		}
		else
		{
			RemoveFromScene();
		}
	}
}
