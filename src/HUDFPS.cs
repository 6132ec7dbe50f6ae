using UnityEngine;

/// <summary>
/// Reports frames per second averaged over updateInterval seconds of scaled time. Dividing
/// timeScale by the scaled deltaTime recovers the real frame rate, so 60 real frames per second
/// reads 60 even at a timeScale of 0.05.
/// </summary>
public class HUDFPS : MonoBehaviour
{
    public float updateInterval = 0.5f;
    private float accum;
    private int frames;
    private float timeleft;
    public float fps;

    private void Start()
    {
        timeleft = updateInterval;
    }

    private void Update()
    {
        timeleft -= Time.deltaTime;
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
        if (timeleft <= 0d)
        {
            fps = accum / frames;
            timeleft = updateInterval;
            accum = 0;
            frames = 0;
        }
    }
}
