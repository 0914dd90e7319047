/// <summary>
/// A persona selection row that sets the button's texture from the player's selection-window image
/// before the base selection setup; refresh does nothing, so the image changes only when data is
/// set again.
/// </summary>
public class UIPersonasListItemData : UIVirtualListSelectedItemData
{
    public PlayerStaticInfo PlayerInfo;

    public override void onSetData(UIComplexImageButton button)
    {
        UIPersonaButton personaButton = (UIPersonaButton)button;
        personaButton.TextureName = PlayerInfo.PlayerSelectionWindowImage;
        base.onSetData(button);
    }

    public override void onRefresh(bool bFull)
    {
    }
}
