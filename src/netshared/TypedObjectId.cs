/*
 * Pairs a 64-bit object number with an ObjectType tag so that player and service ids share one
 * value type. Constructors and implicit conversions add the tag, and the PlayerId and ServiceId
 * properties unwrap the number only when the tag matches. Binary Store writes the tag byte before
 * the number, and Load reads them back in that order.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    [JsonConverter(typeof(TypedObjectIdConverter))]
    public struct TypedObjectId : IEquatable<TypedObjectId>
    {
        public static readonly TypedObjectId Nil = new TypedObjectId(0, ObjectType.OT_NIL);
        private long _objId;
        private ObjectType _type;

        public TypedObjectId(long objId, ObjectType type)
        {
            _objId = objId;
            _type = type;
        }

        public TypedObjectId(PlayerId objId)
        {
            _objId = objId.GetId();
            _type = ObjectType.OT_PLAYER;
        }

        public TypedObjectId(ServiceId objId)
        {
            _objId = objId.GetId();
            _type = ObjectType.OT_SERVICE;
        }

        public ObjectType ObjectType
        {
            get { return _type; }
        }

        public long ObjectId
        {
            get { return _objId; }
        }

        public PlayerId PlayerId
        {
            get
            {
                // Any other tag throws here. For example, a value built from ServiceId 5 raises an
                // exception instead of becoming PlayerId 5.
                if (ObjectType != ObjectType.OT_PLAYER)
                    throw new Exception("QualifiedObjectId is not playerId: " + ObjectType);
                return new PlayerId(_objId);
            }
        }

        public ServiceId ServiceId
        {
            get
            {
                if (ObjectType != ObjectType.OT_SERVICE)
                    throw new Exception("QualifiedObjectId is not serviceId: " + ObjectType);
                return new ServiceId(_objId);
            }
        }

        public void Store(NetWriter writer)
        {
            // The tag is written as a single byte, so Load can read it back and validate it before
            // reading the number.
            writer.Write((byte) _type);
            writer.Write(_objId);
        }

        public void Load(NetReader reader)
        {
            var t = reader.ReadByte();
            // A tag that fails this check throws before _type or _objId is assigned.
            if (!Enum.IsDefined(typeof(ObjectType), t))
                throw new ArgumentOutOfRangeException();

            _type = (ObjectType) t;

            reader.Read(out _objId);
        }

        public bool Equals(TypedObjectId other)
        {
            // Both the tag and the number must match, so player 5 and service 5 are different ids.
            if (ObjectType != other.ObjectType)
                return false;
            return _objId == other._objId;
        }

        public override string ToString()
        {
            return string.Format("object {0}({1})", _type, _objId);
        }

        public static implicit operator TypedObjectId(ServiceId id)
        {
            return new TypedObjectId(id);
        }

        public static implicit operator TypedObjectId(PlayerId id)
        {
            return new TypedObjectId(id);
        }
    }
}
