/// <summary>
/// A value shared by reference, so that one side can switch it and another read it later.
/// </summary>
public class Pointer<T>
{
    public T Value;

    public Pointer()
    {
    }

    public Pointer(T value)
    {
        Value = value;
    }
}
