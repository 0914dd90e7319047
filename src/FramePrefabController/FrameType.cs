/*
 * Lists frame kinds for friendly, hostile, destination and static targets, plus three minimap
 * variants.
 */
namespace FramePrefabController
{
    public enum FrameType
    {
        Friendly,
        Hostile,
        Destination,
        Static,
        MiniMap_Friendly,
        MiniMap_Hostile,
        MiniMap_Object
    }
}
