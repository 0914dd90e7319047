/// <summary>
/// The settings window's checkboxes, by their position among the window's checkbox children.
/// </summary>
public enum Options
{
    SPEED_UP,
    CONTRACT_TRACKING,
    INTRO
}
