/*
 * Wraps a 64-bit player number in a value type. Equality, ordering and hashing all use that number
 * alone, and zero counts as nil. JSON goes through a custom converter, while Store and Load move
 * the number as a single long.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    [JsonConverter(typeof(PlayerIdConverter))]
    public struct PlayerId : IComparable<PlayerId>, IEquatable<PlayerId>
    {
        private long _id;

        public PlayerId(long id)
        {
            _id = id;
        }

        public override string ToString()
        {
            return "PlayerId: " + GetId();
        }

        public bool IsNil { get { return _id == 0; } }

        public override bool Equals(object obj)
        {
            // The GetType check rejects boxed values of other types, even a ServiceId or boxed
            // long holding the same number.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return (((PlayerId) obj)._id == _id);
        }

        public bool Equals(PlayerId other)
        {
            return _id == other._id;
        }

        public int CompareTo(PlayerId other)
        {
            return _id.CompareTo(other._id);
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public long GetId()
        {
            return _id;
        }

        public readonly static PlayerId Nil = new PlayerId(0);

        public void Store(NetWriter writer)
        {
            writer.Write(_id);
        }

        public void Load(NetReader reader)
        {
            reader.Read(out _id);
        }
    }
}
