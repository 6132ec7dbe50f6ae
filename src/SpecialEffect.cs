/*
 * Plays a pooled visual and audio effect made of child particle systems, one randomly chosen sound
 * clip and intensity-animated lights. Awake stops the particles and creates the audio source;
 * without autoPlay it disables the component, so Update does nothing until Play enables it. Play
 * records the start time and restarts every part. Update animates the lights and, once
 * destroyAfterSecs has passed, calls Stop and returns the object to the pool. Stop silences the
 * lights, sound and particles, unregisters the object and disables the component again.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatedLight
{
    public string name;
    public Light lightSource;
    public AnimationCurve intensityCurve;
    public bool flickerLight;
    [Tooltip("Maximum deviation percents from light curve intensity")]
    public int flickerStrength; //max deviation in percents

    [Tooltip("Maximum irregularity in flicker speed in percents")]
    public int FlickerRandomFactor;

    [Tooltip("How many times a second the light flickers")]
    public int flickerSpeed = 20; //flickers per second

    [Tooltip("How fast the light speed and color is interpolated")]
    public float transitionSpeed = 5;

    [NonSerialized] public float interpolCounter;
}

[Serializable]
public class SpecialEffect : MonoBehaviour
{
    [AssetID(AssetRefType.SpecialFX)]
    public int assetID;
    public bool autoPlay;

    public AudioClip[] soundEffects;
    private AudioSource audioSrc;
    public SoundType soundType;
    public float soundRange = -1;

    public bool loopSound;
    public AnimatedLight[] lightEffects;
    /// <summary>
    /// 0 turns this off. Otherwise it is the number of seconds after Play at which Update stops the
    /// effect and returns it to the pool, unless partOfSequence is set.
    /// </summary>
    public float destroyAfterSecs = 0;
    internal bool isPlaying = false;
    private float startTime = 0;

    [Tooltip("The combined duration of the full attack. Shot-duration will be attack-Duration divided by number of shots(that's how long the attack animation will play).")]
    public float attackDuration = 0.5f;

    public ParticleSystem[] particles;
    public bool randomizePitch = true;

    public float disablePartsAfterSecs;
    public GameObject[] disabledParts;

    void Awake()
    {
        // The particle list is gathered here, replacing any inspector value, and each system is
        // stopped with its children so nothing plays before Play.
        particles = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem part in particles)
        {
            part.playOnAwake = false;
            part.Stop(true);
        }

        if (soundEffects != null && soundEffects.Length > 0)
        {
            audioSrc = AssetDB.GetInstance().CreateAudioSource(gameObject, soundType, soundRange);
            audioSrc.loop = loopSound;
        }

        if (autoPlay)
        {
            Play(false); //assume false, audible radius unknown.
        }
        else
        {
            enabled = false;
        }
    }

    private float targetIntensity;
    /// <summary>
    /// counter and targetIntensity are single fields shared by every flickering entry in
    /// lightEffects, so all of them step on one timer.
    /// </summary>
    private float counter;

    void Update()
    {
        counter -= UnityEngine.Time.deltaTime;


        UpdateLightCurves();
        if (destroyAfterSecs > 0 && Time.time - startTime > destroyAfterSecs && !partOfSequence)
        {
            Stop();
            AssetDB.GetInstance().ReturnPooledInstance(gameObject);
        }

        // Re-runs every frame once the threshold has passed, not just once.
        if (disablePartsAfterSecs > 0 && Time.time - startTime > disablePartsAfterSecs)
        {
            for (var i = 0; i < disabledParts.Length; i++)
            {
                disabledParts[i].SetActive(false);
            }
        }
    }

    private void UpdateLightCurves()
    {
        var animTime = Time.time - startTime;
        for (var i = 0; i < lightEffects.Length; i++)
        {
            var pointlight = lightEffects[i];
            if (pointlight.lightSource != null)
            {
                if (isPlaying)
                {
                    // Grows by transitionSpeed per second and is reset to 0 each time a new
                    // flicker target is picked.
                    pointlight.interpolCounter += pointlight.transitionSpeed * Time.deltaTime;
                    if (pointlight.flickerLight)
                    {
                        if (counter <= 0)
                        {
                            // Example: flickerSpeed 20 and FlickerRandomFactor 10 make the int
                            // Random.Range return 90 to 109, so the next target comes after 1 /
                            // (20 × 0.90 to 1.09), about 0.046 to 0.056 seconds.
                            counter = 1 /
                                      (pointlight.flickerSpeed * UnityEngine.Random.Range(100 - pointlight.FlickerRandomFactor, 100 + pointlight.FlickerRandomFactor) / 100f);
                            // Example: a curve value of 2 with flickerStrength 25 gives a target
                            // between 2 × 0.75 and 2 × 1.24.
                            targetIntensity = pointlight.intensityCurve.Evaluate(animTime) * UnityEngine.Random.Range(100 - pointlight.flickerStrength, 100 + pointlight.flickerStrength) / 100f;
                            pointlight.interpolCounter = 0;
                        }

                        // Mathf.Lerp clamps its fraction at 1, so once interpolCounter reaches 1
                        // the light holds the target until the next one is picked.
                        pointlight.lightSource.intensity = Mathf.Lerp(pointlight.lightSource.intensity, targetIntensity, pointlight.interpolCounter);
                    }
                    else
                    {
                        pointlight.lightSource.intensity = pointlight.intensityCurve.Evaluate(animTime);
                    }
                }
                else
                {
                    pointlight.lightSource.intensity = 0;
                }
            }
        }
    }

    /// <summary>
    /// When true, the destroyAfterSecs timer never stops or returns this effect itself.
    /// </summary>
    internal bool partOfSequence = false;

    public void Play(bool relevant = false)
    {
        enabled = true;
        startTime = Time.time;
        isPlaying = true;
        PlayEffects(relevant);
    }

    private void PlayEffects(bool relevant)
    {
        // Deactivating and then reactivating the object runs its components' disable and enable
        // cycle before playback starts.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        if (soundEffects != null && soundEffects.Length > 0 && audioSrc != null)
        {
            // Volume is set only for these three sound types; any other type keeps whatever volume
            // it already had.
            if (soundType == SoundType.Footsteps || soundType == SoundType.Weapon_reload || soundType == SoundType.Impact)
            {
                if (relevant)
                {
                    audioSrc.volume = 1;
                }
                else
                {
                    audioSrc.volume = 0.75f;
                }
            }

            audioSrc.clip = soundEffects[UnityEngine.Random.Range(0, soundEffects.Length)];
            if (randomizePitch)
            {
                // The int Random.Range gives 90 to 109, so pitch falls between 0.90 and 1.09.
                audioSrc.pitch = UnityEngine.Random.Range(90, 110) / 100f;
            }
            audioSrc.Play();
        }

        if (particles != null)
        {
            foreach (var particle in particles)
            {
                // Stopping, rewinding and clearing before Play makes a replay start from an empty
                // system instead of continuing the previous burst.
                particle.Stop(true);
                particle.time = 0f;
                particle.Clear(true);
                particle.Play(true);
            }
        }

        if (RoofPoppingManager.GetInstance() != null)
        {
            if (RoofPoppingManager.GetInstance().RegisterDynamicObject(gameObject))
            {
                RoofPoppingManager.GetInstance().ProcessObject(RoofPoppingManager.GetInstance().roofPoppingY, gameObject);
            }
            else
            {
                Utilities.SetRendererVisibilityMode(gameObject, true);
            }
        }

        for (var i = 0; i < disabledParts.Length; i++)
        {
            disabledParts[i].SetActive(true);
        }
    }

    public void Stop()
    {
        if (audioSrc != null)
        {
            audioSrc.Stop();
        }

        this.isPlaying = false;
        foreach (var pointlight in lightEffects)
        {
            if (pointlight.lightSource != null)
            {
                pointlight.lightSource.intensity = 0;
            }
        }
        // Particles are stopped with their children but not cleared, so particles already emitted
        // finish their lifetime.
        foreach (var particle in particles)
        {
            particle.Stop(true);
        }

        if (RoofPoppingManager.GetInstance() != null)
        {
            RoofPoppingManager.GetInstance().UnRegisterDynamicObject(gameObject);
        }
        // Disabling the component halts Update until the next Play.
        enabled = false;
    }
}
