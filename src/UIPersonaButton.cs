/// <summary>
/// A checkable button shows a persona portrait. A non-null TextureName loads the portrait from the
/// quality-dependent Personas texture folder and shows it, while null hides and unloads it.
/// </summary>
public class UIPersonaButton : UICheckedImageButton {
    public UITexture IconTexture;
    public UIPersonaButton() {}
    public string TextureName {
        set {
            this.IconTexture.Visible = value != null;
            if (value != null) {
                UITexturesManager.LoadTexture(this.IconTexture, "Textures/" + UIQuality.GetPath(true) + "/Personas/", value, null, true);
                this.IconTexture.MarkAsChangedLite();
            } else {
                UITexturesManager.UnloadTexture(this.IconTexture);
            }
        }
    }
}
