using System;
using UnityEngine;

/// <summary>
/// По отношению к UITextPanel это очень неоправданный костылище
/// (практически полная копия!), однако решено оставлять так,
/// поскольку иные альтернативы терпят фиаско или требуют очень
/// внушительных затрат времени. Текущее решение не выглядит
/// элегантно, но гарантировано работает и его можно оставить.
/// Возможно, в будущем стоит придумать более элегантный и общий
/// метод создания на UI модальных окошек с произвольным контентом.
/// </summary>

[AddComponentMenu("NGUI/Custom/Text Dialog")]
[ExecuteInEditMode]
public class UITextDialog : MonoBehaviour
{
	/// <summary>
	/// One-time modal text box: each Show loads a new instance and it is destroyed when closed,
	/// unlike the cached UITextPanel.
	/// </summary>
	public delegate void PanelCloseDelegate(UnityEngine.Object data);


	private PanelCloseDelegate onClose;
	private UnityEngine.Object onCloseUserData;


	private const string TextPanelPrefabsPath = "Prefabs/UI/";

	private void Hide()
	{
		// The callback runs before the object is destroyed, so it can still read the dialog.
		if (onClose != null)
			onClose(onCloseUserData);

		UnityEngine.Object.Destroy(gameObject);
	}

	public static UITextDialog Show(string text, PanelCloseDelegate onClose, UnityEngine.Object onCloseUserData)
	{
		GameObject prefab = (GameObject)Resources.Load(TextPanelPrefabsPath + "TextDialog", typeof(GameObject));
		
		if (prefab == null)
		{
			Debug.Log("Failed to load text panel prefab: " + TextPanelPrefabsPath + "TextDialog" + "!");
			// Returns null when the prefab is missing, so callers must check for it.
			return null;
		}
		
		GameObject uiChild = NGUITools.AddChild(WindowManager.MainUICamera.gameObject, prefab);
		UITextDialog panel = uiChild.GetComponent<UITextDialog>();

		// The first button and label found in the prefab are used.
		UIComplexImageButton button = panel.GetComponentInChildren<UIComplexImageButton>();
		UILabel label = panel.GetComponentInChildren<UILabel>();

		panel.onClose = onClose;
		panel.onCloseUserData = onCloseUserData;

		if (label != null)
		{
			label.text = text;

			if (button != null)
			{
				UIEventListener eventListener = UIEventListener.Get(button.gameObject);
				// The button is wired only when a label exists; without one the dialog cannot be
				// closed by its button.
				eventListener.onClick = delegate(GameObject obj) { panel.Hide(); };
			}
		}

		return panel;
	}
}
