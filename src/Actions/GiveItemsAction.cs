/*
 * Creates the configured number of items for the player and adds them to the inventory. Unless the
 * JSON flag says not to, it then auto-fills the battle orb. In free space outside minimap mode it
 * also queues a flying loot text. The shared reward semaphore lets these texts take turns, and
 * each one waits the configured loot-message delay in game time.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class GiveItemsAction : Action
    {
        private int itemId;
        private int count;
        private bool dontInstallToBelt;

        public GiveItemsAction(JToken t)
        {
            itemId = (int)t["window.items.number.1"]["id"];
            count = (int)t["input.number.1"];
            dontInstallToBelt = t["input.bool.1"].ValueDefaultIfNull<bool>();
        }

        public override void Execute(GameEvent source)
        {
            var item = ItemUtility.CreateItemsForPlayer(itemId, count);
            PlayerContext.S.Inventory.AddItem(item);

            if (!dontInstallToBelt)
                PlayerContext.S.AutoSetBattleOrb();

            if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !FreeSpaceLevel.S.IsInMinimapMode)
            {
                string flyText;
                Item templateItem = ItemUtility.ItemReferences[itemId];
                // Minerals, quest items and goods show their name, while other items show their
                // type string; both get " x" plus the count, for example " x3".
                if (templateItem.Type == ItemType.Mineral || templateItem.Group == ItemGroup.QuestItems || templateItem.Group == ItemGroup.Goods)
                    flyText = templateItem.Name + " x" + count;
                else
                    flyText = templateItem.TypeString + " x" + count;

                new Async().WaitOne(Rewards.Reward.RewardFlyingTextSemaphore)
                    .WaitGameTime(((float)Data.EditorParsedData.S.Settings["delayToLootMessage"]))
                    .Do(() =>
                        {
                            // The semaphore is released once this text's delay is over, so the
                            // next queued message can start its own delay.
                            Rewards.Reward.RewardFlyingTextSemaphore.Release();

                            //check needed because some actions set NPE after exitting from ship or free space
                            if (PlayerContext.S.FreeSpacePlayer != null)
                                PlayerContext.S.FreeSpacePlayer.ShowInScrollCombatText(FlyingNumbers.FlyNumberType.DamageNormal, flyText);
                        })
                    .Run();
            }
        }
    }
}
