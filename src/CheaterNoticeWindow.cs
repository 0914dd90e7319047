/*
 * Shows a modal notice with a Resume button and a Reset Progress button. Pressing Reset sets the
 * static ProgressResetRequest flag, which AddToScene clears, so code running after the window
 * closes can read the choice. Start loads the notice text for the device language, wraps it to the
 * list's label width and adds one list row per wrapped line. Both buttons block input, show the
 * loading progress and pop the window.
 */
using UnityEngine;


public class CheaterNoticeWindow : MonoBehaviour
{
	public static CheaterNoticeWindow Instance
	{
		get;
		set;
	}
	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}
	public static bool ProgressResetRequest = false;

	public UIComplexImageButton ResumeGameButton;
	public UIComplexImageButton ResetProgressButton;

	public UILabel HeaderLabel;

	public UIVirtualList NoticeList;

	public UITexture Shade;

	private UITermsButton referenceButton;

	public static void AddToScene()
	{
		ProgressResetRequest = false;
		Instance = WindowManager.PushWindow<CheaterNoticeWindow>(
			"Prefabs/UI/Common/CheaterNoticeWindow",
			WindowManager.ShowFlags.Modal,
			null);
	}
	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<CheaterNoticeWindow>())
			return;

		WindowManager.PopWindow<CheaterNoticeWindow>(true);

		if (WindowManager.IsOnTop<FittingModeControler>())
			FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
	}

	private void Awake()
	{
		HeaderLabel.text = Localization.Instance.Get("CheaterNoticeWindow.Title");

		ResumeGameButton.SetText(Localization.Instance.Get("CheaterNoticeWindow.ResumeGame"));
		ResumeGameButton.onClick = onResumeGameButtonClick;
		ResetProgressButton.SetText(Localization.Instance.Get("CheaterNoticeWindow.ResetProgress"));
		ResetProgressButton.onClick = onResetProgressButtonClick;

		GameObject itemPrefab = (GameObject)Resources.Load("Prefabs/UI/Common/NoticeListItem");
		if (itemPrefab == null)
			Log.Print("Cheater notice window list item prefab was not found!");

		NoticeList.Initialize(itemPrefab, 10, null);
		for (int i = 0; i < NoticeList.ButtonsList.size; ++i)
			Useful.SetLayerRecursively(NoticeList.ButtonsList[i].gameObject, NoticeList.gameObject.layer);

		// The first pooled list item serves as the reference for measuring how wide a wrapped line
		// may be.
		referenceButton = (UITermsButton)NoticeList.ButtonsList.buffer[0];

		UIAnchor anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
	}
	private void Start()
	{
		TextAsset textAsset = (TextAsset)Resources.Load("Prefabs/UI/Common/CheaterNotice_" + NativePlugin.GetLanguage());
		string text = textAsset.text;
		// Drops a single trailing newline so that splitting does not produce an empty final row.
		if (text[text.Length - 1] == '\n')
			text = text.Substring(0, text.Length - 1);

		// The list is locked while it is cleared and refilled, and unlocked once all rows are
		// added.
		NoticeList.Lock();

		NoticeList.ClearAll();
		NoticeList.ResetScrolling();

		UILabel l = referenceButton.TextLabel;
		// The label width is divided by the label's x scale to express it in the font's own units
		// before wrapping.
		string wrappedText = l.font.WrapText(text, (l.lineWidth / l.cachedTransform.localScale.x), 0, true);
		string[] lines = wrappedText.Split('\n');
		for (int i = 0; i < lines.Length; ++i)
		{
			UITermsListItemData itemData = new UITermsListItemData();
			// Each row uses its own data object as its ID.
			itemData.ID = itemData;
			itemData.bHeader = false;
			itemData.text = lines[i];

			NoticeList.Add(itemData);
		}

		NoticeList.Unlock();

		Resources.UnloadAsset(textAsset);
	}
	private void OnDestroy()
	{
		Instance = null;
	}

	private void onResumeGameButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}
	private void onResetProgressButtonClick(UIComplexImageButton button)
	{
		// The flag is set before closing so that it is already set when the window is removed.
		ProgressResetRequest = true;
		closeWindow();
	}

	private void closeWindow()
	{
		UIGlobal.BlockInput = true;
		LoadingProgressController.Instance.gameObject.SetActive(true);
		RemoveFromScene();
	}
}
