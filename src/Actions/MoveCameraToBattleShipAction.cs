/*
 * Points the battle camera at one enemy ship chosen by an interface element code. The constructor
 * gets the code from the element id in the editor data, and Execute maps it to the main target or
 * to the first or second enemy that is not the main target.
 */
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class MoveCameraToBattleShipAction : Action
    {
        public MoveCameraToBattleShipAction(JToken t)
            {
                // The id indexes InterfaceElements, and only that element's Code is kept.
                ElementCode = Data.EditorParsedData.S.InterfaceElements[t["window.components.number.1"]["id"].Value<int>()].Code;
            }

            public string ElementCode { get; private set; }
            

        public override void Execute(GameEvent source)
        {
            BattleShip b = null;

            switch (ElementCode)
            {
                case "battle.MainTarget":
                    b = BattleInstance.S.MainEnemyShip;
                    break;
                // Wingmen are the enemy ships other than the main one, taken in list order, and
                // First throws if there is none.
                case "battle.Wingman1":
                    b = BattleInstance.S.EnemyShips.AsEnumerable()
                                               .Where(a => a != BattleInstance.S.MainEnemyShip)
                                               .First();
                    break;
                // Skip(1) takes the second such ship, so this case needs at least two enemies
                // besides the main one.
                case "battle.Wingman2":
                    b = BattleInstance.S.EnemyShips.AsEnumerable()
                                               .Where(a => a != BattleInstance.S.MainEnemyShip)
                                               .Skip(1)
                                               .First();
                    break;
                // Any other element code throws.
                default:
                    throw new System.Exception("WTF");
            }

            BattleInstance.S.SetCameraToSpecificShip(b);
        }
    }
}
