/*
 * Once the tutorial controller is initialized and the configured delay has passed, this points a
 * tutorial arrow at the first mining fragment and then sets the player's tutorial interface state
 * to allow gathering minerals.
 */
namespace Actions
{
    using Newtonsoft.Json.Linq;
    using Data;
    using System.Linq;

    class ShowTutorialArrowMiningFragmentAction : ShowTutorialArrowAction
    {
        public ShowTutorialArrowMiningFragmentAction(JToken t) : base(t)
        {
        }

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => TutorialController.IsInitialized)
                .Wait(Delay)
                .Do(() => {
                    // First() throws if no fragments exist when this step runs.
                    TutorialController.Instance.RegisterObject(
                        MiningInstance.S.Fragments.First().gameObject,
                        Direction,
                        ShadeMode,
                        Text);
                    PlayerContext.S.TutorialInterfaceState =
                            new TutorialInterfaceState(TutorialInterfaceState.States.CanGatherMinerals);
                })
                .Run();
        }
    }
}
