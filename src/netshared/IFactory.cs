/*
 * Builds an instance of T from a ushort identifier.
 */
namespace netshared
{
    public interface IFactory<T>
    {
        T Create(ushort id);
    }
}
