/*
 * Keeps a serialized, newest-first list of at most 20 messages. Each message stores only an event
 * template id and a new flag, and reads its title, text and NPC from static event data on every
 * access.
 */
using System.Collections.Generic;
using Data;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class MessagesManager
{
    /// <summary>
    /// Not serialized, so the cap is always 20. Add removes only one item per call.
    /// </summary>
    private int ListLength = 20;

    public MessagesManager()
    {
        Messages = new List<Message>();
    }

    [JsonProperty]
    public List<Message> Messages { get; private set; }

    /// <summary>
    /// Inserts at index 0. With 20 messages, an Add makes 21, the last (oldest) is removed, and 20
    /// remain.
    /// </summary>
    public void Add(Message message)
    {
        Messages.Insert(0, message);
        if (Messages.Count > ListLength)
        {
            Messages.RemoveAt(Messages.Count - 1);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Message
    {
        public Message()
        {
        }

        public Message(int eventTemplateID)
        {
            EventTemplateID = eventTemplateID;
            IsNew = true;
        }

        [JsonProperty]
        public int EventTemplateID { get; private set; }

        [JsonProperty]
        public bool IsNew { get; set; }

        public GameEventStaticInfo EventInfo
        {
            get { return EditorParsedData.S.GameEvents[EventTemplateID]; }
        }

        /// <summary>
        /// Gives the text "Null" when the template lookup gives null. Text and NPCID follow the
        /// same pattern.
        /// </summary>
        public string Title
        {
            get { return EventInfo == null ? "Null" : EventInfo.Name; }
        }

        public string Text
        {
            get { return EventInfo == null ? "Null" : EventInfo.QuestDescription; }
        }

        public int NPCID
        {
            get { return EventInfo == null ? 0 : EventInfo.QuestNPCID; }
        }
    }
}
