/*
 * An event quest row that adds an expiration countdown to its button after the base quest setup,
 * passing the expiry date and finish callback to a UIExpiration component and hiding it for
 * completed quests.
 */
using System;
using UnityEngine;

public class UIEventsListItemData : UIQuestsListItemData
{
    public Action Finished;
    public DateTime ExpirationDate = DateTime.MinValue;

    public override void onSetData(UIComplexImageButton button)
    {
        base.onSetData(button);
        // An existing UIExpiration is reused, so binding the same button again does not stack
        // components.
        UIExpiration expiration = button.GetComponent<UIExpiration>();
        if (expiration == null)
        {
            expiration = button.gameObject.AddComponent<UIExpiration>();
        }
        expiration.ExpirationDate = ExpirationDate;
        expiration.Finished = Finished;
        expiration.Hidden = State == UIVirtualQuestsList.QuestItemStates.COMPLETED_QUEST || State == UIVirtualQuestsList.QuestItemStates.COMPLETED_MAIN_QUEST;
    }
}
