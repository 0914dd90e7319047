public class UIIndicatorButton : UICheckedImageButton {
    public UICellularProgressBar Shields;
    public UICellularProgressBar Health;
    public UISlicedProgressBar Energy;
    public UIIndicatorButton() {}
    /// <summary>
    /// Only the Health bar is passed to the shared ship-info update.
    /// </summary>
    public void UpdateInfo(Ship target) {
        UIIngameObjectsController.UpdateShipInfo(target, this.Health);
    }
}
