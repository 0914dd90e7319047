/*
 * Kills every enemy ship once the battle reaches the enemy's phase. The chain waits until the
 * screen is no longer battle, the enemy list is empty, or the phase is Enemy, and then calls Die
 * on each enemy ship.
 */
using System;
using UnityEngine;


namespace Actions
{
    public class KillEnemyOnHisPhase : Action
    {



        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => 
                    PlayerContext.S.CurrentScreen != GameScreen.Battle || 
                    BattleInstance.S.EnemyShips.size == 0 || 
                    BattleInstance.S.CurrentPhase == BattleInstance.Phase.Enemy)
                .Do(() =>
                {
                    // The wait also ends when the player has left the battle screen, and this
                    // check keeps that case away from the battle's ships.
                    if (PlayerContext.S.CurrentScreen == GameScreen.Battle)
                    {
                        // Only the first size slots of the buffer hold ships, so the loop stops at
                        // that count.
                        var c = BattleInstance.S.EnemyShips.size;
                        var arr = BattleInstance.S.EnemyShips.buffer;
                        for (int i = 0; i < c; i++)
                        {
                            arr[i].Die();
                        }
                    }
                })
                .Run();
        }
    }
}
