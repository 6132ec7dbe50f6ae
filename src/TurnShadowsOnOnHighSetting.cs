/*
 * Turns shadow casting on for this object's renderers when shadow quality is set to High, and off
 * otherwise; Start applies it once.
 */
using UnityEngine;

/// <summary>
/// Turn on Shadows on High Setting
/// </summary>
public class TurnShadowsOnOnHighSetting : MonoBehaviour
{
	void Start () 
	{
        UpdateShadow ();
	}

    public void UpdateShadow()
    {
        // Covers only this object, not its children.
        Renderer[] rends = gameObject.GetComponents<Renderer>();
        foreach (Renderer rend in rends)
            rend.shadowCastingMode = SettingsHolder.currentSettings.shadowQuality == ShadowQuality.High ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }
}
