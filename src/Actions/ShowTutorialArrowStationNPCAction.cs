/*
 * Reads an NPC id from the action's JSON and, once the tutorial controller is initialized and the
 * delay has passed, points a tutorial arrow at that NPC's action button in the trading window.
 */
namespace Actions
{
    using Data;
    using Newtonsoft.Json.Linq;
    using UnityEngine;

    class ShowTutorialArrowStationNPCAction : ShowTutorialArrowAction
    {
        public int NPCID { get; private set; }

        public ShowTutorialArrowStationNPCAction(JToken t) : base(t)
        {
            NPCID = (int)t["window.npcs.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => TutorialController.IsInitialized)
                .Wait(Delay)
                .Do(() => TutorialController.Instance.RegisterButton(
                    TradingWindow.Instance.GetNPCActionButton(NPCID),
                    Direction, ShadeMode, Text, Offset))
                .Run();
        }
    }
}
