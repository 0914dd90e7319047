/*
 * A value key pairing an object type with an area ID, with equality and hashing so it can be used
 * in sets and dictionaries.
 */
using System;

public class ObjectTypeAndAreaID : IEquatable<ObjectTypeAndAreaID>
{
    public ObjectTypes Type;
    public int AreaID;

    public override int GetHashCode()
    {
        // Shift binds tighter than XOR, so the area hash is shifted left one bit before being
        // combined.
        return Type.GetHashCode() ^ AreaID.GetHashCode() << 1;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ObjectTypeAndAreaID);
    }

    public bool Equals(ObjectTypeAndAreaID other)
    {
        // A null or a different class passed in through Equals(object) gives false.
        return other != null && other.Type == Type && other.AreaID == AreaID;
    }
}
