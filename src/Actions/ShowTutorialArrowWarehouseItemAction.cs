/*
 * Reads an item id from the action's JSON and, once the tutorial controller is ready, points a
 * tutorial arrow at that item's warehouse button in the trading window.
 */
namespace Actions
{
    using Data;
    using Newtonsoft.Json.Linq;

    class ShowTutorialArrowWarehouseItemAction : ShowTutorialArrowAction
    {
        public int ItemID { get; private set; }

        public ShowTutorialArrowWarehouseItemAction(JToken t) : base(t)
        {
            ItemID = (int)t["window.items.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            // Repeat gets the wait-then-delay sequence and a condition that is true while the
            // controller is uninitialized or its instance is null, the same state the inner wait
            // guards against.
            new Async()
                .Repeat(() => new Async().Wait(() => TutorialController.IsInitialized && TutorialController.Instance != null).Wait(Delay), () => (!TutorialController.IsInitialized || TutorialController.Instance == null))
                .Do(() => TutorialController.Instance.RegisterButton( 
                    TradingWindow.Instance.GetWarehouseItemButton(ItemID), 
                    Direction, ShadeMode, Text, Offset))
                .Run();
        }
    }
}
