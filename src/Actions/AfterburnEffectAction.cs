/*
 * Switches the boost effect on the player's visual ship on or off, using the flag fixed at
 * construction.
 */
namespace Actions
{
    public class AfterburnEffectAction : Action
    {
        private bool enable;

        public AfterburnEffectAction(bool enable)
        {
            this.enable = enable;
        }

        public override void Execute(GameEvent source)
        {
            PlayerContext.S.VisualShip.EnableBoostEffect(enable);
        }
    }
}
