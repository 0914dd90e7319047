using UnityEngine;

/// <summary>
/// Window that hosts the dialog panel for dialogues played outside free space. Callers bind the
/// panel (DialogPanel) once the opening transition has ended; the window closes itself when the
/// panel is closed.
/// </summary>
public class DialogWindow : MonoBehaviour
{
	public static DialogWindow Instance { get; private set; }

	public UIDialogPanel DialogPanel { get; private set; }

	public static void AddToScene()
	{
		if (Instance != null)
		{
			return;
		}

		Instance = WindowManager.PushWindow<DialogWindow>(UIPaths.CommonPrefabs + "DialogWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<DialogWindow>())
		{
			return;
		}

		WindowManager.PopWindow<DialogWindow>();
	}

	public static void ProcessBackButton()
	{
		// Back closes the panel; its Closed event, raised after the hide animation, closes the
		// window and lets the dialogue's listeners finish.
		if (Instance.DialogPanel != null && Instance.DialogPanel.Visible)
		{
			Instance.DialogPanel.Close();
		}
	}

	private void Awake()
	{
		DialogPanel = UIDialogPanel.AddToScene(gameObject);
		DialogPanel.Closed += onDialogClosed;

		UIAnchor anchor = GetComponent<UIAnchor>();
		if (anchor != null)
		{
			anchor.UpdateAndDeactivate();
		}
	}

	private void OnDestroy()
	{
		if (DialogPanel != null)
		{
			DialogPanel.Closed -= onDialogClosed;
		}
		Instance = null;
	}

	private void onDialogClosed(int buttonIndex)
	{
		UITransitionManager.Instance.StartTransition<DialogWindow>(false);
	}
}
