/*
 * Builds the filter strip and the equipment cells for the fitting screen. configureFilters picks
 * filter values by Mode: enum values mapped to item groups for the equipment, belt and inventory
 * modes, and for the store either the owned-item groups (Sell tab) or the filter list of the PVP
 * shop, the main shop or the shop owned by the current station. fillCells creates cells in a fixed
 * table order and then gives them types and inventory IDs by index, so that order must match
 * cellTypes and cellInventoryIDs. IsItemCorrespondsToCellType decides whether an item can sit in a
 * cell of a given type.
 */
#define Debug
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public partial class FittingModeControler : ItemsController
{
	#region FittingModes
		void configureFilters()
		{
			object[] filters = null;
			string[] filtersNames = null;
			string[] filtersIcons = null;

			// When PVPData is set the whole switch is skipped, so the arrays stay null and, for
			// non-store modes, the fill at the end still runs with them.
			if(PVPData == null)
			switch(Mode)
			{
				case FittingModes.EQUIPMENT:
					{
						var items = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items).ToArray();
						// Every Fitting value is kept and ordered by its group's Order; the three
						// arrays built below are parallel, so index i of each describes the same
						// filter.
						var fittingsDatas = Enum.GetValues(typeof(FittingTypes.Fitting)).Cast<FittingTypes.Fitting>().Select(a => new
						{
							fType = a,
							group = FittingTypes.GetItemGroup(a),
						}).Where(a => true).OrderBy(a => a.group.Order);
						
						filters = fittingsDatas.Select(a => a.fType).Cast<object>().ToArray();
						filtersNames = fittingsDatas.Select(a => a.group.Name).ToArray();
						filtersIcons = fittingsDatas.Select(a => a.group.Icon).ToArray();
					}
					break;

				case FittingModes.BELT:
					{
						// Belt groups are not filtered or reordered and keep the order
						// Enum.GetValues returns, which is by underlying value.
						var fittingsDatas = Enum.GetValues(typeof(FittingTypes.Belt)).Cast<FittingTypes.Belt>().Select(a => new
						{
							fType = a,
							group = FittingTypes.GetItemGroup(a),
						});
						
						filters = fittingsDatas.Select(a => a.fType).Cast<object>().ToArray();
						filtersNames = fittingsDatas.Select(a => a.group.Name).ToArray();
						filtersIcons = fittingsDatas.Select(a => a.group.Icon).ToArray();
					}
					break;
				case FittingModes.INVENTORY:
					{
						var items = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items).ToArray();
						// An inventory group is shown if any item in the inventory or ship slots
						// belongs to it, or if the group has Categories or Skins even when nothing
						// is owned.
						var fittingsDatas = Enum.GetValues(typeof(FittingTypes.Inventory)).Cast<FittingTypes.Inventory>().Select(a => new
						{
							fType = a,
							group = FittingTypes.GetItemGroup(a),
						})
						.Where(a => 
							   items.Any(b => b.Group == a.group.Group) 
							   || (a.group.Categories != null) 
							   || (a.group.Skins != null))
						.OrderBy(a => a.group.Order);
						
						filters = fittingsDatas.Select(a => a.fType).Cast<object>().ToArray();
						filtersNames = fittingsDatas.Select(a => a.group.Name).ToArray();
						filtersIcons = fittingsDatas.Select(a => a.group.Icon).ToArray();
					}
					break;
				case FittingModes.STORE:
					{
						// Sell shows a group only if the player holds a purchasable item
						// of it in the inventory or ship slots. Groups with Categories or Skins
						// are always shown.
						if(SpecialTab == SpecialTabs.Sell)
						{
							var items = PlayerContext.S.Inventory.Items.Concat(PlayerContext.S.ShipSlots.Items).ToArray();
							var fittingsDatas = Enum.GetValues(typeof(FittingTypes.Inventory)).Cast<FittingTypes.Inventory>().Select(a => new
									{
										fType = a,
										group = FittingTypes.GetItemGroup(a),
									})
							.Where(a => 
								   items.Any(b => b.Group == a.group.Group && b.Type.HaveFlag(ItemFlags.Purchasable)) 
								   || (a.group.Categories != null) 
								   || (a.group.Skins != null))
							.OrderBy(a => a.group.Order);
							
							filters = fittingsDatas.Select(a => a.fType).Cast<object>().ToArray();
							filtersNames = fittingsDatas.Select(a => a.group.Name).ToArray();
							filtersIcons = fittingsDatas.Select(a => a.group.Icon).ToArray();
							
							// Store branches call Fill themselves because the shared Fill at the
							// end is skipped for STORE.
							Filters.Fill(FiltersList, filters, filtersNames, filtersIcons, onFilterSelect);
						}
						else if(PVPMode)
						{
							Shop = TradeManager.S.PVPShop;
							
							storeFilters.Clear();
							// Two passes put filters with no entries first, then filters with
							// entries whose first entry's item type has a null or true
							// ItemGainCondition; only the first entry is checked, and Artefacts
							// filters are dropped in both passes.
							storeFilters.AddRange(Shop.I.Filters.Where(a => (a.Group != ItemGroup.Artefacts || a.Group == null) && a.EntryInfos.Count == 0));
							storeFilters.AddRange(Shop.I.Filters.Where(a => (
								(a.Group != ItemGroup.Artefacts || a.Group == null) 
								&& a.EntryInfos.Count > 0
								&& (
									Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == null 
									|| Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == true
								)
							)));
							
							Filters.Fill(FiltersList, storeFilters, onFilterSelect);
							
							// The first kept filter is marked Special; if both passes keep
							// nothing, indexing [0] throws.
							var firstFilter = storeFilters[0];
							var firstFilterData = Filters.GetFilterData(firstFilter);
							firstFilterData.Special = true;
						}
						else if(Station == null)
						{
							Shop = TradeManager.S.MainShop;
							
							storeFilters.Clear();
							storeFilters.AddRange(Shop.I.Filters.Where(a => (a.Group != ItemGroup.Artefacts || a.Group == null) && a.EntryInfos.Count == 0));
							storeFilters.AddRange(Shop.I.Filters.Where(a => (
								(a.Group != ItemGroup.Artefacts || a.Group == null) 
								&& a.EntryInfos.Count > 0
								&& (
									Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == null 
									|| Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == true
								)
							)));
							
							Filters.Fill(FiltersList, storeFilters, onFilterSelect);
							
							var firstFilter = storeFilters[0];
							var firstFilterData = Filters.GetFilterData(firstFilter);
							firstFilterData.Special = true;
						}
						else
						{
							// First throws when no shop has an owner matching both the station's
							// Type and TemplateID.
							Shop = TradeManager.S.Shops.First(a => a.I.Owners != null && a.I.Owners.Any(b => b.Type == Station.Type && b.TemplateID == Station.TemplateID));
							
							storeFilters.Clear();
							storeFilters.AddRange(Shop.I.Filters.Where(a => (a.Group != ItemGroup.Artefacts || a.Group == null) && a.EntryInfos.Count == 0));
							storeFilters.AddRange(Shop.I.Filters.Where(a => (
								(a.Group != ItemGroup.Artefacts || a.Group == null) 
								&& a.EntryInfos.Count > 0
								&& (
									Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == null 
									|| Data.EditorParsedData.S.ItemTypes[ItemUtility.ItemReferences[a.EntryInfos.First().TemplateID].Type].ItemGainCondition == true
								)
							)));
							
							Filters.Fill(FiltersList, storeFilters, onFilterSelect);
							
							var firstFilter = storeFilters[0];
							var firstFilterData = Filters.GetFilterData(firstFilter);
							firstFilterData.Special = true;
						}
					}
					break;
			}
			
			// Only the enum-based modes reach this shared fill.
			if(Mode != FittingModes.STORE)
				Filters.Fill(FiltersList, filters, filtersNames, filtersIcons, onFilterSelect);
		}
		
	#endregion
		
	#region Cells
	/// <summary>
	/// Adds 4+4+4+4+2+2 = 20 cells to equipmentCellsList in this table order, then assigns types
	/// and IDs by position, so entry i of cellTypes and cellInventoryIDs goes to the i-th cell
	/// created here; both arrays and the list need at least cellTypes.Length entries.
	/// </summary>
	void fillCells()
	{
		addCells(FirstLeftCellsTable, 4);
		addCells(SecondLeftCellsTable, 4);
		addCells(FirstRightCellsTable, 4);
		addCells(SecondRightCellsTable, 4);
		addCells(BottomLeftCellsTable, 2);
		addCells(BottomRightCellsTable, 2);
		
		// Without a player context the cells exist but keep their default type and inventory ID.
		if(PlayerContext.S == null)
			return;
		
		for(var i = 0 ; i < cellTypes.Length ; i++) 
		{
			equipmentCellsList[i].CellType = cellTypes[i];
			equipmentCellsList[i].InventoryID = cellInventoryIDs[i];
		}
	}
	
	/// <summary>
	/// Each cell shares the click handler for enabled and disabled clicks, so clicks on disabled
	/// cells reach onCellClick too; the table is repositioned once after all cells are added so it
	/// lays them out.
	/// </summary>
	void addCells(UITable table, int amount)
	{
		for(var i = 0 ; i < amount ; i++)
		{
			var cell = UITools.AddUIObject<UIEquipmentCell>(table.gameObject, this.equipmentCellPrefab);
			cell.onClick = onCellClick;
			cell.onCheck = onCellCheck;
			cell.onDisabledClick = onCellClick;
			cell.ForceCallbacks = true;
			equipmentCellsList.Add(cell);
		}
		
		table.Reposition();
	}

	/// <summary>
	/// Afterburner, Expanders and Drill cells accept only WarpDrive, CargoExtender and LaserDrill
	/// items respectively; any other cell type accepts an item only if it is none of those three
	/// types and its group equals the cell type converted by Useful.CastEnum. Example: an
	/// Afterburner cell with a WarpDrive gives true by the first clause, but with any other item
	/// every clause fails, because the last one requires the cell not to be Afterburner.
	/// </summary>
	bool IsItemCorrespondsToCellType(Item item, UIEquipmentCell.CellTypes ctype)
	{
		return (ctype == UIEquipmentCell.CellTypes.Afterburner && item.Type == ItemType.WarpDrive) 
					|| (ctype == UIEquipmentCell.CellTypes.Expanders && item.Type == ItemType.CargoExtender) 
					|| (ctype == UIEquipmentCell.CellTypes.Drill && item.Type == ItemType.LaserDrill) 
					|| ((ctype != UIEquipmentCell.CellTypes.Afterburner && item.Type != ItemType.WarpDrive) 
						&& (ctype != UIEquipmentCell.CellTypes.Expanders && item.Type != ItemType.CargoExtender) 
						&& (ctype != UIEquipmentCell.CellTypes.Drill && item.Type != ItemType.LaserDrill) 
						&& item.Group == Useful.CastEnum<ItemGroup>(ctype));
	}
	#endregion
}
