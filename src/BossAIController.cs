/*
 * Runs the boss fight turn by turn: on each enemy turn it picks the active phase from the switch
 * conditions, queues that phase's start actions on the ship AIs and opens the turn. Ship AIs read
 * the static S, the shared NextAttackTime and CurrentPhase. A ship AI ends a phase by setting
 * ShouldEndPhase, and the next Update records that phase as finished. Ship AIs must be added in
 * the order that ShipIndex values refer to.
 */
using System.Collections.Generic;
using System.Linq;

public class BossAIController 
{
    /// <summary>
    /// True while a turn is open; phase selection does not run again until enemies lose and regain
    /// the right to act.
    /// </summary>
    private bool canShipAisExecute;
    private List<BossFightShipAI> shipAis;
    private BossAI.BossAIStaticInfo I;
	private List<int> finishedPhases;

    public static BossAIController S { get; set; }

    public BossAIController(int bossaiid)
    {
        S = this;
        I = Data.EditorParsedData.S.BossAIs[bossaiid];
        shipAis = new List<BossFightShipAI>();
		finishedPhases = new List<int> ();
    }

    public BossAI.PhaseInfo CurrentPhase { get; private set; }
    public bool ShouldEndPhase { get; set; }
    public float NextAttackTime { get; set; }

    public void AddShipAi(BossFightShipAI ai)
    {
        shipAis.Add(ai);
    }

    public void Update()
    {
        if (!BattleInstance.S.CanEnemyAct)
        {
            canShipAisExecute = false;
            return;
        }

        if (ShouldEndPhase)
        {
			finishedPhases.Add (CurrentPhase.Index);
            ShouldEndPhase = false;
            CurrentPhase = null;
            canShipAisExecute = false;
        }

        if (canShipAisExecute)
        {
            return;
        }

        // Conditions are checked in array order, and the first true one whose phase is unfinished
        // wins, so a finished phase never comes back.
        var trueSwitchCondition = I.PhaseSwitchConditions.FirstOrDefault(c => !finishedPhases.Contains(c.PhaseNumber) && c.Condition);
        if (trueSwitchCondition != null)
        {
            // If the winning condition names the current phase, nothing is reset and only a new
            // turn starts.
            if (CurrentPhase == null || trueSwitchCondition.PhaseNumber != CurrentPhase.Index)
            {
                foreach (var ai in shipAis)
                {
                    ai.ResetForNewPhase();
                }

                CurrentPhase = I.Phases.First(ph => ph.Index == trueSwitchCondition.PhaseNumber);
                BattleInstance.S.ShowBossPhaseMessage(CurrentPhase.StartMessage);

                foreach (var al in CurrentPhase.StartActionLists.Where(l => l.Condition).SelectMany(l => l.Actions.Select(a => new { action = a, sindex = l.ShipIndex })))
                {
                    shipAis[al.sindex].LongTermActions.Add(al.action);
                }
            }
        }

        canShipAisExecute = true;
        // Ships wait one second before their first action, and each action pushes this shared time
        // further.
        NextAttackTime = SpaceTime.time + 1.0f;

        foreach (var ai in shipAis)
        {
            ai.ResetForNewTurn();
        }
    }

    public bool IsPhaseFinished(int index)
    {
        return finishedPhases.Contains(index);
    }
}
