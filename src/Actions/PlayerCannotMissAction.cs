/*
 * Sets or clears the player's cannot-miss flag, using the value given at construction.
 */
namespace Actions
{
    public class PlayerCannotMissAction : Action
    {
        private bool isEnabled;

        public PlayerCannotMissAction(bool isEnabled)
        {
            this.isEnabled = isEnabled;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.IsPlayerCannotMiss = isEnabled;
        }
    }
}
