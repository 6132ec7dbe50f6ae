/// <summary>
/// Selects the texture to render onto the projector from the provided texture-sheet.
/// </summary>
public enum DecalType
{
    /// <summary>
    /// The full rgbs texture
    /// </summary>
    Full,

    /// <summary>
    /// Single-channel map describing how reflective the surface is
    /// </summary>
    Roughness,

    /// <summary>
    /// Per-pixel normal texture.
    /// </summary>
    Normal
}
