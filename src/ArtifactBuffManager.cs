/*
 * Tracks timed artifact buffs on the player's ship as a serialized list of artifact IDs with UTC
 * finish times. Activating an artifact replaces any active artifact that shares an effect type
 * with it. The ship's parameters are then recalculated from Effects and the player context is
 * saved. Start runs after loading: it replays expiries that passed while the game was closed, in
 * order, and then polls each second to drop buffs as they lapse. Effects and each artifact lookup
 * are computed again on every read from the item references table.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ArtifactBuffManager
{
    public ArtifactBuffManager()
    {
        this.ActiveArtifacts = new List<ArtifactInfo>();
    }
    
    /// <summary>
    /// Flattens the effects of every active artifact, resolving each artifact again on each
    /// enumeration, so it follows the current list.
    /// </summary>
    public IEnumerable<ShipParameterEffect> Effects { get { return this.ActiveArtifacts.SelectMany(a => a.Artifact.Effects); } }

    public int[] ActiveArtifactsIds
    {
        get
        {
            var l = new int[this.ActiveArtifacts.Count];
            for(var i = 0; i < this.ActiveArtifacts.Count; i++)
            {
                l[i] = this.ActiveArtifacts[i].ArtifactItemID;
            }
            return l;
        }
    }
    
    [JsonProperty]
    public List<ArtifactInfo> ActiveArtifacts { get; private set; }

    
    /// <summary>
    /// Matches by template ID. The result is negative if the buff has lapsed but the poll has not
    /// removed it yet, and null when no artifact of that template is active.
    /// </summary>
    public TimeSpan? TimeLeft(Items.NewArtifact artifact)
    {
        var ai = this.ActiveArtifacts.FirstOrDefault(ex => ex.Artifact.TemplateID == artifact.TemplateID);
        if(ai == null)
        {
            return null;
        }

        return ai.FinishTime - DateTime.UtcNow;
    }
    
    public bool CanActivate(Items.NewArtifact artifact)
    {
        // Activation is blocked when an active effect of the same type IsNotWorseThan one of the
        // new effects. An artifact whose effect types are all new can be activated.
        return !this.Effects.Any(ex => artifact.Effects.Any(@new => @new.Type == ex.Type && ex.IsNotWorseThan(@new)));
    }
    
    public void Activate(Items.NewArtifact artifact)
    {
        var finishTime = DateTime.UtcNow + TimeSpan.FromMinutes(artifact.Duration);
        // A new buff replaces rather than stacks: every active artifact that shares any effect
        // type with the new one is dropped before it is added.
        this.ActiveArtifacts.RemoveAll(a => a.Artifact.Effects.Any(b => artifact.Effects.Any(c => c.Type == b.Type)));
        this.ActiveArtifacts.Add(new ArtifactInfo{ ArtifactItemID = artifact.TemplateID, FinishTime = finishTime });
        PlayerContext.S.Ship.RecalcMainParameters();
        PlayerContext.S.SaveToDisk();
    }
    
    public void ActivateByComplexEvent(Items.NewArtifact artifact, int duration, ComplexEvent evnt)
    {
        // Only the first overlapping artifact is replaced, and its remaining time is extended, not
        // reset. For example, a buff ending in 2 hours plus a duration of 3 ends 5 hours from now,
        // under the new artifact's ID.
        var existing = this.ActiveArtifacts.FirstOrDefault(a =>  a.Artifact.Effects.Any(b => artifact.Effects.Any(c => c.Type == b.Type)));
        if(existing == null)
        {
            var finishTime = DateTime.UtcNow + TimeSpan.FromHours(duration);
            this.ActiveArtifacts.Add(new ArtifactInfo { ArtifactItemID = artifact.TemplateID, FinishTime = finishTime, LaunchedByComplexEventID = evnt.TemplateID});
        }
        else
        {
            var finishTime = existing.FinishTime + TimeSpan.FromHours(duration);
            this.ActiveArtifacts.Remove(existing);
            this.ActiveArtifacts.Add(new ArtifactInfo { ArtifactItemID = artifact.TemplateID, FinishTime = finishTime, LaunchedByComplexEventID = evnt.TemplateID});
        }
    }
    
    public void Start()
    {
        PlayerContext.S.Ship.RecalcMainParameters();

        var now = DateTime.UtcNow;
        // Expired buffs are handled oldest first. The ship is advanced to each finish time with
        // the parameters that held until then, and recalculated after each removal.
        var toRemove = this.ActiveArtifacts.Where(a => a.FinishTime < now).OrderBy(a => a.FinishTime).ToArray();
        foreach(var a in toRemove)
        {
            PlayerContext.S.Ship.UpdateTo(a.FinishTime);
            this.ActiveArtifacts.Remove(a);
            PlayerContext.S.Ship.RecalcMainParameters();
        }
        PlayerContext.S.Ship.UpdateTo(now);
        
        // Polls once a second for expiries, for as many repeats as int allows; this loop
        // recalculates the ship whenever it removes a buff.
        new Async("ArtifactBuffManager").Repeat(() => new Async()
                .Wait(1)
                .Do(() =>
                {
                    var time = DateTime.UtcNow;
                    if(this.ActiveArtifacts.RemoveAll(a => time > a.FinishTime) > 0)
                    {
                        PlayerContext.S.Ship.RecalcMainParameters();
                    }
                }),
            int.MaxValue).Run();
    }

    /// <summary>
    /// One active buff as saved: the artifact template ID, its UTC finish time and, when a complex
    /// event launched it, that event's template ID.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ArtifactInfo
    {
        [JsonProperty]
        public int ArtifactItemID;
        [JsonProperty]
        public DateTime FinishTime;
        [JsonProperty]
        public int? LaunchedByComplexEventID;

        /// <summary>
        /// Looked up in the item references on every access and cast, so the ID must name a
        /// NewArtifact.
        /// </summary>
        public Items.NewArtifact Artifact
        {
            get
            {
                return (Items.NewArtifact)ItemUtility.ItemReferences[this.ArtifactItemID];
            }
        }
    }
    
    public class BuffInfo
    {
        public ShipParameterEffect Effect;

        public DateTime FinishTime;
    }
}
