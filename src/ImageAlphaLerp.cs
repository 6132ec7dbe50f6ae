/*
 * Pulses the alpha of an Image, RawImage or Text on the same GameObject along a sine wave between
 * minAlpha and maxAlpha. Any of the three may be present, and each one found is updated. The phase
 * counter is reset on enable and advances by frame time in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAlphaLerp : MonoBehaviour
{
	private void Start()
	{
		this.image = base.GetComponent<Image>();
		this.rawImage = base.GetComponent<RawImage>();
		this.text = base.GetComponent<Text>();
		this.counter = -3.8f;
	}

	private void OnEnable()
	{
		// Resetting here makes every enable start from the same point of the wave, and the
		// immediate update applies that alpha before the first frame.
		this.counter = -3.8f;
		this.UpdateImageAlpha();
	}

	private void Update()
	{
		this.counter += Time.deltaTime;
		this.UpdateImageAlpha();
	}

	private void UpdateImageAlpha()
	{
		if (this.image != null)
		{
			Color color = this.image.color;
			// (1 + sin) / 2 maps the sine into 0..1. For example, counter * speed = 0 gives 0.5,
			// which is halfway between minAlpha and maxAlpha.
			color.a = Mathf.Lerp(this.minAlpha, this.maxAlpha, (1f + Mathf.Sin(this.counter * this.speed)) / 2f);
			this.image.color = color;
		}
		if (this.rawImage != null)
		{
			Color color2 = this.rawImage.color;
			color2.a = Mathf.Lerp(this.minAlpha, this.maxAlpha, (1f + Mathf.Sin(this.counter * this.speed)) / 2f);
			this.rawImage.color = color2;
		}
		if (this.text != null)
		{
			Color color3 = this.text.color;
			color3.a = Mathf.Lerp(this.minAlpha, this.maxAlpha, (1f + Mathf.Sin(this.counter * this.speed)) / 2f);
			this.text.color = color3;
		}
	}

	public float minAlpha;

	public float maxAlpha;

	public float speed = 2f;

	private Image image;

	private RawImage rawImage;

	private Text text;

	private float counter;
}
