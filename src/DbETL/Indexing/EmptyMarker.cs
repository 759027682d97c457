/// <summary>
/// Holds no state; an instance carries meaning only by its type.
/// </summary>
internal sealed class EmptyMarker
{
    public EmptyMarker()
    {
    }
}
