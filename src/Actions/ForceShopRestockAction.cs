/*
 * Forces every shop known to the trade manager to restock all of its goods.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class ForceShopRestockAction : Action
    {
        public ForceShopRestockAction()
        {
        }
        
        public override void Execute(GameEvent source)
        {
            foreach (var shop in TradeManager.S.Shops)
                shop.ForceRestockEverything();
        }
    }
}
