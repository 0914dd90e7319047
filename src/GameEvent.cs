/*
 * Holds the saved state of one running event: its template id, one progress object per task, a
 * completion flag and a seen flag, all serialized by opt-in JSON. Static data is looked up from
 * EditorParsedData by TemplateID and cached. A new event builds its task list from the template. A
 * loaded event must call OnDeserializedInit to match saved tasks against the current template.
 * Completion runs in one direction: tasks report, CheckAllTasksCompleted sets the flag once, and
 * the events manager is told.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Actions;
using Data;
using Events;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public abstract class GameEvent
{
    protected GameEventStaticInfo staticInfo;

    public GameEvent()
    {
    }

    /// <summary>
    /// TaskInfos is virtual, so a subclass override runs here before that subclass's constructor
    /// body has run.
    /// </summary>
    public GameEvent(int templateId)
    {
        TemplateID = templateId;
        ConstructTaskProgress();
    }

    /// <summary>
    /// Set only by OnDeserializedInit when the template lookup gives null. It is not serialized.
    /// </summary>
    public bool IsFailedToLoad { get; private set; }

    [JsonProperty]
    public int TemplateID { get; set; }

    [JsonProperty]
    public List<TaskProgress> TaskProgress { get; private set; }

    [JsonProperty]
    public bool IsAllTasksCompleted { get; private set; }

    [JsonProperty]
    public bool WasSeenInTasksWindow { get; set; }

    public FreeSpaceObject Source { get; set; }

    /// <summary>
    /// If the lookup gives null, nothing is cached and the next access looks up again.
    /// </summary>
    public GameEventStaticInfo I
    {
        get
        {
            if (staticInfo == null)
            {
                staticInfo = EditorParsedData.S.GameEvents[TemplateID];
            }
            return staticInfo;
        }
    }

    protected virtual TaskStaticInfo[] TaskInfos
    {
        get { return I.Tasks; }
    }

    /// <summary>
    /// Replaces any existing list. Null template entries are skipped, and each progress object gets
    /// a back-reference to this event.
    /// </summary>
    protected void ConstructTaskProgress()
    {
        TaskProgress = new List<TaskProgress>();
        if (TaskInfos != null)
        {
            foreach (var info in TaskInfos)
            {
                if (info == null)
                {
                    continue;
                }
                TaskProgress tp = info.CreateProgress();
                tp.Event = this;
                TaskProgress.Add(tp);
            }
        }
    }

    /// <summary>
    /// Matches saved tasks to the template by Id. For example, saved ids {1,2} with template ids
    /// {2,3} give: 1 removed, 2 relinked and given its static info, 3 created fresh.
    /// </summary>
    public void OnDeserializedInit()
    {
        if (!(this is ComplexEventGameEvent) && I == null)
        {
            IsFailedToLoad = true;
            return;
        }

        // Load task data
        foreach (TaskProgress tp in TaskProgress.ToArray())
        {
            // SingleOrDefault throws if two template tasks share an Id.
            TaskStaticInfo taskInfo = TaskInfos.SingleOrDefault(a => a != null && a.Id == tp.Id);
            if (taskInfo == null)
            {
                TaskProgress.Remove(tp);
                continue;
            }

            tp.Event = this;
            tp.LoadStaticInfo(taskInfo);
        }

        // Create not loaded new tasks
        foreach (TaskStaticInfo nti in TaskInfos)
        {
            if (nti == null || TaskProgress.Any(tp => tp.Id == nti.Id))
            {
                continue;
            }

            TaskProgress newProgress = nti.CreateProgress();
            newProgress.Event = this;
            TaskProgress.Add(newProgress);
        }
    }

    /// <summary>
    /// The tasks are checked only after every launch action has run, so they see the state those
    /// actions leave.
    /// </summary>
    public virtual void Launch()
    {
        if (I.QuestNPC != null && I.QuestNPC.SocialReport)
        {
            SocialStats.S.ReportMeetNPC(I.QuestNPC.ID, I.QuestNPC.Name);
        }

        foreach (Actions.Action startAction in I.LaunchActions)
        {
            startAction.Execute(this);
        }

        foreach (TaskProgress task in TaskProgress)
        {
            task.CheckConditionTaskCompleted();
        }
    }

    public virtual void ContinueAfterLoad()
    {
    }

    public virtual void Finish()
    {
        foreach (Actions.Action finishAction in I.FinishActions)
        {
            finishAction.Execute(this);
        }
    }

    /// <summary>
    /// All returns true on an empty list, so an event with no tasks completes on the first call.
    /// The flag keeps OnAllTasksCompleted to a single call.
    /// </summary>
    public void CheckAllTasksCompleted()
    {
        if (!IsAllTasksCompleted && TaskProgress.All(a => a.IsCompleted))
        {
            IsAllTasksCompleted = true;
            OnAllTasksCompleted();
        }
    }

    public virtual void OnAllTasksCompleted()
    {
        EventsManager.S.CompleteEventActivator(TemplateID);
    }

    public override string ToString()
    {
        return I.Name + " [" + I.ID + "]";
    }
}
