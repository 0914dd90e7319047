/*
 * Wraps one entry in a contract list. The entry is either not yet taken, with static info only, or
 * taken, with its live ContractGameEvent, and it carries the index it was received at. Reward
 * figures come from the static reward list. Status maps the taken event's state to a UI status.
 * Complete and Extend forward to TakenContract, which is null for the not-taken constructor.
 */
using System.Linq;
using Actions;
using Rewards;

public class ListedContract
{
    public ListedContract(GameEventStaticInfo notTaken, int receivedIndex)
    {
        I = notTaken;
        IsTaken = false;
        ReceivedIndex = receivedIndex;
    }

    public ListedContract(ContractGameEvent taken, int receivedIndex)
    {
        TakenContract = taken;
        I = taken.I;
        IsTaken = true;
        ReceivedIndex = receivedIndex;
    }

    public ContractGameEvent TakenContract { get; private set; }

    public GameEventStaticInfo I { get; private set; }

    public bool IsTaken { get; private set; }

    public int ReceivedIndex { get; private set; }

    public int Exp
    {
        get
        {
            // Gives 0 when there is no experience reward. SingleOrDefault throws if there are two.
            var exp = I.Reward.Rewards.OfType<ExperienceReward>().SingleOrDefault();
            return exp == null ? 0 : exp.GetNumericValue();
        }
    }

    public int Money
    {
        get
        {
            var exp = I.Reward.Rewards.OfType<GameMoneyReward>().SingleOrDefault();
            return exp == null ? 0 : exp.GetNumericValue();
        }
    }

    public int NumItemsInReward
    {
        // Counts direct ItemRewards plus ItemRewards one level inside each MultipleRewards. For
        // example, 2 direct items plus a bundle of one item and money gives 3.
        get { return I.Reward.Rewards.OfType<ItemReward>().Count() + I.Reward.Rewards.OfType<MultipleRewards>().Sum(a => a.Rewards.Count(b => b is ItemReward)); }
    }

    public UIContractButton.ContractStatus Status
    {
        get
        {
            if (IsTaken)
            {
                // Completion is checked before expiry, so a completed contract past its time still
                // shows COMPLETED.
                if (TakenContract.IsAllTasksCompleted)
                {
                    return UIContractButton.ContractStatus.COMPLETED;
                }
                if (TakenContract.IsExpired)
                {
                    return UIContractButton.ContractStatus.OVERDUE;
                }
                return UIContractButton.ContractStatus.ACTIVE;
            }

            return UIContractButton.ContractStatus.NORMAL;
        }
    }

    /// <summary>
    /// Registers the contract, launches the event by ID and copies ReceivedIndex onto it. This
    /// wrapper stays marked as not taken.
    /// </summary>
    public ContractGameEvent Take()
    {
        EventsManager.S.Contracts.TakeContract(I);
        var ev = (ContractGameEvent) EventsManager.S.LaunchEvent(I.ID);
        ev.ReceivedIndex = ReceivedIndex;
        return ev;
    }

    public void Complete()
    {
        TakenContract.TakeReward();
    }

    public void Extend()
    {
        TakenContract.Extend();
    }
}
