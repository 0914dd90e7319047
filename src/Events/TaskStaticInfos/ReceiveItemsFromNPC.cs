/*
 * A task in which the player receives items from an NPC. It joins a GoToObject location with an
 * item requirement and a dialogue, and exposes them through trait interfaces and IGivesCargo.
 * AdditionalDeserialize reads the requirement and the dialogue from editor JSON after the base
 * part is read. The task counts as complete once the ship holds at least the required amount of
 * the item anywhere on board, and the same count hides the show button. Show switches the trading
 * window to station mode when the player is already docked at the location, and otherwise uses
 * base navigation.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class ReceiveItemsFromNPC : GoToObject, IHasTrait<GatherItemsTrait>, IHasTrait<DialogTrait>, IGivesCargo
    {

        /// <summary>
        /// Null after the parameterless constructor until AdditionalDeserialize runs. The icon and
        /// completion members index by its ItemTemplateID, so they need it set first.
        /// </summary>
        private GatherItemsTrait items;

        public ReceiveItemsFromNPC()
        { }

        public ReceiveItemsFromNPC(GatherItemsTrait items, GoToObjectTrait getObject, int npcId)
        {
            this.items = items;
            ObjectToGo = getObject;
            // Starts as an empty dialogue for the NPC. Deserialization replaces it only when the
            // JSON names an NPC.
            Dialog = DialogTrait.Empty(npcId);
        }

        #region Traits

        GatherItemsTrait IHasTrait<GatherItemsTrait>.Trait
        {
            get { return items; }
        }

        DialogTrait IHasTrait<DialogTrait>.Trait
        {
            get { return Dialog; }
        }

        #endregion

        public DialogTrait Dialog { get; private set; }

        #region IGivesCargo implementation

        public DialogTrait GiveCargoDialogueTrait
        {
            get { return Dialog; }
        }

        public GoToObjectTrait GiveCargoObjectTrait
        {
            get { return ObjectToGo; }
        }

        #endregion

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                var item = ItemUtility.ItemReferences[items.ItemTemplateID];

                // Common equipment is the fallback when the quality is none of the three handled
                // values.
                var state = QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON;

                switch (item.Quality)
                {
                    case ItemQuality.Advanced:
                        // For example, an Advanced item that is not an equipment icon gives
                        // CONSUMABLE_ADVANCED.
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_ADVANCED
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_ADVANCED;
                        break;
                    case ItemQuality.Common:
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_COMMON
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_COMMON;
                        break;
                    case ItemQuality.Rare:
                        state = item.IsEquipmentIcon
                                    ? QuestWindowTask.IconBackgroundState.EQUIPMENT_RARE
                                    : QuestWindowTask.IconBackgroundState.CONSUMABLE_RARE;
                        break;
                }

                return state;
            }
        }

        public override string IconName
        {
            get
            {
                return ItemUtility.ItemReferences[items.ItemTemplateID].Icon;
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // The base part is read first. ObjectToGo is dereferenced a few lines below, so it
            // must be non-null by then.
            base.AdditionalDeserialize(ser, obj);

            var itId = (int)obj["window.items.number.1"]["id"];
            var itNum = (int)obj["input.number.1"];

            // Only the item id and amount come from the JSON. The remaining arguments are fixed at
            // 0f, null and false.
            items = new GatherItemsTrait(itId, itNum, 0f, null, false);

            ObjectToGo.ItemsDeliveryType = GoToObjectTrait.ItemDeliveryType.None;

            // With no NPC entry, Dialog keeps its earlier value, which is null after the
            // parameterless constructor.
            if (obj["window.npcs.number.1"] != null)
            {
                Dialog = new DialogTrait(obj["window.npcs.number.1"]["id"].Value<int>(), obj["arr.special.1"], ser);
            }
        }

        public override bool HasShowButton(TaskProgress pr)
        {
            // Counts everything on board, so items the player already held count toward the
            // amount.
            var comletedLocally = ItemUtility.CountItems(items.ItemTemplateID,
                ItemUtility.CountItemsLocation.AllOnBoard) >= items.Amount;

            return !comletedLocally;
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // True only when the station screen is open and the trading window's station matches
            // the location in both template id and type.
            var needNotToLeave = PlayerContext.S.CurrentScreen == GameScreen.Station
                              && TradingWindow.Instance.Station.TemplateID == ObjectToGo.LocationObject.TemplateID
                              && TradingWindow.Instance.Station.Type == ObjectToGo.LocationObject.Type;
            return !needNotToLeave;
        }

        public override void Show(TaskProgress progress)
        {
            var needNotToLeave = PlayerContext.S.CurrentScreen == GameScreen.Station
                              && TradingWindow.Instance.Station.TemplateID == ObjectToGo.LocationObject.TemplateID
                              && TradingWindow.Instance.Station.Type == ObjectToGo.LocationObject.Type;

            if (needNotToLeave)
            {
                // Already docked at the target, so the window is switched to station mode instead
                // of navigating.
                TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.STATION);
            }
            else
            {
                base.Show(progress);
            }
        }

        #region IGivesCargo

        public void GiveItems(TaskProgress tp)
        {
            // The requirement is read through the progress's static info, tp.I, not through this
            // object's items field.
            var info = ((IHasTrait<GatherItemsTrait>)tp.I).Trait;
            PlayerContext.S.Inventory.AddItem(ItemUtility.CreateItemsForPlayer(info.ItemTemplateID, info.Amount, null), true);
        }

        public override bool IsConditionTask
        {
            get { return true; }
        }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            // Passing null is enough, because IsAlreadyGiven reads only the on-board count.
            return IsAlreadyGiven(null);
        }

        #endregion

        public bool IsAlreadyGiven(TaskProgress tp)
        {
            // For example, with Amount 5: 3 on board gives false, and 5 or more gives true.
            return ItemUtility.CountItems(items.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard) >= items.Amount;
        }
    }
}
