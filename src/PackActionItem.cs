using UnityEngine;
using Items;

/// <summary>
/// One item of a pack offer: a ship picture (IconTexture) or an item sprite (Icon) on a frame for
/// its quality, with a quantity label. A custom icon shows a named sprite instead of an item.
/// </summary>
public class PackActionItem : MonoBehaviour
{
	/// <summary>
	/// Values are Frame phases, so their order must match the atlas frames.
	/// </summary>
	private enum FrameTypes
	{
		EQUIPMENT_COMMON = 0,
		EQUIPMENT_ADVANCED = 1,
		EQUIPMENT_RARE = 2,
		CONSUMABLE_COMMON = 3,
		CONSUMABLE_ADVANCED = 4,
		CONSUMABLE_RARE = 5,
	}

	public UITexture IconTexture;
	public UISprite Icon;
	public UISprite Frame;
	public UILabel QuantityLabel;

	private Item currentItem;

	public Item CurrentItem
	{
		get { return currentItem; }
		set
		{
			currentItem = value;

			// Ships are drawn from their picture, every other item from its atlas sprite.
			bool bShip = value is PackagedShip;
			IconTexture.Visible = bShip;
			Icon.Visible = !bShip;
			if (bShip)
			{
				UITexturesManager.LoadTexture(IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Ships/", value.Icon, "noIcon", true);
				IconTexture.MarkAsChangedLite();
			}
			else
			{
				Icon.spriteName = value.Icon;
				Icon.MakePixelPerfect();
			}

			if (Frame != null)
				Frame.Phase = (int)getFrameType(value);
		}
	}

	public string CustomIcon
	{
		set
		{
			currentItem = null;
			IconTexture.Visible = false;
			Icon.Visible = true;
			Icon.spriteName = value;
			Icon.MakePixelPerfect();
		}
	}

	public string Quantity
	{
		get { return QuantityLabel.text; }
		set { QuantityLabel.text = value; }
	}

	private static FrameTypes getFrameType(Item item)
	{
		bool bEquipment = item.IsEquipmentIcon;
		switch (item.Quality)
		{
			case ItemQuality.Advanced:
				return bEquipment ? FrameTypes.EQUIPMENT_ADVANCED : FrameTypes.CONSUMABLE_ADVANCED;
			case ItemQuality.Rare:
				return bEquipment ? FrameTypes.EQUIPMENT_RARE : FrameTypes.CONSUMABLE_RARE;
			default:
				return bEquipment ? FrameTypes.EQUIPMENT_COMMON : FrameTypes.CONSUMABLE_COMMON;
		}
	}

	private void OnDestroy()
	{
		// Releases the ship picture loaded through CurrentItem.
		UITexturesManager.UnloadTexture(IconTexture);
	}
}
