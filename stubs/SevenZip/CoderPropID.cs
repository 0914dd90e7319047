// Stands in for the 7-Zip SDK's CoderPropID: the ids of coder properties that
// ISetCoderProperties.SetCoderProperties (src/SevenZip/ICoder.cs) takes. No code names a value.
namespace SevenZip
{
    public enum CoderPropID
    {
    }
}
