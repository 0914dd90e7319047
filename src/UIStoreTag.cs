/*
 * Shows a store tag badge for an item: SetItemData maps the item's shop tag to localized text and
 * a phase, hides every part when the tag has no case, and splits the text across two labels at
 * line breaks. A single line moves to CentralLabelPosition, while two lines use the first label's
 * position captured in Awake.
 */
using UnityEngine;

public class UIStoreTag : MonoBehaviour
{
	/// <summary>
	/// Splits on CRLF, LF, and the two-character text backslash-n.
	/// </summary>
	private string[] delimeters = new string[] { "\r\n", "\n", "\\n" };

	/// <summary>
	/// Order matters, because the numeric value of each entry is the phase of the background and
	/// both labels.
	/// </summary>
	private enum TagType
	{
		ACTION,
		BEST_BUY,
		FRIENDLY_ADVICE,
		HIT,
		NEW,
		SALE,
		TOP_SALES
	}

	public bool Visible
	{
		get
		{
			return Background.alpha == 1;
		}
		set {
			float alpha = value ? 1f : 0f;
			Background.alpha = alpha;
			FirstLabel.SetColorAlpha(alpha);
			SecondLabel.SetColorAlpha(alpha);
		}
	}

	public void SetItemData(Item item)
	{
		string labelText = string.Empty;
		TagType type = TagType.NEW;
		switch (item.StoreTags)
		{
			case ShopItemTags.New:
				labelText = Localization.Instance.Get("Store.Tags.New");
				type = TagType.NEW;
				break;
			case ShopItemTags.Sale:
				labelText = Localization.Instance.Get("Store.Tags.Sale");
				type = TagType.SALE;
				break;
			case ShopItemTags.Hit:
				labelText = Localization.Instance.Get("Store.Tags.Hit");
				type = TagType.HIT;
				break;
			case ShopItemTags.Hot:
				labelText = Localization.Instance.Get("Store.Tags.Hot");
				type = TagType.ACTION;
				break;
			case ShopItemTags.BestBuy:
				labelText = Localization.Instance.Get("Store.Tags.BestBuy");
				type = TagType.BEST_BUY;
				break;
			case ShopItemTags.TopSale:
				labelText = Localization.Instance.Get("Store.Tags.TopSale");
				type = TagType.TOP_SALES;
				break;
			case ShopItemTags.FriendsBuy:
				labelText = Localization.Instance.Get("Store.Tags.FriendsBuy");
				type = TagType.FRIENDLY_ADVICE;
				break;
		}

		if (type == TagType.ACTION)
		{
			// Hot items get the discount on a second line, e.g. a discount of 15 adds "-15%" under
			// the tag text.
			if (item.StoreDiscount > 0)
			{
				labelText += "\n-" + item.StoreDiscount + "%";
			}
		}

		FirstLabel.Visible = labelText.Length > 0;
		SecondLabel.Visible = labelText.Length > 0;
		Background.Visible = labelText.Length > 0;
		if (labelText.Length > 0)
		{
			int phaseIndex = (int)type;
			FirstLabel.Phase = phaseIndex;
			SecondLabel.Phase = phaseIndex;
			Background.Phase = phaseIndex;
		}

		if (labelText.Length == 0)
		{
			FirstLabel.text = string.Empty;
			SecondLabel.text = string.Empty;
		}
		else
		{
			string[] labels = labelText.Split(delimeters, System.StringSplitOptions.RemoveEmptyEntries);

			// If the text yields no non-empty pieces, both labels end up empty and the first is
			// still centred.
			bool bSingleLabel = labels.Length <= 1;

			FirstLabel.Initialize();
			FirstLabel.text = labels.Length > 0 ? labels[0] : string.Empty;
			SecondLabel.text = labels.Length > 1 ? labels[1] : string.Empty;

			// if single label - set the central position
			float x = bSingleLabel ? CentralLabelPosition.x : DefaultFirstLabelPosition.x;
			float y = bSingleLabel ? CentralLabelPosition.y : DefaultFirstLabelPosition.y;
			UITools.RepositionXY(FirstLabel.cachedTransform, x, y, true);
		}
	}

	public Vector2 CentralLabelPosition;
	private Vector2 DefaultFirstLabelPosition;

	/// <summary>
	/// Captured before any SetItemData so the two-line position survives later recentring.
	/// </summary>
	private void Awake()
	{
		DefaultFirstLabelPosition.x = this.FirstLabel.cachedTransform.localPosition.x;
		DefaultFirstLabelPosition.y = this.FirstLabel.cachedTransform.localPosition.y;
	}

	public UISprite Background;

	public UILabel FirstLabel;

	public UILabel SecondLabel;
}
