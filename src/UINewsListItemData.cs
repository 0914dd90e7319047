using UnityEngine;


/// <summary>
/// List row for one news entry; it has no click or refresh behaviour.
/// </summary>
public class UINewsListItemData : UIVirtualListItemData
{
	public NewsItem newsItem;

	/// <summary>
	/// Отображает 1 элемент списка на экране. Если items.count = 10 - вызовется 10 раз
	/// </summary>
	public override void onSetData(UIComplexImageButton button)
	{
        // The button must be a UINewsStandButton or the cast throws.
        UINewsStandButton n = (UINewsStandButton)button;
        n.SetData(newsItem);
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
