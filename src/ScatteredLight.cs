/*
 * Each physics step, lights this object with one third of the DayLightCycle object's light between
 * sunrise and sunset, and with nothing otherwise.
 */
using UnityEngine;

public class ScatteredLight : MonoBehaviour 
{
    private DayLightCycle dayLight;
    private Light sun;

	// Use this for initialization
	void Start () 
    {
        dayLight = FindObjectOfType<DayLightCycle>();
        // Reads the Light on the DayLightCycle's own object, which need not be its sun field.
        sun = dayLight.gameObject.GetComponent<Light>();
	}

    private void FixedUpdate()
    {
        if(dayLight.hourOfDay > dayLight.sunriseHour && dayLight.hourOfDay < dayLight.sunsetHour)
        {
            GetComponent<Light>().color = sun.color;
            GetComponent<Light>().intensity = sun.intensity / 3;
        }
        else
        {
            GetComponent<Light>().intensity = 0;
        }
    }
}
