/*
 * Drives the lights under an entity. Each frame it picks a target intensity, colour and offset,
 * then eases the lights toward them with a factor that climbs from 0 to 1 at transitionSpeed per
 * second. While on, the LightData profile selects flicker (random jitter between base and flicker
 * values), blink (timed on and off) or a steady light; while off, the target is black at zero
 * intensity. Night lights switch themselves by the daylight cycle's hour. The same on flag drives
 * the looping sound, child particles and emissive materials, and it is stored in map data and save
 * data and synced over Photon.
 */
using UnityEngine;
using System.Collections.Generic;

public class LightEmitter : Entity
{
    public bool isOn = true;
    /// <summary>
    /// Every child Light. Index 0 is the main light: its position, range and shadows are driven,
    /// and its colour and intensity feed the emissive surfaces and the sound volume.
    /// </summary>
    private Light[] lightSource;
    /// <summary>
    /// Local position of the first light at Awake; flicker jitters around it and the steady mode
    /// returns to it.
    /// </summary>
    private Vector3 originalrelativePosition;
    public bool shadowEnabled = true;
    public bool nightLight;
    /// <summary>
    /// On state read from map data. InitEntity restores isOn to it, and since it defaults to false,
    /// a light with no isOn key starts off.
    /// </summary>
    private bool originalOnState;
    public bool customProperties;
    public LightData lightProperties;
    [Tooltip("Looping sound clip played when lightemitter is ON.")]
    public AudioClip sound;
    public bool updateVolume;

    private AudioSource audioSource;

    #region Internal vars

    /// <summary>
    /// Seconds left until the next flicker or blink step.
    /// </summary>
    private float counter;
    private Vector3 targetPosition;
    /// <summary>
    /// Lerp factor. It is reset to 0 for each new target and then grows until it reaches 1.
    /// </summary>
    private float interpolCounter;
    private float targetIntensity;
    private Color targetColor;
    private bool flag; //used in flickering to track state
    public Renderer[] emissiveSurfaces;
    #endregion

    public Transform rotX;
    public Transform rotY;
    public float rotationX;
    public float rotationY;

    private DayLightCycle daylight;

    public LightEmitter()
        : base()
    {
    }

    public override void Awake()
    {
        base.Awake();

        // Photon observes only this component, so OnPhotonSerializeView carries the synced state.
        photonView.ObservedComponents = new List<Component>(new Component[] { this });
        photonView.synchronization = ViewSynchronization.ReliableDeltaCompressed;

        lightSource = GetComponentsInChildren<Light>();
        // At least one child Light is required, or this index throws.
        originalrelativePosition = lightSource[0].transform.localPosition;
        targetPosition = originalrelativePosition;
        daylight = DayLightCycle.GetInstance();
        if(sound != null)
        {
            // The light range is handed to CreateAudioSource, so lightProperties must already be
            // set when Awake runs.
            audioSource = AssetDB.GetInstance().CreateAudioSource(gameObject, SoundType.AmbientEffect, lightProperties.range);
            audioSource.clip = sound;
            audioSource.loop = true;
        }
    }

    public override void InitEntity()
    {
        base.InitEntity();

        isOn = originalOnState;

        if (isOn)
        {
            SetStateOn();
        }
        else
        {
            SetStateOff();
        }
        // Applied now so the range is correct before the first Update.
        lightSource[0].range = lightProperties.range;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        daylight = null;
    }

