// Stands in for the Dialogue System plug-in's namespace, which src/CinematicState.cs names in a using line;
// no code here calls any of its members, so the namespace is all there is.
namespace PixelCrushers.DialogueSystem
{
}
