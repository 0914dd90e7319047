/*
 * Shows one consumable slot on a belt: Empty picks the background and plate phase from Quality,
 * and Visible shows or hides all four widgets through their alpha.
 */
using UnityEngine;

public class BeltConsumable : MonoBehaviour
{
    /// <summary>
    /// Order matters, because the numeric value of each entry is the phase shown by Background and
    /// Plate.
    /// </summary>
    private enum BackgroundTypes
    {
        CONSUMABLE_COMMON,
        CONSUMABLE_ADVANCED,
        CONSUMABLE_RARE,
        EMPTY
    }

    public ItemQuality Quality { get; set; }

    public UISprite Background;
    public UISprite Icon;
    public UISprite Plate;
    public UILabel Quantity;

    private bool bEmpty;

    public bool Empty { get { return bEmpty; } 
        set
        {
            // Quality is read only here, so it must be set before Empty for the phase to match; a
            // quality without a case keeps the EMPTY look.
            bEmpty = value;
            BackgroundTypes backgroundType = BackgroundTypes.EMPTY;
            if (!bEmpty)
            {
                switch (Quality)
                {
                    case ItemQuality.Advanced:
                        backgroundType = BackgroundTypes.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        backgroundType = BackgroundTypes.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        backgroundType = BackgroundTypes.CONSUMABLE_RARE;
                        break;
                }
            }

            Background.Phase = (int)backgroundType;
            Plate.Phase = (int)backgroundType;
        }
    }

    public string IconName { get { return Icon.spriteName; } set { Icon.spriteName = value; } }

    private bool bVisible = true;

    public bool Visible
    {
        get { return bVisible; }
        set
        {
            // Hidden widgets keep their sprites and text; only alpha changes.
            bVisible = value;
            Background.alpha = bVisible ? 1 : 0;
            Icon.alpha = bVisible ? 1 : 0;
            Plate.alpha = bVisible ? 1 : 0;
            Quantity.alpha = bVisible ? 1 : 0;
        }
    }
}
