/*
 * Lists five conditions: inside an array, inside an object, not a property, a property, and a
 * value.
 */
namespace LitJson {
    internal enum Condition {
        InArray, InObject, NotAProperty, Property, Value
    }
}
