/*
 * Makes a Light flicker: each time a randomly timed countdown expires, it picks new target color,
 * intensity and position, then eases toward them every frame.
 */
using UnityEngine;

public class FlickeringLight : MonoBehaviour
{
    public int averageFlickerSpeed = 20;
    public float moveRadius = 0.01f;
    public Color baseColor;
    public Color FlickerColor;
    public float baseIntensity;
    public float maxIntensity;

    private Light lightSource;
    private Vector3 originalrelativePosition;
    private float flickerCounter;

    private float targetIntensity;
    private Color targetColor;
    private Vector3 targetPosition;

	// Use this for initialization
	void Start () 
    {
        lightSource = GetComponent<Light>();
        originalrelativePosition = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () 
    {
        if (flickerCounter <= 0)
        {
            // The interval is 1 / (averageFlickerSpeed × 0.10–1.89). With a speed of 20, that
            // gives roughly 0.5 s down to 0.026 s, with 0.05 s at a factor of 1.
            flickerCounter = 1f / (averageFlickerSpeed * Random.Range(10, 190)/100f);

            // The same ratio drives color and intensity, so brighter flickers are also closer to
            // FlickerColor.
            float ratio = Random.Range(0, 100) / 100f;
            targetColor = Color.Lerp(baseColor, FlickerColor, ratio);
            targetIntensity = Mathf.Lerp(baseIntensity, maxIntensity, ratio);
            // Adds the original local offset to the parent's world position without the parent's
            // rotation or scale, so the object needs a parent.
            targetPosition = transform.parent.position + originalrelativePosition + Random.onUnitSphere * moveRadius;
        }else
        {
            flickerCounter -= Time.deltaTime;
        }

        // Each frame closes half the gap to the targets.
        lightSource.intensity = Mathf.Lerp(lightSource.intensity, targetIntensity, 0.5f);
        lightSource.color = Color.Lerp(lightSource.color, targetColor, 0.5f);

        transform.position = Vector3.Lerp(transform.position, targetPosition, 0.5f);
    }
}
