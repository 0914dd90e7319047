/// <summary>
/// Holds a completion icon and an image; adds no behavior of its own.
/// </summary>
public class UIFreespaceActionButton : UIComplexImageButton {
    public UISprite CompletionIcon;
    public UITexture Image;
    public UIFreespaceActionButton() {}
}
