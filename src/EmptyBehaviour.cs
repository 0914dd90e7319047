/// <summary>
/// A behaviour with no logic of its own: it gives a plain game object (such as a ship's wreck) the
/// shim that lets camera tracking follow it.
/// </summary>
public class EmptyBehaviour : MonoBehaviorShimInterface
{
}
