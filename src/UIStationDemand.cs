/*
 * Fills one station row with demand, price, fuel cost and profit. Any value of zero or less shows
 * "-" and hides its icon. The comparison icon takes its phase from the enum and follows the right
 * end of the price label, keeping the gap measured in Awake.
 */
using UnityEngine;

public class UIStationDemand : MonoBehaviour
{
	public enum ComparisonTypes
	{
		BETTER,
		WORSE,
		NONE
	}

	public UISprite Background;
	public UISprite DemandIcon;
	public UISprite PriceIcon;
	public UISprite FuelIcon;
	public UISprite ProfitIcon;
	public UISprite ComparisonIcon;
	public UILabel StationTitleLabel;
	public UILabel DemandLabel;
	public UILabel PriceLabel;
	public UILabel FuelLabel;
	public UILabel ProfitLabel;


	private float xComparisonIconOffset;


	public void SetData(string name, int amount, int price, float fuelcost, int profit, ComparisonTypes comparisonType)
	{
		StationTitleLabel.text = name;
		setField(DemandLabel, DemandIcon, amount);
		setField(PriceLabel, PriceIcon, price);
		// The cast truncates toward zero, so a fuel cost of 0.9 shows as "-".
		setField(FuelLabel, FuelIcon, (int)fuelcost);
		setField(ProfitLabel, ProfitIcon, profit);
		setPriceComparison(comparisonType);
	}

	public void SetNullData()
	{
		StationTitleLabel.text = Localization.Instance.Get("DemandWindow.NoInfo");
		setField(DemandLabel, DemandIcon, 0);
		setField(PriceLabel, PriceIcon, 0);
		setField(FuelLabel, FuelIcon, 0);
		setField(ProfitLabel, ProfitIcon, 0);
		setPriceComparison(ComparisonTypes.NONE);
	}

	private void setField(UILabel label, UISprite icon, int val)
	{
		label.text = val > 0 ? val.ToString() : "-";
		icon.Visible = val > 0;
	}

	private void setPriceComparison(ComparisonTypes iconType)
	{
		// The phase is the enum's position: BETTER 0, WORSE 1, NONE 2.
		ComparisonIcon.Phase = (int)iconType;
		UITools.RepositionX(ComparisonIcon.cachedTransform, PriceLabel.cachedTransform.localPosition.x + UITools.getLabelWidth(PriceLabel) + xComparisonIconOffset);
	}

	private void Awake()
	{
		// Example: icon at x 150, price label at x 100 and 40 wide gives an offset of 10; a later
		// 60-wide price puts the icon at 170.
		xComparisonIconOffset = ComparisonIcon.cachedTransform.localPosition.x - PriceLabel.cachedTransform.localPosition.x - UITools.getLabelWidth(PriceLabel);
	}
}
