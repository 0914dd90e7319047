/*
 * Keeps a virtual list of filter buttons and the filter type the player last checked. Both Fill
 * overloads lock and clear the list through LockList, add one UIFiltersListItemData per filter
 * wired to onFilterSelect, and then unlock it. Selecting a filter from code goes through
 * selectItem, which marks the entry selected and applies its data to its button at once, or, when
 * the button doesn't exist yet and animation is wanted, once the list stops scrolling. A checked
 * button stores its UserData as SelectedFilterType and then calls the caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFilters
{
  private UIVirtualList FiltersList;
  private UIFiltersListItemData.FilterSelectDelegate onFilterSelectCallback;
  private Array filterValues;
  /// <summary>
  /// Set only in onFilterSelect, from the checked button's UserData; Fill doesn't reset it.
  /// </summary>
  private object selectedFilterType;
  /// <summary>
  /// Entry waiting for onListScrollingEnd to apply its data; it is cleared on refill, after use, or
  /// when ScrollToItem returns false.
  /// </summary>
  private UIFiltersListItemData scrolledToItem;
  private float savedScrollPos;
  private bool bSkipScrolledToItemAnimation;

  public UIFilters()
  {
  }

  /// <summary>
  /// Types from the last Fill, in list order; null when the array overload received null.
  /// </summary>
  public object[] AllFilterTypes { get; private set; }

  public object SelectedFilterType
  {
    get
    {
      return this.selectedFilterType;
    }
  }

  public int ItemsCount
  {
    get
    {
      return this.FiltersList.Items;
    }
  }

  public bool IsFirstFilter(object filterType)
  {
    UIVirtualListItemData itemByIndex = this.FiltersList.GetItemByIndex(0);
    UIVirtualListItemData uiVirtualListItemData = this.FiltersList.GetItem(filterType);
    return itemByIndex == uiVirtualListItemData;
  }

  public string SelectedFilterDescription
  {
    get
    {
      // The description comes from the ItemFilter itself, then from the item group of an inventory
      // fitting type, and otherwise from ToString.
      ItemFilter selectedFilterType = this.SelectedFilterType as ItemFilter;
      if (selectedFilterType != null)
        return selectedFilterType.Description;
      if (this.SelectedFilterType is FittingTypes.Inventory)
        return FittingTypes.GetItemGroup(this.SelectedFilterType).Description;
      return this.SelectedFilterType.ToString();
    }
  }

  /// <summary>
  /// Fills the filters list with the given types, using localization[i] as
  /// the text and icons[i] as the icon of types[i].
  /// </summary>
  public void Fill(UIVirtualList FiltersList, object[] types, string[] localization, string[] icons, UIFiltersListItemData.FilterSelectDelegate onFilterSelectCallback)
  {
    this.FiltersList = FiltersList;
    this.AllFilterTypes = types;
    this.onFilterSelectCallback = onFilterSelectCallback;
    this.LockList();
    // localization and icons are indexed alongside types and need at least as many elements; a
    // null types array leaves the list empty.
    if (types != null)
    {
      for (int index = 0; index < types.Length; ++index)
        this.AddFilter(types[index], localization[index], icons[index]);
    }
    FiltersList.Unlock();
  }

  /// <summary>
  /// Supply enumerable ItemFilters into Filters list
  /// </summary>
  public void Fill(UIVirtualList FiltersList, IEnumerable<ItemFilter> itemFilters, UIFiltersListItemData.FilterSelectDelegate onFilterSelectCallback)
  {
    this.FiltersList = FiltersList;
    // itemFilters is enumerated twice, once here and once in the loop below.
    this.AllFilterTypes = itemFilters.ToArray<ItemFilter>();
    this.onFilterSelectCallback = onFilterSelectCallback;
    this.LockList();
    foreach (ItemFilter itemFilter in itemFilters)
      this.AddFilter(itemFilter);
    FiltersList.Unlock();
  }

  public void SelectFilter(object type, bool bSkipAnimation = true)
  {
    this.selectItem(this.FiltersList.GetItem(type) as UIFiltersListItemData, bSkipAnimation);
  }

  public void SelectFirstFilter(bool bSkipAnimation = true)
  {
    this.selectItem(this.FiltersList.GetItemByIndex(0) as UIFiltersListItemData, bSkipAnimation);
  }

  public void SaveScrollPosition()
  {
    this.savedScrollPos = this.FiltersList.GetScrollPos();
  }

  public void RestoreScrollPosition()
  {
    // The saved position is clamped into the range 0 to max before it is applied, because the list
    // may have changed size. Example: saved 500 with max 320 restores 320.
    if ((double) this.savedScrollPos < 0.0)
      this.savedScrollPos = 0.0f;
    else if ((double) this.savedScrollPos > (double) this.FiltersList.GetMaxScrollPos())
      this.savedScrollPos = this.FiltersList.GetMaxScrollPos();
    this.FiltersList.SetScrollPos(this.savedScrollPos, false, false);
  }

  private void selectItem(UIFiltersListItemData item, bool bSkipAnimation)
  {
    if (item == null)
      return;
    // UpdateSelection is true only when the selection actually moves to this entry.
    item.UpdateSelection = this.FiltersList.SelectedListItem != item;
    this.FiltersList.SelectedListItem = (UIVirtualListSelectedItemData) item;
    // Without a cached button the entry has nowhere to apply its data yet.
    bool flag = (UnityEngine.Object) item.cachedButton == (UnityEngine.Object) null;
    if (flag)
    {
      // With animation, the data is applied when scrolling ends; when animation is skipped,
      // nothing is deferred.
      if (!bSkipAnimation)
      {
        this.scrolledToItem = item;
        this.bSkipScrolledToItemAnimation = bSkipAnimation;
        this.FiltersList.OnScrollingEnd = new UIVirtualList.ScrollCallback(this.onListScrollingEnd);
      }
    }
    else
      item.onSetData((UIComplexImageButton) item.cachedButton);
    // When ScrollToItem returns false, the pending entry is dropped so that onListScrollingEnd
    // leaves it alone.
    if (!this.FiltersList.ScrollToItem((UIVirtualListItemData) item, !bSkipAnimation, false))
      this.scrolledToItem = (UIFiltersListItemData) null;
    // When animation is skipped and the button already exists, it jumps straight to its end state.
    if (!bSkipAnimation || flag)
      return;
    item.cachedButton.skipAnimation();
  }

  private void onListScrollingEnd()
  {
    if (this.scrolledToItem == null)
      return;
    this.scrolledToItem.onSetData((UIComplexImageButton) this.scrolledToItem.cachedButton);
    if (this.bSkipScrolledToItemAnimation)
      this.scrolledToItem.cachedButton.skipAnimation();
    this.scrolledToItem = (UIFiltersListItemData) null;
  }

  public UIFiltersListItemData GetFilterData(object type)
  {
    UIVirtualListItemData uiVirtualListItemData = this.FiltersList.GetItem(type);
    return uiVirtualListItemData != null ? uiVirtualListItemData as UIFiltersListItemData : (UIFiltersListItemData) null;
  }

  /// <summary>
  /// Every Fill starts here: the list stays locked while entries are added, and the old selection
  /// and any pending entry are dropped.
  /// </summary>
  private void LockList()
  {
    this.FiltersList.Lock();
    this.FiltersList.ClearAll();
    this.FiltersList.ResetScrolling();
    this.FiltersList.SelectedListItem = (UIVirtualListSelectedItemData) null;
    this.scrolledToItem = (UIFiltersListItemData) null;
  }

  private void AddFilter(object type, string text, string iconName)
  {
    if ((UnityEngine.Object) this.FiltersList == (UnityEngine.Object) null)
      return;
    UIFiltersListItemData filtersListItemData = new UIFiltersListItemData();
    filtersListItemData.ID = type;
    filtersListItemData.Text = text;
    filtersListItemData.IconName = iconName;
    filtersListItemData.Owner = this.FiltersList;
    filtersListItemData.onSelect = new UIFiltersListItemData.FilterSelectDelegate(this.onFilterSelect);
    this.FiltersList.Add((UIVirtualListItemData) filtersListItemData);
  }

  private void AddFilter(ItemFilter filter)
  {
    this.AddFilter((object) filter, filter.Text, filter.Icon);
  }

  private void onFilterSelect(UICheckedImageButton button)
  {
    // Uncheck events, such as when another filter takes the check, are ignored.
    if (!button.Checked)
      return;
    this.selectedFilterType = button.UserData;
    if (this.onFilterSelectCallback == null)
      return;
    this.onFilterSelectCallback(button);
  }
}
