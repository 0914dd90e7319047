/*
 * Limits Json.NET's property discovery for Unity Vector2 and Vector3 to their x, y and, for
 * Vector3, z members, so no other properties the default resolver finds are written or read; every
 * other type gets the default rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;


class CustomContractResolver : DefaultContractResolver
{
    public static CustomContractResolver S;

    public CustomContractResolver()
    {
        // Each construction replaces the shared instance, so S always points at the most recently
        // created resolver.
        S = this;
    }


    protected override IList<JsonProperty> CreateProperties(System.Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        if (type == typeof(Vector2))
        {
            return base.CreateProperties(type, memberSerialization)
                       .Where(a => a.PropertyName == "x" || a.PropertyName == "y")
                       .ToList();
        }

        if (type == typeof(Vector3))
        {
            return base.CreateProperties(type, memberSerialization)
                       .Where(a => a.PropertyName == "x" || a.PropertyName == "y" || a.PropertyName == "z")
                       .ToList();
        }

        return base.CreateProperties(type, memberSerialization);
    }
}