    void Update()
    {
        //only interpolate on interpolScalar
        if (interpolCounter < 1)
        {
            // At transitionSpeed 5 the factor reaches 1 after 0.2 s. Because each frame lerps from
            // the current value, the light gets close to the target well before then.
            interpolCounter += lightProperties.transitionSpeed * Time.deltaTime;
        }

        //update timer for toggling between flash and base state.
        counter -= Time.deltaTime;
        //needs to be before modifying ISON
        bool updateTime = counter <= 0;

        if (isOn)
        {
            if (lightProperties.doFlicker)
            {
                if (updateTime)
                {
                    interpolCounter = 0;
                    // Random.Range with ints excludes its upper bound, so with factor 80 the rate
                    // is 20 times 0.2 to 1.79, which is 4 to 35.8 flickers per second.
                    float offsetflickerspeed = ((float)lightProperties.flickerSpeed) * Random.Range(100 - lightProperties.FlickerRandomFactor, 100 + lightProperties.FlickerRandomFactor) / 100f;
                    // A zero rate falls back to 1-second steps instead of dividing by zero;
                    // otherwise the delay is the inverse, for example 0.05 s at 20.
                    counter = offsetflickerspeed == 0 ? 1 : 1f / offsetflickerspeed;
                    // Each step picks a new random offset within moveRadius of the original
                    // position; moveRadius 0 keeps the light still.
                    targetPosition = originalrelativePosition + Random.onUnitSphere * lightProperties.moveRadius;
                    // flag alternates the targets: with flag false the step heads to the flicker
                    // values, and the next step goes back to the base values.
                    targetIntensity = flag ? lightProperties.baseIntensity : lightProperties.flickerIntensity;
                    targetColor = flag ? lightProperties.baseColor.ToColor() : lightProperties.flickerColor.ToColor();
                    flag = !flag;
                }
            }
            else if (lightProperties.doBlink)
            {
                if (updateTime)
                {
                    interpolCounter = 0;
                    // When flag is true, the light heads to base for onDurationSec; when false, it
                    // fades to black for offDurationSec.
                    counter = flag ? lightProperties.onDurationSec : lightProperties.offDurationSec;
                    targetIntensity = flag ? lightProperties.baseIntensity : 0;
                    targetColor = flag ? lightProperties.baseColor.ToColor() : Color.black;
                    flag = !flag;
                }
            }
            else
            {
                // Targets, including position, are reset every frame, so turning flicker off puts
                // the light back in its original spot.
                targetIntensity = lightProperties.baseIntensity;
                targetColor = lightProperties.baseColor.ToColor();
                targetPosition = originalrelativePosition;
            }
        }
        else
        {
            //off count
            targetIntensity = 0;
            targetColor = Color.black;
        }

        if (daylight != null && nightLight)
        {
            if(!GetState())
            {
                // Switches on after one hour before sunset or before one hour after sunrise; for
                // example, sunset 20 and sunrise 6 mean after 19 or before 7.
                if(daylight.hourOfDay > daylight.sunsetHour - 1 || daylight.hourOfDay < daylight.sunriseHour + 1)
                {
                    SetStateOn();
                }
            }
            if(GetState())
            {
                // Switches off only strictly inside those bounds, so at exactly 19 or 7 the state
                // holds. Targets were already chosen above, so a switch shows from the next frame.
                if (daylight.hourOfDay < daylight.sunsetHour - 1 && daylight.hourOfDay > daylight.sunriseHour + 1)
                {
                    SetStateOff();
                }
            }
        }
        //do actual interpolation
        for (int i = 0; i < lightSource.Length; i++)
        {
            // Lerping from the current value with a rising factor eases the change out, and it
            // lands on the target once interpolCounter reaches 1.
            lightSource[i].intensity = Mathf.Lerp(lightSource[i].intensity, targetIntensity, interpolCounter);
            lightSource[i].color = Color.Lerp(lightSource[i].color, targetColor, interpolCounter);
        }
        // Only the first light moves.
        lightSource[0].transform.localPosition = Vector3.Lerp(lightSource[0].transform.localPosition, targetPosition, interpolCounter);
        
        #region Audio
        if (updateVolume && audioSource != null)
        {
            // Volume is the first light's eased intensity divided by the brighter of base and
            // flicker intensity, so full brightness gives about 1.
            audioSource.volume = Mathf.Lerp(lightSource[0].intensity, targetIntensity, interpolCounter) / Mathf.Max(lightProperties.baseIntensity, lightProperties.flickerIntensity);
        }
        #endregion

        // Renderer.material gives each renderer its own material instance, so the shared material
        // is left as it is.
        for (int i = 0; i < emissiveSurfaces.Length; i++)
        {
            //now 0 intensity leads to turning off emission in material.
            emissiveSurfaces[i].material.SetColor("_EmissionColor", lightSource[0].color * lightSource[0].intensity);
        }


        if (rotX != null)
        {
            // Rotations are set absolutely every frame from rotationX and rotationY, which map
            // data supplies.
            rotX.localRotation = Quaternion.Euler(new Vector3(rotationX, 0, 0));
        }
        if (rotY != null)
        {
            rotY.localRotation = Quaternion.Euler(new Vector3(0, rotationY, 0));
        }

        // Range and shadows are reapplied every frame, so edits to lightProperties or
        // shadowEnabled take effect while running.
        lightSource[0].range = lightProperties.range;
        lightSource[0].shadows = shadowEnabled ? LightShadows.Soft : LightShadows.None;
    }

