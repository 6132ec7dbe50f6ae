/// <summary>
/// An element of a dynamically filled UI list.
/// </summary>
public interface IDynamicListElement<T>
{
    /// <summary>
    /// The selected flag is passed in with the data each time, so an implementation has to redraw
    /// its selected state on every call.
    /// </summary>
    void UpdateUI(T data, bool selected);
}
