/*
 * Regenerates the events manager's generated contracts.
 */
namespace Actions
{
    public class RefreshContractsAction : Action
    {
        public RefreshContractsAction()
        {
        }
        
        public override void Execute(GameEvent source)
        {
            EventsManager.S.Contracts.RefreshGeneratedContracts();
        }
    }
}
