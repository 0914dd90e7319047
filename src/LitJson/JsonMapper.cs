/*
 * Declares delegates for writing objects to a JsonWriter, for converting input values, and for
 * creating IJsonWrapper instances, plus a record of reflected member metadata.
 */
namespace LitJson {
    using System;
    using System.Reflection;

    internal delegate void ExporterFunc(System.Object obj, JsonWriter writer);
    public delegate void ExporterFunc<T>(T obj, JsonWriter writer);

    internal delegate System.Object ImporterFunc(System.Object input);
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    public delegate IJsonWrapper WrapperFactory();

    /// <summary>
    /// Pairs a reflected member with a flag that tells whether it is a field, and a Type.
    /// </summary>
    internal struct PropertyMetadata {
        public System.Reflection.MemberInfo Info;
        public bool IsField;
        public Type Type;
    }
}
