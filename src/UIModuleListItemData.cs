/*
 * Backs one module entry in a list: the row shows its item in equipment mode next to the currently
 * selected buff charge, and pressing its action button makes this stack the selected charge and
 * opens the modules screen.
 */
using UnityEngine;

/// <summary>
/// Отображает 1 объект типа UIModuleButton
/// </summary>
public class UIModuleListItemData : UIFittingListItemData
{
    public IItemStack ItemStack;

	public override void onSetData(UIComplexImageButton button)
	{
		var _button = (UIEquipmentButton)button;
		equipmentPanel = _button.EquipmentPanel;

		equipmentPanel.Mode = FittingModeControler.FittingModes.EQUIPMENT;

		equipmentPanel.PrefabOverride = "Prefabs/UI/Fitting/FittingEquipmentFeature";
		equipmentPanel.QuestBackground.Visible = false;

		// With no selected charge, null is passed as the second item.
		Item selectedBuffCharge = BattleModeController.Instance.SelectedBuffCharge != null ? BattleModeController.Instance.SelectedBuffCharge.BaseItem : null;
		equipmentPanel.SetItemData(
			true,
			false,
			item,
			selectedBuffCharge);
	}

    public override GameObject onClick(string objectName)
	{
        if (this == UIVirtualListItemData.PushedListItem)
        {
            if (bPressedActionButton && equipmentPanel != null && equipmentPanel.ActionButton.name == objectName && canPressActionButton(objectName))
            {
                // The charge is selected before the transition starts, and the modules button is
                // checked to match.
                BattleModeController.Instance.SelectedBuffCharge = ItemStack;
                BattleModeController.Instance.View.ModulesButton.Checked = true;
                UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
                UITransitionManager.Instance.StartTransition<ModulesController>();
                return equipmentPanel.ActionButton.gameObject;
            }
        }

        return null;	
	}
}
