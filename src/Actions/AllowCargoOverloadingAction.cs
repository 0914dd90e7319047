/*
 * Sets whether the player may overload cargo to the flag given at construction, and logs the new
 * value before storing it.
 */
namespace Actions
{
    public class AllowCargoOverloadingAction : Action
    {
        private bool isAllowed;

        public AllowCargoOverloadingAction(bool isAllowed)
        {
            this.isAllowed = isAllowed;
        }

        public override void Execute(GameEvent source)
        {
            Log.Print("IsCargoOverloadingAllowed: " + isAllowed);
            PlayerContext.S.IsCargoOverloadingAllowed = isAllowed;
        }
    }
}
