/*
 * Cycles a UI Image through the sprite array. It starts on a random frame, then moves to the next
 * one, wrapping to the first, each time frameTime seconds accumulate.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimation : MonoBehaviour
{
	public Image target;
	public Sprite[] frames;
	public float frameTime;

	private float timer;
	private int frameIndex;

	private void Start ()
	{
		timer = 0;
		frameIndex = Random.Range(0, frames.Length);
		target.sprite = frames[frameIndex];
	}

	private void Update ()
	{
		timer += Time.deltaTime;

		if(timer >= frameTime)
		{
			timer -= frameTime;


			++frameIndex;
			frameIndex %= frames.Length;

			target.sprite = frames[frameIndex];
		}
	}
}