    public void SetStateOn()
    {
        isOn = true;
        // Restarts the fade toward whatever targets the next Update chooses.
        interpolCounter = 0;

        if (sound != null && audioSource != null)
        {
            audioSource.Play();
        }

        // Particles are looked up on each call, so children added later are included.
        ParticleSystem[] parts = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in parts)
        {
            part.Play();
        }
    }

    public void SetStateOff()
    {
        isOn = false;
        targetIntensity = 0;

        if (sound != null && audioSource != null)
        {
            audioSource.Stop();
        }

        ParticleSystem[] parts = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in parts)
        {
            part.Stop();
        }
    }

    public void ToggleState()
    {
        if (isOn)
        {
            SetStateOff();
        }
        else
        {
            SetStateOn();
        }
    }
    public bool GetState()
    {
        return isOn;
    }

    public override void DeserializeEntity(Dictionary<string, object> serializedState, MapData mapData, bool isLiveGame)
    {
        base.DeserializeEntity(serializedState, mapData, isLiveGame);

        if(serializedState.ContainsKey("customProperties"))
        {
            customProperties = (bool)serializedState["customProperties"];
        }

        // The map profile replaces the inspector profile only when customProperties is set. It may
        // arrive as a string to deserialize or as a LightData object.
        if (customProperties)
        {
            //may be null if we dont have serializedState for e.g. Light
            LightData defaultProperties = lightProperties;
            if (serializedState.ContainsKey("lightProperties"))
            {
                if (serializedState["lightProperties"] is string)
                {
                    lightProperties = Utilities.StringDeSerializeObject<LightData>((string)serializedState["lightProperties"]);
                }
                else
                {
                    lightProperties = (LightData)serializedState["lightProperties"];
                }
            }

            // Without a usable profile from the map, the inspector profile is restored and the
            // light is marked not custom, so SerializeEntity will not write lightProperties.
            if (lightProperties == null)
            {
                lightProperties = defaultProperties;
                customProperties = false;
            }
        }
        
        

        if (serializedState.ContainsKey("isOn"))
        {
            isOn = (bool)serializedState["isOn"];
            // Also kept as the on state that InitEntity restores.
            originalOnState = isOn;
        }

        if (serializedState.ContainsKey("nightLight"))
        {
            nightLight = (bool)serializedState["nightLight"];
        }
        if (serializedState.ContainsKey("shadowEnabled"))
        {
            shadowEnabled = (bool)serializedState["shadowEnabled"];
        }

        if (serializedState.ContainsKey("lightRotX"))
        {
            rotationX = (float)serializedState["lightRotX"];
        }

        if (serializedState.ContainsKey("lightRotY"))
        {
            rotationY = (float)serializedState["lightRotY"];
        }
    }

    public override void SerializeEntity(Dictionary<string, object> serializedState)
    {
        base.SerializeEntity(serializedState);

        // lightProperties is written only when customProperties is true, which matches what
        // DeserializeEntity reads.
        serializedState.Add("customProperties", customProperties);
        if (customProperties)
        {
            serializedState.Add("lightProperties", lightProperties);
        }
        serializedState.Add("isOn", isOn);
        serializedState.Add("nightLight", nightLight);
        serializedState.Add("shadowEnabled", shadowEnabled);
        serializedState.Add("lightRotX", rotationX);
        serializedState.Add("lightRotY", rotationY);
    }

    public override void LoadSavedState(EntitySaveData data)
    {
        base.LoadSavedState(data);
        // Save data overrides the map state and applies it at once, starting or stopping the sound
        // and particles.
        isOn = data.state;

        if (isOn)
        {
            SetStateOn();
        }
        else
        {
            SetStateOff();
        }
    }

    public override void SaveState(EntitySaveData data)
    {
        base.SaveState(data);
        data.state = isOn;
    }

    #region PHOTON
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // PUN passes one stream for both directions: Serialize writes isOn when sending and
        // overwrites it when receiving.
        bool previousState = isOn;
        stream.Serialize(ref isOn);
        // On receive, the state methods run only on a real change, so sound and particles do not
        // restart on every sync.
        if (!stream.isWriting && previousState != isOn)
        {
            if (isOn)
            {
                SetStateOn();
            }
            else
            {
                SetStateOff();
            }
        }
        Debug.Log("Light synch " + stream.isWriting + " "  + isOn);
    }
    #endregion
}

/// <summary>
/// Serializable so the profile can be edited in the inspector and stored in map data.
/// </summary>
[System.Serializable]
public class LightData
{
    public float baseIntensity = 1f;
    public float range = 5f;
    public ColorWrapper baseColor; //use ColorWrapper just for HTML serialize
    [Tooltip("How fast the light color and intensity change to a new value")]
    public float transitionSpeed = 5.0f;
    //FLICKER SETTINGS
    public bool doFlicker;
    [Tooltip("The light intensity of the flickered state. Changes TO this intensity")]
    public float flickerIntensity = 1.2f;
    [Tooltip("The color of the flickered state. Changes TO this color")]
    public ColorWrapper flickerColor;
    [Tooltip("Flickers per second"), Range(1, 100)] //updates per second - needed because flicker does Random Onsphere so must be recalucated per flicker, if provided via transition it is not available and hence will stand still between updates
    public int flickerSpeed = 20;
    /// <summary>
    /// Percent of random spread applied to flickerSpeed.
    /// </summary>
    public int FlickerRandomFactor = 80;
    public float moveRadius = 0f; //movement allowed while flickering

    public bool doBlink;
    /// <summary>
    /// Seconds the blink stays at base intensity and at black.
    /// </summary>
    public float onDurationSec;
    public float offDurationSec;
}
