/*
 * Declares an internal contract that only reports whether an action has ended.
 */
namespace BossAI.Actions
{
    internal interface IEndable
    {
        bool HasEnded { get; }
    }
}
