using System;
using System.Linq;


using Newtonsoft.Json;
using UnityEngine;

namespace Events
{
	public class CountTaskProgress : TaskProgress
	{
		public CountTaskProgress() : base() {}

		public CountTaskProgress(TaskStaticInfo info) : base(info)
		{
			Count = 0;

			// The auto-complete flag is also refreshed in LoadStaticInfo.
			this.isAutoCompleting = ((Events.TaskStaticInfos.CountTask) info).IsAutoCompleting;
		}

		[JsonProperty]
		public int Count { get; private set; }

		public int NeededCount
		{
			get
			{
				return ((Events.TaskStaticInfos.CountTask) I).Count;
			}
		}

		public void Increase(int amount)
		{
			if (this.Event is ContractGameEvent && ((ContractGameEvent) this.Event).IsExpired)
				return;

			// Clamped at the needed count: with Count 8 of 10, Increase(5) gives 10. The task
			// completes on its own only when auto-completing, and negative amounts can lower the
			// count.
			Count = Math.Min(Count + amount, NeededCount);

			if (Count == NeededCount && this.isAutoCompleting)
			{
				Complete();
			}
		}

		public void ResetCount()
		{
			Count = 0;
		}

		public override void LoadStaticInfo(TaskStaticInfo info)
		{
			base.LoadStaticInfo(info);
			
			this.isAutoCompleting = ((Events.TaskStaticInfos.CountTask) info).IsAutoCompleting;
			
			// Re-clamps when the loaded definition needs fewer: a saved 12 with 10 needed becomes
			// 10.
			Count = Math.Min(Count, NeededCount);
		}
		
		public override string ProgressString
		{
			get
			{
				// Always computed from live values and never uses the frozen snapshot.
				return Count + " / " + NeededCount;
			}
		}
		
		private bool isAutoCompleting = false;
	}
	
	public class FinishDialogTaskProgress : TaskProgress
	{
		public FinishDialogTaskProgress() : base() {}
		
		public FinishDialogTaskProgress(TaskStaticInfo info) : base(info) {}
		
		public bool IsFinishDialogPlayed { get; set; }
		public bool IsFinishDialogStartedPlaying { get; set; }
	}

	public class TradeItemsProgress : TaskProgress
	{
		public TradeItemsProgress() : base() {}

		public TradeItemsProgress(Events.TaskStaticInfos.TradeItems info) :
			  base(info)
		{
		}

		[JsonProperty]
		public int ItemsBought { get; set; }

		[JsonProperty]
		public int ItemsSold { get; set; }

		public bool AllBought
		{
			get
			{
				// True only on exact equality with the definition's amount.
				return ItemsBought == ((Events.TaskStaticInfos.TradeItems) I).Amount;
			}
		}

		public void Buy(int amount)
		{
			int needed = ((Events.TaskStaticInfos.TradeItems) I).Amount;

			ItemsBought = Math.Min(needed, ItemsBought + amount);
		}

		public void Sell(int amount)
		{
			int needed = ((Events.TaskStaticInfos.TradeItems) I).Amount;

			// Sales are capped by both purchases and the target. With 5 needed, 3 bought and 2
			// sold, Sell(4) gives min(3, min(5, 6)) = 3, and the task completes only once sales
			// reach 5.
			ItemsSold = Math.Min(ItemsBought, Math.Min(needed, ItemsSold + amount));

			if (ItemsSold == needed)
			{
				Complete();
			}
		}
	}

	public class TransportItemsProgress : TaskProgress
	{
		public TransportItemsProgress() : base() {}

		public TransportItemsProgress(Events.TaskStaticInfos.TransportItems info) : base(info)
		{
		}

		[JsonProperty]
		public bool WasTaken { get; set; }
	}
}
