/// <summary>
/// Declares an empty abstract base class with no members of its own.
/// </summary>
public abstract class SavedNavigatorInfo
{

}
