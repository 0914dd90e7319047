/// <summary>
/// Base panel that exposes a single label for callers to set.
/// </summary>
public class UILabelPanel : UIBasePanel
{
	public UILabel Label;
}
