/*
 * Defines mail message bodies and the packets that request, deliver and mark mail. Each body
 * reports its kind through MailType, and fields are serialized under short JSON keys such as "ev",
 * "pc", "msgs", "max" and "id".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace netshared
{
    public class EventMessageBody : MailMessageBody
    {
        /// <summary>
        /// Holds the event through an EventRef; callers see the event itself, not the wrapper.
        /// </summary>
        [JsonProperty("ev")] private EventRef _eventRef;

        public EventMessageBody()
        {
        }
	    
        /// <summary>
        /// Reading gives null when no wrapper is set. Writing always wraps the value in a new
        /// EventRef, even when the value is null.
        /// </summary>
        public EventPacket Event
        {
            get { return _eventRef == null ? null : _eventRef.Event; }
            set { _eventRef = new EventRef(value); }
        }

        public override MailType MailType
        {
            get { return MailType.EventMessageBody; }
        }
    }
    
    public class PushMessageBody : TextMessageBody
    {
        public PushMessageBody()
        {
        }

        public override MailType MailType
        {
            get { return MailType.Push; }
        }
    }
    
    public class PrizeMailMessageBody : MailMessageBody
    {
        public PrizeMailMessageBody()
        {
        }
        
        public PrizeMailMessageBody(string prizeCode)
        {
            PrizeCode = prizeCode;
        }

        /// <summary>
        /// Set only by the constructor or by Json.NET through the JsonProperty mark.
        /// </summary>
        [JsonProperty("pc")]
        public string PrizeCode { get; private set; }

        public override MailType MailType
        {
            get { return MailType.Prize; }
        }
    }
	
    public class IncomingMailPackage : UserPacket
    {
        /// <summary>
        /// A private field serialized as "msgs". Messages exposes this same list, so changes made
        /// through it change the packet.
        /// </summary>
        [JsonProperty("msgs")]
        private List<MailMessage> _messages;

        public IncomingMailPackage()
        {
        }
        
        public IncomingMailPackage(List<MailMessage> messages)
        {
            _messages = messages;
        }
        
        public override PacketId Id
        {
            get { return PacketId.IncomingMailPackage; }
        }

        public List<MailMessage> Messages
        {
            get { return _messages; }
        }
        
        public override bool IsBig
        {
            get { return true; }
        }
    }
	
    public class MailMessagesRequest : UserPacket
    {
        /// <summary>
        /// The number of messages requested, serialized as "max"; Flags travel as "flgs".
        /// </summary>
        [JsonProperty("max")]
        public int MaxCount;

        [JsonProperty("flgs")]
        public MailMessagesRequestFlag Flags;

        public MailMessagesRequest()
        {
        }
        
        public override PacketId Id
        {
            get { return PacketId.MailMessagesRequest; }
        }
    }
	
    public class MailMessageReadPacket : UserPacket
    {
        [JsonProperty("id")]
        public MailMessageId MailId;

        public MailMessageReadPacket()
        {
        }
        
        public override PacketId Id
        {
            get { return PacketId.MailMessageReadPacket; }
        }
    }

    /// <summary>
    /// Carries the same "id" field as MailMessageReadPacket and differs from it only in packet id.
    /// </summary>
    public class MailMessageMarkedReadBySeverPacket : UserPacket
    {
        [JsonProperty("id")]
        public MailMessageId MailId;

        public MailMessageMarkedReadBySeverPacket()
        {
        }

        public override PacketId Id
        {
            get { return PacketId.MailMessageMarkedReadBySeverPacket; }
        }
    }
}
