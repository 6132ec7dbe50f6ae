/*
 * Scrolls the attached RawImage's texture sideways, moving its UV rect by speed per second and
 * wrapping past 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveSkyImage : MonoBehaviour
{
	private RawImage image;
	public float speed = 0.05f;


	void Start()
	{
		image = GetComponent<RawImage>();
	}

	void Update()
	{
		Rect rect = image.uvRect;
		rect.x += Time.deltaTime * speed;
		if(rect.x > 1)
		{
			rect.x -= 1f;
		}
		image.uvRect = rect;
	}
}
