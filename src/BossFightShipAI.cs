/*
 * Drives one boss ship through the controller's phases, taking at most one step per call, gated by
 * the shared NextAttackTime. Each turn it first runs its queued long-term actions once each, then
 * walks the current main action list until an action reports success. The controller calls
 * ResetForNewTurn and ResetForNewPhase to reopen or clear this state.
 */
using System.Collections.Generic;
using System.Linq;

public class BossFightShipAI : ShipAI
{
    private int shipIndex;
    public List<BossAIAction> LongTermActions = new List<BossAIAction>();
    private bool didMainAction;
    private int longTermActionIndex;

    private BossAI.ActionsList currentActionsList;
    private int currentActionIndex;

    public BossFightShipAI(BattleShip ship, int index)
        : base(ship)
    {
        shipIndex = index;
        // Starts idle, so nothing runs until the controller calls ResetForNewTurn.
        didMainAction = true;
    }

    public override void Update()
    {
        if (didMainAction || SpaceTime.time < BossAIController.S.NextAttackTime)
        {
            return;
        }

        if (Ship.Target.IsNullOrDead())
        {
            SelectTarget();
        }

        if (longTermActionIndex < LongTermActions.Count)
        {
            var action = LongTermActions[longTermActionIndex];
            action.Execute(Ship);
            BossAIController.S.NextAttackTime += 1.0f;
            // Long-term actions must implement IEndable. Ended ones are removed and the index
            // stepped back, so with [A, B] and A ended, the index goes 0, then -1, then 0, and B
            // runs next.
            if (((BossAI.Actions.IEndable)action).HasEnded)
            {
                LongTermActions.RemoveAt(longTermActionIndex);
                longTermActionIndex--;
            }
            longTermActionIndex++;
            return;
        }

        if (BossAIController.S.CurrentPhase == null)
        {
            return;
        }
        if (currentActionsList == null || !currentActionsList.Condition)
        {
            SetActionsList();
        }

        // When the list is exhausted, a non-looped phase asks the controller to end it, and a
        // looped one picks a list again and starts from its first action.
        if (currentActionIndex == currentActionsList.Actions.Length)
        {
            if (!BossAIController.S.CurrentPhase.IsLooped)
            {
                BossAIController.S.ShouldEndPhase = true;
                return;
            }
            else
            {
                SetActionsList();
            }
        }

        var result = currentActionsList.Actions[currentActionIndex].Execute(Ship);
        currentActionIndex++;
        // A false result leaves the shared time unchanged, so the next call tries the following
        // action at once.
        if (result)
        {
            didMainAction = true;
            Ship.BossAIEffects.Clear();
            BossAIController.S.NextAttackTime += 1.0f;
        }
    }

    private void SetActionsList()
    {
        currentActionIndex = 0;
        // First throws if no list for this ship has a true condition.
        currentActionsList = BossAIController.S.CurrentPhase.MainActionLists.First(al => al.ShipIndex == shipIndex && al.Condition);
    }

    private void SelectTarget()
    {
        Ship.Target = BattleInstance.S.PlayerShips.FirstOrDefault();
    }

    public void ResetForNewTurn()
    {
        didMainAction = false;
        longTermActionIndex = 0;
    }

    public void ResetForNewPhase()
    {
        LongTermActions.Clear();
        currentActionsList = null;
    }
}
