using UnityEngine;

/// <summary>
/// Depth texture mode requested from the camera.
/// </summary>
public enum CustomDepthTextureMode
{
    /// <summary>
    /// Zero means no depth texture is requested.
    /// </summary>
    None = 0,

    /// <summary>
    /// Generate either a low resolution depth or a depth + normals texture, based on the rendering path.
    /// </summary>
    Normal = 1
}
