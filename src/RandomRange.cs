/*
 * Holds a float interval, built from two values or from a JSON array, and draws random values from
 * it through Unity's random generator. Its operators scale, shift and add intervals, each
 * returning a new instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

[Serializable]
public class RandomRange
{
    public float Min;
    public float Max;

    public RandomRange(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public RandomRange(JArray jarr)
    {
        // Only the first two elements are read, as Min then Max, and a shorter array throws when
        // indexed.
        var levels = from a in jarr select a.Value<float>();
        var levelArr = levels.ToArray();
        Min = levelArr[0];
        Max = levelArr[1];
    }

    public float Value
    {
        get
        {
            // Equal bounds skip the random generator, so a fixed value uses no random draw.
            if (Min == Max)
            {
                return Min;
            }
            else
            {
                return UnityEngine.Random.Range(Min, Max);
            }
        }
    }

    public float Average
    {
        // This is the midpoint of the bounds, so 2 and 5 give 3.5.
        get { return (Min + Max) * 0.5f; }
    }

    public override string ToString()
    {
        // Each bound is rounded up for display, so 1.2 and 3.0 print "2 - 3".
        return UnityEngine.Mathf.CeilToInt(Min) + " - " + UnityEngine.Mathf.CeilToInt(Max);
    }

    public override bool Equals(object obj)
    {
        RandomRange rr = (RandomRange)obj;
        if (rr == null)
        {
            return false;
        }
        return Min == rr.Min && Max == rr.Max;
    }

    public static RandomRange operator *(RandomRange r, float s)
    {
        return new RandomRange(r.Min * s, r.Max * s);
    }

    public static RandomRange operator *(float s, RandomRange r)
    {
        return new RandomRange(r.Min * s, r.Max * s);
    }

    public static RandomRange operator +(RandomRange r1, RandomRange r2)
    {
        return new RandomRange(r1.Min + r2.Min, r1.Max + r2.Max);
    }

    public static RandomRange operator +(RandomRange r1, float f2)
    {
        return new RandomRange(r1.Min + f2, r1.Max + f2);
    }

    public static bool operator ==(RandomRange r1, RandomRange r2)
    {
        // Casting to object compares references and keeps this operator from calling itself.
        if ((object)r1 == null && (object)r2 == null)
        {
            return true;
        }

        return (object)r1 != null && r1.Equals(r2);
    }

    public static bool operator !=(RandomRange r1, RandomRange r2)
    {
        return !(r1 == r2);
    }
}
