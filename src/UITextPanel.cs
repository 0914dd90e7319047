/*
 * Shows a modal text panel under the main UI camera with one button that closes it. Show reuses a
 * panel from a static cache or instantiates the prefab from Resources. It then sets the text,
 * sizes the background to fit text plus button, centres the panel and puts the button at the
 * bottom. Hide runs the close callback, then shrinks, deactivates and caches the panel for the
 * next Show. Destroying any panel empties the shared cache.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Text Panel")]
[ExecuteInEditMode]
public class UITextPanel : MonoBehaviour
{
	public delegate void PanelCloseDelegate(UnityEngine.Object data);


	private PanelCloseDelegate onClose;
	private UnityEngine.Object onCloseUserData;


	private const string TextPanelPrefabsPath = "Prefabs/UI/";

	//-------------------------
	//
	//   HIDING AND CACHING
	//
	//-------------------------

	private static UICache<UITextPanel> cache = new UICache<UITextPanel>();

	public void Hide()
	{
		if (onClose != null)
			onClose(onCloseUserData);

		// Scaling to zero and deactivating keeps the pooled panel invisible until Show reactivates
		// it.
		UITools.SetScale(transform, 0f, 0f, 0f);
		gameObject.active = false;

		cache.AddObject(this);
	}

	public void OnDestroy()
	{
		// The cache is static, so destroying one panel destroys every cached panel and unloads
		// unused assets.
		ClearCache();
	}

	internal static void destroyPanel(UITextPanel panel)
	{
		UnityEngine.Object.Destroy(panel.gameObject);
	}

	public static void ClearCache()
	{
		cache.Clear(destroyPanel);
		Resources.UnloadUnusedAssets();
	}


	//-----------------------
	//
	//   SHOWING AND RUNNING
	//
	//-----------------------

	public static UITextPanel Show(string text, PanelCloseDelegate onClose, UnityEngine.Object onCloseUserData)
	{
		UITextPanel panel = null;

		// A new instance is loaded only when no cached panel is waiting.
		if (cache.CachedObjectsCount == 0)
		{
			GameObject prefab = (GameObject)Resources.Load(TextPanelPrefabsPath + "TextPanel", typeof(GameObject));
			if (prefab == null)
			{
				Debug.Log("Failed to load text panel prefab: " + TextPanelPrefabsPath + "TextPanel" + "!");
				return null;
			}

			// создаём объект UITextPanel в нужном слое
			GameObject uiChild = NGUITools.AddChild(WindowManager.MainUICamera.gameObject, prefab);
			
			panel = uiChild.GetComponent<UITextPanel>();
		}
		else
		{
			panel = cache.GetCachedObject();
			panel.gameObject.active = true;
			// A reused panel is reattached under the main UI camera each time it is shown.
			NGUITools.ReParent(panel.gameObject, WindowManager.MainUICamera.gameObject);
		}

		UISlicedSprite contents = panel.GetComponentInChildren<UISlicedSprite>();
		UIComplexImageButton button = panel.GetComponentInChildren<UIComplexImageButton>();
		UILabel label = panel.GetComponentInChildren<UILabel>();
		
		panel.onClose = onClose;
		panel.onCloseUserData = onCloseUserData;

		if (label != null)
		{
			label.text = text;
			
			if (contents != null && button != null)
			{
				// Scale Contents (image) by text and button height
				NGUITools.AddWidgetCollider(contents.gameObject);
				BoxCollider buttonCollider = button.GetComponent<BoxCollider>();
				
				if (buttonCollider != null)
				{
					float h = Mathf.Abs(label.transform.localPosition.y);
					// The height is twice the label's vertical offset plus the text height scaled
					// by the x scale. Example: offset 20, relativeSize 2, scale 24 gives 20 + 20 +
					// 48 = 88, plus a 40-high button collider gives 128.
					float textHeight = Mathf.Round(h + h + label.relativeSize.y * label.cachedTransform.localScale.x);
					UITools.SetScale(contents.transform,
													 contents.transform.localScale.x, textHeight + buttonCollider.size.y, contents.transform.localScale.z);
					
					// Scale Contents (image) by text and button height and
					// move everything to center of the screen
					float contentY = contents.transform.localScale.y * 0.5f;
					// Example: contents 300 wide and 128 high move the panel to (-150, 64),
					// centring it around the camera's origin.
					float contentX = -contents.transform.localScale.x * 0.5f;
					UITools.Reposition(panel.transform, contentX, contentY, panel.transform.localPosition.z);
					
					// Move the button to label bottom to center
					contentY = -contents.transform.localScale.y + buttonCollider.size.y * 0.6f;
					contentX = +contents.transform.localScale.x * 0.5f;
					UITools.Reposition(button.transform,
														 contentX, contentY, button.transform.localPosition.z);
					
					// Let's add OnClick event to button - to hide panel when clicked on it
					UIEventListener eventListener = UIEventListener.Get(button.gameObject);
					// Assignment replaces any earlier handler, so a reused panel still has exactly
					// one.
					eventListener.onClick = panel.HidePanel;
				}
			}
		}
		
		return panel;
	}

	private void HidePanel(GameObject go)
	{
		Hide();
	}
}
