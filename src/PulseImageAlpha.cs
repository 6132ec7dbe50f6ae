/*
 * Fades the alpha of whichever Image, RawImage and Text components share this object along
 * |sin(counter × speed)|, and restarts the wave at full transparency each time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulseImageAlpha : MonoBehaviour
{

    private Image image;
    private RawImage rawImage;
    private Text text;
    public float speed = 2.0f;
    private float counter;
    // Use this for initialization
    void Start()
    {
        image = GetComponent<Image>();
        rawImage = GetComponent<RawImage>();
        text = GetComponent<Text>();
        counter = 0.0f;
    }

    private void OnEnable()
    {
        counter = 0.0f;
        // On the first enable this runs before Start has looked up the components, so all three
        // fields are still null and nothing changes until the first Update.
        UpdateImageAlpha();
    }
    // Update is called once per frame
    void Update()
    {
        counter += Time.deltaTime;
        UpdateImageAlpha();
    }

    private void UpdateImageAlpha()
    {
        if (image != null)
        {
            Color c = image.color;
            // Alpha repeats every π/speed seconds; with speed 2 it peaks at about 0.785 s
            // (sin(π/2) = 1) and is fully transparent again at about 1.571 s.
            c.a = Mathf.Abs(Mathf.Sin(counter*speed));
            image.color = c;
        }

        if (rawImage != null)
        {
            Color c = rawImage.color;
            c.a = Mathf.Abs(Mathf.Sin(counter*speed));
            rawImage.color = c;
        }

        if (text != null)
        {
            Color c = text.color;
            c.a = Mathf.Abs(Mathf.Sin(counter*speed));
            text.color = c;
        }
    }
}
