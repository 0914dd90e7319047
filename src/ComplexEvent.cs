/*
 * Base for multi-step events tied to a static template by TemplateID. Create chooses the subclass
 * and icon from the event type. Only the template ID and the completion flags are serialized, so
 * after loading, OnDeserializedInit must run to relink the matching game event and recompute the
 * icon. OnCompleted marks completion and later opens the reward window for the event's type.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public abstract class ComplexEvent
{
    public ComplexEvent()
    {
    }

    /// <summary>
    /// Creating from a template also creates the paired game event; the parameterless constructor
    /// leaves that to OnDeserializedInit.
    /// </summary>
    public ComplexEvent(int tid)
    {
        TemplateID = tid;
        GameEvent = new ComplexEventGameEvent(this);
    }

    /// <summary>
    /// Looked up in the parsed editor data on every read, so TemplateID must exist there.
    /// </summary>
    public ComplexEventStaticInfo I { get { return Data.EditorParsedData.S.ComplexEvents[TemplateID]; } }

    [JsonProperty]
    public int TemplateID { get; private set; }

    [JsonProperty]
    public bool IsCompleted { get; private set; }

    [JsonProperty]
    public bool WasRewardTaken { get; set; }

    public ComplexEventGameEvent GameEvent { get; private set; }

    private Async completionRewardOperation;

    public SaleActionIconTypes IconType { get; private set; }

    public static ComplexEvent Create(int tid, ComplexEventTypes type)
    {
        ComplexEvent ev;
        switch (type)
        {
            case ComplexEventTypes.DestroyFleets:
                ev = new SimpleComplexEvent(tid);
                ev.IconType = SaleActionIconTypes.Action;
                break;

            case ComplexEventTypes.ReceiveLevelAndDestroyBoss:
                ev = new SimpleComplexEvent(tid);
                ev.IconType = SaleActionIconTypes.Level;
                break;

            case ComplexEventTypes.ExecuteChronicle:
                ev = new CompleteChronicleComplexEvent(tid);
                ev.IconType = SaleActionIconTypes.Persona;
                break;

            case ComplexEventTypes.Halloween:
                ev = new HalloweenComplexEvent(tid);
                ev.IconType = SaleActionIconTypes.Action;
                break;

            case ComplexEventTypes.Tgd:
                ev = new ThanksGivingEvent(tid);
                ev.IconType = SaleActionIconTypes.Action;
                break;

            default:
                // Unknown types throw instead of returning null.
                throw new Exception("WTF");
        }

        return ev;
    }

    public void OnDeserializedInit()
    {
        // Uses First, so it throws if EventsManager has no active event with this template ID.
        GameEvent = (ComplexEventGameEvent)EventsManager.S.ActiveEvents.First(a => a.TemplateID == TemplateID);
        GameEvent.ComplexEvent = this;
        GameEvent.OnDeserializedInit();
        switch (I.Type)
        {
            case ComplexEventTypes.DestroyFleets:
            case ComplexEventTypes.Halloween:
            case ComplexEventTypes.Tgd:
                IconType = SaleActionIconTypes.Action;
                break;
            case ComplexEventTypes.ReceiveLevelAndDestroyBoss:
                IconType = SaleActionIconTypes.Level;
                break;
            case ComplexEventTypes.ExecuteChronicle:
                IconType = SaleActionIconTypes.Persona;
                break;
        }
        // A completion whose reward was not taken before saving is replayed, so the window appears
        // again.
        if (IsCompleted && !WasRewardTaken)
            OnCompleted();
    }

    public void OnCompleted()
    {
        IsCompleted = true;
        SaleActionsManager.S.RefreshList();

        // After Wait(5) the chain waits until EventsManager allows the finish window, then checks
        // WasRewardTaken again in case it was set meanwhile. ExecuteChronicle opens no window, and
        // Tgd reuses the Halloween window without rolling a reward.
        new Async().Wait(5).Wait(() => EventsManager.S.CanComplexEventFinishWindowBeShown()).Do(() =>
        {
            if (!WasRewardTaken)
            { 
                if (I.Type == ComplexEventTypes.DestroyFleets || I.Type == ComplexEventTypes.ReceiveLevelAndDestroyBoss)
                {
                    EventsWindow.Event = this;
                    UITransitionManager.Instance.StartTransition<EventsWindow>();
                }
                else if (I.Type == ComplexEventTypes.Halloween)
                {
                    HalloweenActionWindow.Event = this;
                    ((HalloweenComplexEvent) HalloweenActionWindow.Event).RollRewardIfNotRolled();
                    UITransitionManager.Instance.StartTransition<HalloweenActionWindow>();
                }
                else if (I.Type == ComplexEventTypes.Tgd)
                {
                    HalloweenActionWindow.Event = this;
                    UITransitionManager.Instance.StartTransition<HalloweenActionWindow>();
                }
            }
        }).Run();
    }

    public virtual void Update()
    {
    }
}
