using UnityEngine;


/// <summary>
/// List row for one rank entry; it has no click or refresh behaviour.
/// </summary>
public class UIRankInfoListItemData : UIVirtualListItemData
{
	public ReputationInfo rankItem;

	/// <summary>
	/// Отображает 1 элемент списка на экране. Если items.count = 10 - вызовется 10 раз
	/// </summary>
	public override void onSetData(UIComplexImageButton button)
	{
		// The button must be a UIRankInfoButton or the cast throws.
		var rankInfo = (UIRankInfoButton)button;
		rankInfo.SetData(rankItem);
	}

	/// <summary>
	/// Обновить кнопку при нажатии на неё
	/// </summary>
	public override void onRefresh(bool bFull)
	{
	}

	/// <summary>
	/// Кнопка нажата
	/// </summary>
	public override GameObject onClick(string objectName)
	{
		return null;
	}
}
