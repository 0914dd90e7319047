public class UIHalloweenEquipmentButton : UIEquipmentButton {
    public UISprite CompletionIcon;
    public UIHalloweenEquipmentButton() {}
    /// <summary>
    /// Write-only; sets the completion icon's visibility directly.
    /// </summary>
    public bool ShowCompletionIcon {
        set { this.CompletionIcon.Visible = value; }
    }
}
