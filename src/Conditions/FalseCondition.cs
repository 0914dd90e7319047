/*
 * Never passes; Condition uses it for unknown types and for empty arrays when trueIfNull is false.
 */
namespace Conditions
{
    internal class FalseCondition : Condition
    {
        public FalseCondition()
        {
        }

        public override bool Evaluate(object context)
        {
            return false;
        }
    }
}
