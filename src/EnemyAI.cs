/*
 * Regular enemy AI: during the enemy turn each ship first tries one usable consumable, then one
 * weighted-random NPC ability. Enemies sharing an EnemyAICommon are staggered by its NextAttack
 * time, which each use or action pushes by one second. The per-turn flags reset while enemies
 * can't act.
 */
using System;
using UnityEngine;
using System.Linq;

public class EnemyAI : ShipAI 
{
    private EnemyAICommon common;
    private bool usedBeltOnCurrentPhase;
    private bool actedOnCurrentPhase;

    public EnemyAI(BattleShip ship, EnemyAICommon common)
        : base(ship)
    {
        this.common = common;
    }

    public bool HasRocketsReady
    {
        get
        {
            // True when any rocket in the inventory can be used.
            return Ship.Context.Inventory.Items.OfType<Items.Rocket>().Where(a => a.CanUse()).Count() > 0;
        }
    }

    public override void Update()
    {
        if (Ship.Target.IsNullOrDead())
        {
            SelectTarget();
        }

        if (!BattleInstance.S.CanEnemyAct)
        {
            actedOnCurrentPhase = false;
            usedBeltOnCurrentPhase = false;
            return;
        }

        // Tried once per turn even when no consumable is usable. Example: with NextAttack at 10
        // and time at 10.1, a belt use moves it to 11; the ability then waits until after 11 and
        // moves it to 12.
        if (SpaceTime.time > common.NextAttack && !usedBeltOnCurrentPhase)
        {
            var item = Ship.Context.Inventory.Items.FirstOrDefault(a => a.IsConsumable && ((Items.IUsable)a).CanUse());
            if (item != null) 
            {
                ((Items.IUsable)item).Use(null);
                common.NextAttack += 1.0f;
            }

            usedBeltOnCurrentPhase = true;
        }

        if (SpaceTime.time > common.NextAttack && !actedOnCurrentPhase)
        {
            if (Ship.Context.Ship.NPCAbilities.Count > 0) 
            {
                var abCh = Useful.WeightedRandom(Ship.Context.Ship.NPCAbilities, a => a.Chance);
                var ab = Ship.Context.Abilities.FirstOrDefault(a => a.I.Type == abCh.Ability);

                if (ab != null && ab.CanUse() && !IsShipStunned)
                {
                    ab.Use();
                }
                else 
                {
                    // A missing, unusable or stunned ability still counts as the move; with no NPC
                    // abilities, nothing sets it here.
                    Ship.MadePhaseMove = true;
                }
            }

            common.NextAttack += 1.0f;
            actedOnCurrentPhase = true;
        }

        base.Update();
    }

    void SelectTarget()
    {
        Ship.Target = BattleInstance.S.PlayerShips.FirstOrDefault();
    }
}

public class EnemyAICommon
{
    public EnemyAICommon()
    {
    }

    public float NextAttack { get; set; }
}
