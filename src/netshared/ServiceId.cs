/*
 * Wraps a 64-bit service number in a value type with equality, ordering and hashing on that
 * number, where zero reports IsNil. Store and Load move it over the binary stream as one long.
 * Unlike PlayerId it has no JSON converter attribute and no shared Nil value.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    public struct ServiceId : IComparable<ServiceId>, IEquatable<ServiceId>
    {
        private long _id;

        public ServiceId(long id)
        {
            _id = id;
        }

        public override string ToString()
        {
            return "ServiceId: " + GetId();
        }

        public bool IsNil { get { return _id == 0; } }

        public override bool Equals(object obj)
        {
            // A boxed value of any other type, such as a PlayerId with the same number, compares
            // unequal.
            if (obj == null || GetType() != obj.GetType())
                return false;

            return (((ServiceId) obj)._id == _id);
        }

        public bool Equals(ServiceId other)
        {
            return _id == other._id;
        }

        public int CompareTo(ServiceId other)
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
