/// <summary>
/// Culling method, determining what to do with Decals that are outside a specified set of frustums/projectors.
/// </summary>
public enum CullMethod
{
    /// <summary>
    /// Keep them.
    /// </summary>
    None,

    /// <summary>
    /// Remove them.
    /// </summary>
    Remove
}
