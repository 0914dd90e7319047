/// <summary>
/// Battle button of the current ability combo: a cooldown button whose icon is an ability texture
/// (TexturesFolderName); the battle controller shows it while a combo is in progress.
/// </summary>
public class UIComboButton : UIBattleCooldownButton
{
}
