/// <summary>
/// Phases of a list button that has a normal and a pressed look, numbered like the state indexes
/// of UIComplexImageButton.
/// </summary>
public enum ButtonPhases
{
	NORMAL = UIComplexImageButton.NormalIndex,
	PRESSED = UIComplexImageButton.PushedIndex,
}
