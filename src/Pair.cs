/// <summary>
/// Value-type pair with public fields a and b, copied on assignment.
/// </summary>
public struct Pair<T, V>
{
    public T a;
    public V b;
}
