/*
 * Shows one button per page of a UIComplexList and keeps the checked button matched to the list's
 * current page. UpdateIndicator rebuilds the buttons when the child table's item count differs
 * from the page count, then centers the row between LeftConstraint and RightConstraint. Removed
 * buttons go into a cache and are reused before any new prefab copy is made. Update re-runs the
 * selection each frame once a list is set, and a checked button sets the list's page in return.
 * Awake must find the child UITable first, or UpdateIndicator does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIComplexListPageIndicator : MonoBehaviour 
{
	public GameObject pageButtonPrefab;
	private UICache<UICheckedImageButton> buttonsCache = new UICache<UICheckedImageButton>();
	private List<UICheckedImageButton> buttonsList = new List<UICheckedImageButton>(0);
	private UIComplexList list;
	/// <summary>
	/// -1 means no page is shown as selected, so the next updateSelection re-applies the check.
	/// </summary>
	private int curPage = -1;
	
	private UITable ButtonsTable;
	public float LeftConstraint = 0f;
	public float RightConstraint = 2048f;
	/// <summary>
	/// True while the indicator sets checks itself, so onButtonCheck does not feed them back into
	/// the list.
	/// </summary>
	private bool bTableUpdate;
	
	private void destroyButtonObject(UICheckedImageButton button)
	{
		if (button != null)
			Destroy(button.gameObject);
		button = null;
	}
	
	public void ClearCache()
	{
		// Buttons in use are moved into the cache before the cache is emptied, so they are
		// destroyed too.
		ClearButtons();
		buttonsCache.Clear(destroyButtonObject);
	}
	
	public void UpdateIndicator(UIComplexList list)
	{
		curPage = -1;
		if (ButtonsTable == null)
			return;
		
		this.list = list;
		bTableUpdate = true;
		
		int pages = list.Pages;
		if (ButtonsTable.Items != pages)
		{
			ClearButtons();
			for (int i = 0; i < pages; i++)
			{
				UICheckedImageButton button = addButtonObject(ButtonsTable.gameObject);
				buttonsList.Add(button);
			}
			ButtonsTable.ForceReposition();
		}
		
		//Horizontally center
		float X = LeftConstraint+(RightConstraint-LeftConstraint-ButtonsTable.TableSize.x)*0.5f;
		UITools.RepositionX(this.transform, X, true);
		
		updateSelection();
		bTableUpdate = false;
	}
	
    private void ClearButtons()
	{
		for (int i = 0; i < buttonsList.Count; i++)
		{
			UICheckedImageButton button = buttonsList[i];
			buttonsCache.AddObject(button);
			// Moves the button back under this object and hides it, so cached buttons leave the
			// table's layout.
			button.transform.parent = this.transform;
			button.Checked = false;
			button.Visible = false;
		}
		
		buttonsList.Clear();
	}
	
	private UICheckedImageButton addButtonObject(GameObject parent)
	{
		UICheckedImageButton button = null;
		if (buttonsCache.CachedObjectsCount == 0)
		{
			GameObject go = NGUITools.AddChild(parent, pageButtonPrefab);
            button = go.GetComponent<UICheckedImageButton>();
			// Only new buttons get the handler; cached buttons keep the one set when they were
			// first made.
			button.onCheck = onButtonCheck;
		}
		else
		{
			button = buttonsCache.GetCachedObject();
			button.transform.parent = parent.transform;
			button.Visible = true;
		}
        
		return button;
	}
	
	private void onButtonCheck(UICheckedImageButton button, bool bUserInput)
	{
		if (bTableUpdate)
			return;
		
		if ((button.Checked) && (list != null))
		{
			// Finds the page number by the button's position in buttonsList.
			for (int i = 0; i < buttonsList.Count; i++)
			{
				UICheckedImageButton indexBut = buttonsList[i];
				if (indexBut == button)
				{
					list.CurrentPage = i;
					break;
				}
			}
		}
	}
	
	private void Awake()
	{
		ButtonsTable = GetComponentInChildren<UITable>();
	}
	
	private void Update()
	{
		if (list == null)
			return;
		
		updateSelection();
	}
	
	void updateSelection()
	{
		int pageNumber = list.CurrentPage;
		if (pageNumber == curPage)
			return;
		
		for (int i = 0; i < buttonsList.Count; i++)
		{
			UICheckedImageButton button = buttonsList[i];
			if (i == pageNumber)
			{
				button.Checked = true;
				// During a rebuild, the check appears at once without animation.
				if (bTableUpdate)
					button.skipAnimation();
				
				curPage = i;
			}
		}
	}
}
