using UnityEngine;


/// <summary>
/// One wrapped line of a legal or notice text: shown in the header label of the row for a header,
/// in its text label otherwise; the other label is left empty. Rows take no clicks.
/// </summary>
public class UITermsListItemData : UIVirtualListItemData
{
	public bool bHeader;
	public string text;

	public override void onSetData(UIComplexImageButton button)
	{
		UITermsButton termsButton = (UITermsButton)button;
		termsButton.HeaderLabel.text = bHeader ? text : string.Empty;
		termsButton.TextLabel.text = bHeader ? string.Empty : text;
	}

	public override void onRefresh(bool bFull)
	{
	}

	public override GameObject onClick(string objectName)
	{
		return null;
	}
}
