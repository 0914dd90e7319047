/*
 * Button carrying a header and a body text label, without added logic.
 */
using UnityEngine;

public class UITermsButton : UIComplexImageButton {

	public UILabel HeaderLabel;
	public UILabel TextLabel;
}
