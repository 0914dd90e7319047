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
            SkipSecondExecution = t["input.bool.1"].ValueDefaultIfNull<bool>();
        }

        public float Probability { get; private set; }
        public bool SkipSecondExecution { get; private set; }

        protected abstract void ScanningExecute();

        /// <summary>
        /// Attaches the scan to the object that launched the event, so each later scan of that
        /// object rolls Probability.
        /// </summary>
        public override void Execute(GameEvent source)
        {
            source.Source.ScanningAction = this;
            source.Source.LastScannedActionLaunched = false;
        }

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
