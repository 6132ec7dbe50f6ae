/*
 * Sums weapon stat modifiers in WeaponProperties, and in DayLightCycle advances an in-game clock
 * that drives the sun, anti-sun, moon and ambient light. DayLightCycle picks light colors from a
 * column of combinedLightMap chosen by the hour and swings each light through quarter arcs between
 * set hours. It commits a new sun rotation only once the sun has moved past a threshold that
 * shrinks near sunrise and sunset. Start spawns one weather effect per weatherEffectRefs entry,
 * and Update keeps those effects over the camera and hides the active one while this object is
 * underground. The master client picks random weather on a timer in Dynamic mode and sends it
 * through GameManager.UpdateClientWeather.
 */
using Photon;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WeaponProperties : System.ICloneable
{
    public int magazineSize;
    public float reloadTime;
    public int reloadAmount;
    [Range(-99, 999)]
    [Tooltip("Changed how fast the aim animation is played. Negative makes it slower, positive makes it faster")]
    public int aimSpeedModifier = 0;
    public bool oneHanded;
    public float damageModifier;
    public int accuracyModifier;
    public int criticalChanceModifier;
    [Tooltip("Modifies the target armors damage reduction value. Positive value adds armor, negative value reduces armor")]
    public int armorDRModifier;

    public WeaponProperties()
    {
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, and every field here is an int, float or bool, so the
    /// copy shares no state with the original.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }

    /// <summary>
    /// Adds the modifier field by field, for example a magazineSize of 30 with a modifier of 5
    /// gives 35, while negative values lower the stat. reloadAmount is left unchanged, and
    /// oneHanded is ORed, so once any modifier sets it, it stays set.
    /// </summary>
    public void applyModifier(WeaponProperties modifier)
    {
        magazineSize += modifier.magazineSize;
        reloadTime += modifier.reloadTime;
        aimSpeedModifier += modifier.aimSpeedModifier;
        damageModifier += modifier.damageModifier;
        accuracyModifier += modifier.accuracyModifier;
        criticalChanceModifier += modifier.criticalChanceModifier;
        armorDRModifier += modifier.armorDRModifier;
        oneHanded |= modifier.oneHanded;
    }
}

public class DayLightCycle : Photon.MonoBehaviour
{
    public Texture2D combinedLightMap;
    public Light sun;
    public Light antiSun;
    public Light moon;
    public float sunIntensity = 1.2f;
    public float moonIntensity = 1f;
    public float antiSunIntensity = 0.4f;
    public float ambientIntensity = 0.5f;
    public float antiSunFixedXAngle = 30;
    public float lightRainSunIntensityMultiplier = 0.5f;
    public int sunriseHour = 6;
    public int sunsetHour = 20;
    public int moonriseHour = 20;
    public int moonsetHour = 6;
    /// <summary>
    /// Update keeps this value in the range 0 to under 24.
    /// </summary>
    public float hourOfDay = 12;
    public float timeMultiplier = 8;
    public Vector3 noonSunDirection;
    public Vector3 moonHighestDirection;
    private float angle;
    private RoofPoppingManager roofPoppingManager;
    private Transform isoCamera;
    private Quaternion lastSunRotation;
    private Quaternion lastMoonRotation;
    /// <summary>
    /// Holds the threshold in degrees that the sun must turn before its rotation is committed;
    /// Recalculate sets it each call.
    /// </summary>
    private double precison;
    //Left these as IDs incase we want to add more than 1 particle effect from the same type.
    [Tooltip("List of weather effects. Must match the type list from selectedWeatherSetting , excluding 'dynamic'.\n For example: 0:Clear, 1:Dust_Storm, 2:Light_rain ...etc ")]
    [AssetRef(AssetRefType.SpecialFX)]
    public int[] weatherEffectRefs;
    //Insances for the weather effects
    private SpecialEffect[] weatherParticleInsances;
    //Stores the current active weather type
    public WeatherEffects selectedWeatherSetting = WeatherEffects.Dynamic;
    /// <summary>
    /// The numeric value minus 1 indexes weatherParticleInsances.
    /// </summary>
    internal WeatherEffects activeWeatherType;
    internal SpecialEffect activeWeatherParticles;
    //Timer for autumatically changing effects between 1 and 10 min.
    private float dynamicWeatherTimer = 60;
    private bool wasUnderground;
    /// <summary>
    /// Records which effect the underground visibility was last applied to, so that Update
    /// reapplies it when the active effect changes.
    /// </summary>
    private SpecialEffect visibilityAppliedParticles;
    /// <summary>
    /// Being static, this value survives across instances in the same process, so each new random
    /// time of day can be spaced from the previous one; -1 means none has been rolled yet.
    /// </summary>
    private static float lastRandomTime = -1;

    public static DayLightCycle instance = null;
    public static DayLightCycle GetInstance()
    {
        return instance;
    }
    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        roofPoppingManager = RoofPoppingManager.GetInstance();
        if (FindObjectOfType<IsoCameraMovement>() != null)
            isoCamera = FindObjectOfType<IsoCameraMovement>().transform;

        if (GameManager.GetInstance() != null)
        {
            hourOfDay = GameManager.GetInstance().serverConfig.hourOfDay;
            // A configured hour of -1 asks for a random time, but only the master client rolls
            // one. On other clients, -1 stays until Update wraps it to 23, unless it is set
            // elsewhere.
            if (hourOfDay == -1 && PhotonNetwork.isMasterClient)
            {
                if (lastRandomTime == -1)
                {
                    hourOfDay = Random.Range(0f, 23f);
                    lastRandomTime = hourOfDay;
                }
                else //Add some spacing between last time of day and our next one
                {
                    // For example, a last time of 20 plus a roll of 7 gives 27 % 24 = 3.
                    hourOfDay = (lastRandomTime + Random.Range(4f, 12f)) % 24;
                    lastRandomTime = hourOfDay;
                }
            }

            selectedWeatherSetting = GameManager.GetInstance().serverConfig.weather;
            dynamicWeatherTimer = Random.Range(60f, 600f);
        }

        // Creates one instance per ref, parented to this object, with slot i holding the effect
        // for weatherEffectRefs[i].
        weatherParticleInsances = new SpecialEffect[weatherEffectRefs.Length];
        for (int i = 0; i < weatherEffectRefs.Length; i++)
        {
            //Instantiate Weather Effect object, set our gameobject as the parent, store the instance
            GameObject tempHolder = GameObject.Instantiate(AssetDB.GetInstance().GetPrefab<SpecialEffect>(weatherEffectRefs[i]).gameObject, transform.position, Quaternion.identity);
            tempHolder.transform.parent = transform;
            weatherParticleInsances[i] = tempHolder.GetComponent<SpecialEffect>();
        }


        //Play the weather effect from the dropdown
        PlayWeatherEffect(selectedWeatherSetting);
    }

    public void Update()
    {
        if (GameManager.GetInstance() != null && GameManager.GetInstance().IsMatchStarted())
            hourOfDay += Time.deltaTime * timeMultiplier / 3600f;

        // Wrapping drops any overflow past 24, so the hour resets to exactly 0.
        if (hourOfDay >= 24)
            hourOfDay = 0;

        if (hourOfDay < 0)
            hourOfDay = 24 + hourOfDay;

        Recalculate();

        if (isoCamera != null)
        {
            // Keeps every weather effect centered on the camera horizontally, at this object's
            // height.
            for (int i = 0; i < weatherParticleInsances.Length; i++)
            {
                Vector3 holder = isoCamera.transform.position;
                holder.y = this.transform.position.y;
                weatherParticleInsances[i].transform.position = holder;
            }
        }

        //Dynamic weather effect support.
        if (PhotonNetwork.isMasterClient && selectedWeatherSetting == WeatherEffects.Dynamic)
        {
            // Without a GameManager, the timer runs without waiting for a match to start.
            if (GameManager.GetInstance() == null || GameManager.GetInstance().IsMatchStarted())
            {
                dynamicWeatherTimer -= Time.deltaTime;
                if (dynamicWeatherTimer <= 0)
                {
                    //Set to 1 and 10 min again
                    dynamicWeatherTimer = Random.Range(60f, 600f);
                    PlayWeatherEffect(WeatherEffects.Dynamic);
                }
            }
        }

        if (RoofPoppingManager.GetInstance() != null)
        {
            bool underground = RoofPoppingManager.GetInstance().IsTerrainPoppedAtPosition(transform.position);
            // Visibility is only changed when the underground state flips or the active effect
            // changes, not every frame.
            if ((wasUnderground != underground || visibilityAppliedParticles != activeWeatherParticles) && activeWeatherParticles != null)
            {
                Utilities.SetRendererVisibilityMode(activeWeatherParticles.gameObject, !underground);
            }

            wasUnderground = underground;
            visibilityAppliedParticles = activeWeatherParticles;
        }
    }
    public void Recalculate()
    {
        // Maps the hour to a column, for example width 256 at hour 18 gives column 192. Because
        // the hour stays below 24, the index stays below the width.
        int index = (int)(combinedLightMap.width * (hourOfDay / 24f));

        float sunIntensity = this.sunIntensity;
        float antiSunIntensity = this.antiSunIntensity;

        if (activeWeatherType == WeatherEffects.Light_rain)
        {
            sunIntensity *= lightRainSunIntensityMultiplier;
            antiSunIntensity *= lightRainSunIntensityMultiplier;
        }

        // Each call closes 10% of the gap to the target, so the smoothing speed depends on frame
        // rate.
        sun.color = Color.Lerp(sun.color, combinedLightMap.GetPixel(index, 40), 0.1f);
        sun.intensity = Mathf.Lerp(sun.intensity, sunIntensity, 0.1f);

        antiSun.color = sun.color;
        antiSun.intensity = Mathf.Lerp(antiSun.intensity, antiSunIntensity, 0.1f);

        moon.color = combinedLightMap.GetPixel(index, 60);
        moon.intensity = moonIntensity;

        // A light is switched off while its brightest color channel is below 0.1.
        if (sun.color.maxColorComponent < 0.1)
        {
            sun.enabled = false;
            antiSun.enabled = false;
        }
        else
        {
            sun.enabled = true;
            antiSun.enabled = true;
        }

        if (moon.color.maxColorComponent < 0.1)
        {
            moon.enabled = false;
        }
        else
        {
            moon.enabled = true;
        }

        Color ambientColor = combinedLightMap.GetPixel(index, 20);
        RenderSettings.ambientLight = ambientColor;
        RenderSettings.ambientIntensity = ambientIntensity;

        // The sun turns about noonSunDirection's local up axis: -90° at sunrise, 0° at noon, 90°
        // at sunset and 180° at midnight. With sunrise at 6, hour 9 gives InverseLerp 0.5, which
        // is -45°. At exactly sunriseHour no branch matches and the rotation keeps its last value,
        // and the branches assume sunriseHour < 12 < sunsetHour.
        if (hourOfDay < 12 && hourOfDay > sunriseHour)
        {
            //Sun rises

            sun.transform.rotation = Quaternion.Euler(noonSunDirection) * Quaternion.AngleAxis(Mathf.Lerp(-90, 0, Mathf.InverseLerp(sunriseHour, 12, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay >= 12 && hourOfDay < sunsetHour)
        {
            //Sun sets

            sun.transform.rotation = Quaternion.Euler(noonSunDirection) * Quaternion.AngleAxis(Mathf.Lerp(0, 90, Mathf.InverseLerp(12, sunsetHour, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay >= sunsetHour && hourOfDay < 24)
        {
            //Sun goes down

            sun.transform.rotation = Quaternion.Euler(noonSunDirection) * Quaternion.AngleAxis(Mathf.Lerp(90, 180, Mathf.InverseLerp(sunsetHour, 24, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay < sunriseHour && hourOfDay >= 0)
        {
            //Sun goes up

            sun.transform.rotation = Quaternion.Euler(noonSunDirection) * Quaternion.AngleAxis(Mathf.Lerp(-180, -90, Mathf.InverseLerp(0, sunriseHour, hourOfDay)), Vector3.up);
        }

        // The moon's arc is the same but shifted, with moonHighestDirection reached at midnight.
        // At exactly moonriseHour or exactly hour 12 no branch matches, and the branches assume
        // moonsetHour < 12 < moonriseHour.
        if (hourOfDay < 24 && hourOfDay > moonriseHour)
        {
            //Moon rises
            moon.transform.rotation = Quaternion.Euler(moonHighestDirection) * Quaternion.AngleAxis(Mathf.Lerp(-90, 0, Mathf.InverseLerp(moonriseHour, 24, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay >= 0 && hourOfDay < moonsetHour)
        {
            //Moon sets
            moon.transform.rotation = Quaternion.Euler(moonHighestDirection) * Quaternion.AngleAxis(Mathf.Lerp(0, 90, Mathf.InverseLerp(0, moonsetHour, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay >= moonsetHour && hourOfDay < 12)
        {
            //Moon goes down
            moon.transform.rotation = Quaternion.Euler(moonHighestDirection) * Quaternion.AngleAxis(Mathf.Lerp(90, 180, Mathf.InverseLerp(moonsetHour, 12, hourOfDay)), Vector3.up);
        }
        else if (hourOfDay < moonriseHour && hourOfDay > 12)
        {
            //Moon goes up 
            moon.transform.rotation = Quaternion.Euler(moonHighestDirection) * Quaternion.AngleAxis(Mathf.Lerp(-180, -90, Mathf.InverseLerp(12, moonriseHour, hourOfDay)), Vector3.up);
        }

        // The distance in hours to the nearer of sunrise and sunset maps from 0–6 hours onto
        // 0.05–0.25 degrees, so 3 hours away gives 0.15°. Within 0.04 hours of either, the
        // threshold drops to 0.0001 so the lights move almost continuously there.
        float distanceFromSunrise = Mathf.Min(Mathf.Abs(hourOfDay - sunriseHour), Mathf.Abs(hourOfDay - sunsetHour));
        float ratio = Mathf.InverseLerp(0, 6, distanceFromSunrise);
        precison = Mathf.Lerp(0.05f, 0.25f, ratio);

        if (distanceFromSunrise < 0.04)
            precison = 0.0001f;

        // When the sun has turned far enough, both the sun and moon rotations are committed and
        // the anti-sun is re-aimed with its pitch forced to antiSunFixedXAngle. Otherwise both
        // lights snap back to their last committed rotations, so they move in discrete steps and
        // the moon updates only together with the sun.
        if (Quaternion.Angle(lastSunRotation, sun.transform.rotation) >= precison)
        {
            lastSunRotation = sun.transform.rotation;
            lastMoonRotation = moon.transform.rotation;

            antiSun.transform.LookAt(-sun.transform.forward);

            Vector3 rotation = antiSun.transform.rotation.eulerAngles;
            rotation.x = antiSunFixedXAngle;

            antiSun.transform.rotation = Quaternion.Euler(rotation);
        }
        else
        {
            sun.transform.rotation = lastSunRotation;
            moon.transform.rotation = lastMoonRotation;
        }

        // This overrides the enable step above, turning the anti-sun off while the camera's
        // position is popped and back on only while the sun is on.
        if (isoCamera != null && roofPoppingManager != null)
        {
            if (roofPoppingManager.IsTerrainPoppedAtPosition(isoCamera.position))
            {
                antiSun.enabled = false;
            }
            else if (sun.enabled)
            {
                antiSun.enabled = true;
            }
        }
    }

    public void PlayWeatherEffect(WeatherEffects effect)
    {
        // In Dynamic mode, rolling the same effect again leaves it playing instead of restarting
        // it. The master client, when not editing a map, sends the rolled type to the other
        // clients.
        if (effect == WeatherEffects.Dynamic)
        {
            //First we stop the current effect
            SpecialEffect lastAvtiveFX = activeWeatherParticles;
            //Then we randomly select the next effect
            activeWeatherType = GetRandomWeatherEffects();
            Debug.Log("Starting new dynamic weather " + activeWeatherType);

            //We get our particle effect from the weatherParticleInsances
            activeWeatherParticles = weatherParticleInsances[(int)activeWeatherType - 1];

            //If we are playing a new effect, then stop the previous one
            if (lastAvtiveFX != activeWeatherParticles)
            {
                if (lastAvtiveFX != null)
                    lastAvtiveFX.Stop();

                activeWeatherParticles.Play(false);
            }

            if (PhotonNetwork.isMasterClient && !GUIManager.isEditingMap && GameManager.GetInstance() != null)
            {
                GameManager.GetInstance().UpdateClientWeather((int)activeWeatherType);
            }
        }
        else
        {
            // A specific effect is always stopped and replayed, even when it is already the active
            // one.
            Debug.Log("Starting specific weather " + effect);
            if (activeWeatherParticles != null)
                activeWeatherParticles.Stop();

            activeWeatherType = effect;

            //We get our particle effect from the weatherParticleInsances
            activeWeatherParticles = weatherParticleInsances[(int)activeWeatherType - 1];

            //Start our new effects
            activeWeatherParticles.Play(false);

            if (PhotonNetwork.isMasterClient && !GUIManager.isEditingMap && GameManager.GetInstance() != null)
            {
                GameManager.GetInstance().UpdateClientWeather((int)effect);
            }
        }
    }

    /// <summary>
    /// Clears activeWeatherParticles, so Update's visibility step has no effect left to apply to.
    /// </summary>
    public void StopWeatherEffect(WeatherEffects effect)
    {
        if (activeWeatherParticles != null)
            activeWeatherParticles.Stop();

        activeWeatherParticles = null;
    }

    /// <summary>
    /// An integer roll of 0 to 99 gives light rain for 0–19 (20%), a dust storm for 20–39 (20%),
    /// and clear weather otherwise (60%).
    /// </summary>
    public static WeatherEffects GetRandomWeatherEffects()
    {
        //Start with {WeatherEffects.Clear} as default
        WeatherEffects weather = WeatherEffects.Clear;

        //Roll the die
        int rando = Random.Range(0, 100);

        //Check your first one, its chance is the first propability
        if (rando <= 19)
        {
            weather = WeatherEffects.Light_rain;
        }
        else if (rando > 19 && rando <= 39) //the next option, just for the 2nd type
        {
            weather = WeatherEffects.Dust_Storm;
        }

        return weather;
    }
}
