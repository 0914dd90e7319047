/*
 * Base for tasks that finish after reaching a target count, with CountTaskProgress tracking
 * progress. The price to buy completion scales with how much of Count remains.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class CountTask : TaskStaticInfo
    {
        [JsonProperty("input.number.1")]
        public int Count { get; protected set; }

        public override TaskProgress CreateProgress()
        {
            return new CountTaskProgress(this);
        }

        public virtual bool IsAutoCompleting
        {
            get { return true; }
        }


        public override int GetBuyCompletionPrice(TaskProgress progress)
        {
            // Money times remaining count over Count: 100 money, Count 3, progress 1 gives 200 / 3
            // = 66.67, floored to 66.
            float price = (float)(MoneyForCompletion * (Count - ((CountTaskProgress)progress).Count)) / (float)Count;
            // Zero stays 0, a fraction below one becomes 1, and other values are floored.
            return price == 0 ? 0 : price < 1 ? 1 : Mathf.FloorToInt(price);
        }

        public override bool BuyCompletion(int price, TaskProgress progress)
        {
            if (base.BuyCompletion(price, progress))
            {
                ((CountTaskProgress)progress).Increase(Count - ((CountTaskProgress)progress).Count);
                return true;
            }
            return false;
        }
    }
}
