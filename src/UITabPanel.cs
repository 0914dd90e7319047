using UnityEngine;

/// <summary>
/// Особая версия компонента UIPanel,
/// предназначенная для служебных нужд во время анимации переключения вкладок.
/// </summary>

[ExecuteInEditMode]
[AddComponentMenu("NGUI/UI/TabPanel")]
public class UITabPanel : UIPanel
{
	/// <summary>
	/// The active tab object and the animation flag are only stored here; other code reads and sets
	/// them.
	/// </summary>
	private GameObject activeChildObject;

	private bool bAnimationInProgress;


	public GameObject GetActiveChildObject()
	{
		return activeChildObject;
	}

	public bool IsAnimationInProgress()
	{
		return bAnimationInProgress;
	}

	public void SetActiveChildObject(GameObject activeChildObject)
	{
		this.activeChildObject = activeChildObject;
	}

	public void SetAnimationInProgress(bool bAnimationInProgress)
	{
		this.bAnimationInProgress = bAnimationInProgress;
	}


	/// <summary>
	/// Помогает активировать вкладку, соответствующую чекнутой
	/// </summary>
	private void Start()
	{
		// Choosing checked tab and activating it's content
		for (int i = 0; i < transform.childCount; ++i)
		{
			// Children are checked in order and the search stops at the first one without a
			// UICheckbox, so tab checkboxes must come first.
			Transform tabCheckbox = transform.GetChild(i);
			UICheckbox uiCheckbox = tabCheckbox.GetComponent<UICheckbox>();
			if (uiCheckbox == null)
				break;

			if (uiCheckbox.startsChecked == true)
			{
				// Only the first prefab activator under the starting tab is activated, and only
				// the first tab marked as starting checked is used.
				for (int j = 0; j < uiCheckbox.transform.childCount; ++j)
				{
					Transform activatorTransform = uiCheckbox.transform.GetChild(j);
					UIPrefabActivator uiPrefabActivator = activatorTransform.GetComponent<UIPrefabActivator>();
					if (uiPrefabActivator != null)
					{
						uiPrefabActivator.ActivatePrefab();
						break;
					}
				}
				break;
			}
		}
	}
}
