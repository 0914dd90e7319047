/*
 * Reads an item template id from the action's JSON and, once the tutorial controller is
 * initialized and the delay has passed, points a tutorial arrow at the matching button in the
 * artifacts window.
 */
namespace Actions
{
    using Data;
    using Newtonsoft.Json.Linq;

    class ShowTutorialArtifactAction : ShowTutorialArrowAction
    {
        public int ItemTemplateID { get; private set; }

        public ShowTutorialArtifactAction(JToken t) : base(t)
        {
            ItemTemplateID = (int)t["window.items.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            new Async()
                .Wait(() => TutorialController.IsInitialized)
                .Wait(Delay)
                .Do(() => TutorialController.Instance.RegisterButton(
                    ArtifactsWindow.Instance.GetArtifactActionButton(ItemTemplateID),
                    Direction, ShadeMode, Text, Offset))
                .Run();
        }
    }
}
