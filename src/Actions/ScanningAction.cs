using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public abstract class ScanningAction : Action
    {
        public ScanningAction(JToken t)
        {
            // The chance is entered as a percentage, so 30 becomes 0.3.
            Probability = t["input.number.1"].Value<float>() * 0.01f;
            SkipSecondExecution = t["input.bool.1"].ValueDefaultIfNull();
        }

        public float Probability { get; private set; }
        public bool SkipSecondExecution { get; private set; }

        protected abstract void ScanningExecute();

        public void ScanningCheck()
        {
            // Random.value can be 1, so a probability of 1 can still miss on that rare roll.
            if (Random.value < Probability)
            {
                ScanningExecute();
            }
        }
    }
}
