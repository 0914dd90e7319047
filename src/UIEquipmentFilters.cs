using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic UI filters engine for equipment screens.
/// </summary>
public class UIEquipmentFilters<T>
{
  private UIComplexList FiltersList;
  private GameObject filterPrefab;
  private string[] filterIcons;
  private UICheckedImageButton.CheckDelegate onFilterSelectCallback;
  /// <summary>
  /// Filters for the values of enum type T. T must be an enum, because Enum.GetValues throws for
  /// other types.
  /// </summary>
  private Array filterValues;
  private T selectedFilterType = default(T);

  public UIEquipmentFilters(string[] filterIcons)
  {
    this.filterIcons = filterIcons;
  }

  public T SelectedFilterType
  {
    get { return this.selectedFilterType; }
  }

  /// <summary>
  /// Basic default initializer, uses T enum and all it's values, generating
  /// filters with names from GetFilterText and icon from filterIcons[T.value.index].
  /// </summary>
  public void Initialize (UIComplexList FiltersList, GameObject filterPrefab, UICheckedImageButton.CheckDelegate onFilterSelectCallback)
  {
    this.FiltersList = FiltersList;
    this.filterPrefab = filterPrefab;
    this.onFilterSelectCallback = onFilterSelectCallback;
    filterValues = Enum.GetValues( typeof(T) );

    // filterIcons must have an entry for each enum value, in declared order, or the indexing
    // throws.
    for (int i = 0; i < filterValues.Length; i++)
    {
      T type = (T)filterValues.GetValue(i);
      AddFilter(type, GetFilterText(type), filterIcons [i]);
    }
  }

  /// <summary>
  /// Custom initializer. Allows to create custom set of filters.
  /// </summary>
  public void CustomInitialize (UIComplexList FiltersList, GameObject filterPrefab, List<T> types, UICheckedImageButton.CheckDelegate onFilterSelectCallback)
  {
    this.FiltersList = FiltersList;
    this.filterPrefab = filterPrefab;
    this.onFilterSelectCallback = onFilterSelectCallback;
    filterValues = Enum.GetValues( typeof(T) );

    // Icons are matched to the position of each entry in types, not to the enum value, so
    // filterIcons needs at least types.Count entries.
    for (int i = 0; i < types.Count; i++)
      AddFilter(types[i], GetFilterText(types[i]), filterIcons[i]);
  }

  /// <summary>
  /// Selects the specified filter type.
  /// </summary>
  public void SelectFilter (T type)
  {
    // Filters are found by their enum value, which AddFilter stores as the ID.
    ComplexItem item = FiltersList.GetItem(type);
    if (item != null && item.button != null)
    {
      UICheckedImageButton button = (UICheckedImageButton)item.button;
      button.Checked = true;
      FiltersList.ScrollToItem(item);
    }
  }

  /// <summary>
  /// Returns text for filter type.
  /// </summary>
  public string GetFilterText(T type)
  {
    return type.ToString();
  }

  /// <summary>
  /// Adds filter to filter list
  /// </summary>
  private void AddFilter (T type, string text, string iconName)
  {
    // Before Initialize has set a list, filters are dropped without an error.
    if (FiltersList == null)
      return;

    FilterListItemData data = new FilterListItemData();
    data.ID = type;
    data.Text = text;
    data.IconName = iconName;
    data.Prefab = filterPrefab;
    data.onCheck = onFilterSelect;
    FiltersList.Add(data, false);
  }

  private void onFilterSelect (UICheckedImageButton button, bool bUserInput)
  {
    // Unchecking a button fires this too; only the newly checked button updates the selection and
    // calls the callback.
    if (!button.Checked)
      return;

    selectedFilterType = (T)(button.UserData);
    if (onFilterSelectCallback != null)
      onFilterSelectCallback(button, bUserInput);
  }
}
