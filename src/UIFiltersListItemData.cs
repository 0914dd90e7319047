/*
 * List entry data for one filter button: it writes ID, text and icon to the button and forwards
 * selection changes to onSelect.
 */
using UnityEngine;

public class UIFiltersListItemData : UIVirtualListSelectedItemData
{
  public UIFiltersListItemData.FilterSelectDelegate onSelect;
  public string Text;
  public string IconName;
  public bool Special;

  public override void onSetData(UIComplexImageButton button)
  {
    UIFilterButton uiFilterButton = (UIFilterButton) button;
    // UserData carries ID, which UIFilters reads back as the selected filter type.
    uiFilterButton.UserData = this.ID;
    base.onSetData((UIComplexImageButton) uiFilterButton);
    uiFilterButton.SetText(this.Text);
    uiFilterButton.Special = this.Special;
    // Special buttons keep their own layer-1 sprite.
    if (this.Special)
      return;
    uiFilterButton.SetAllLayersSprite(1, this.IconName);
  }

  protected override void onSelectionChange(UICheckedImageButton checkedButton, bool bUserInput)
  {
    if (this.onSelect == null)
      return;
    this.onSelect(checkedButton);
  }

  public override void onRefresh(bool bFull)
  {
  }

  public delegate void FilterSelectDelegate(UICheckedImageButton button);
}
