/*
 * A pair of ability type and sub-level that compares by value, with Equals, == and != all
 * agreeing.
 */
using UnityEngine;

public class AbilityTypeAndSubLevel
{
	public AbilityTypes Type;
	public int SubLevel;
	
	public AbilityTypeAndSubLevel(AbilityTypes type, int subLevel)
	{
		Type = type;
		SubLevel = subLevel;
	}

	public override int GetHashCode ()
	{
		// SubLevel is shifted before the XOR. The fields are public and mutable, so changing them
		// while the object is a dictionary key makes it unfindable.
		return Type.GetHashCode() ^ (SubLevel << 1);
	}

	public override bool Equals (object obj)
	{
		// A null obj gives false, but an object of another type throws InvalidCastException here.
		AbilityTypeAndSubLevel att = (AbilityTypeAndSubLevel)obj;
		if (att == null)
		{
			return false;
		}
		return Type == att.Type && SubLevel == att.SubLevel;
	}

	public static bool operator == (AbilityTypeAndSubLevel t1, AbilityTypeAndSubLevel t2)
	{
		// The casts to object avoid calling this operator again recursively.
		return (object)t1 == null && (object)t2 == null || (object)t1 != null && t1.Equals(t2);
	}

	public static bool operator != (AbilityTypeAndSubLevel t1, AbilityTypeAndSubLevel t2)
	{
		return (object)t1 == null && (object)t2 != null || (object)t1 != null && !t1.Equals(t2);
	}
	
}
