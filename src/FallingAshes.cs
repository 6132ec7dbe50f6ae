using UnityEngine;
using System;

/// <summary>
/// Ash pieces are grouped by type. The first particleQuantity[0] entries of the position and
/// instance arrays belong to type 0, the next block to type 1, and so on. The per-type settings
/// arrays are indexed by that type.
/// </summary>
public class FallingAshes : MonoBehaviour {
	public FallingAshSettings ashSettings;

	/// <summary>
	/// Stores the 3D position of each ash piece.
	/// </summary>
	private Vector3[] ashPositions;
	public RectTransform[] ashPrefabs;
	private RectTransform[] ashInstances;

	/// <summary>
	/// Called first, sets up the ash particles
	/// </summary>
	public void Awake() {
		RectTransform rectTransform = (RectTransform)transform;

		//Calculate the array size for ash positions from all particle counts
		int maxParticles = 0;

		// The total piece count is the sum of all per-type quantities; for example, 20 and 10 give
		// 30 slots.
		for(int j = 0; j < ashSettings.particleQuantity.Length; j++) {
			maxParticles += ashSettings.particleQuantity[j];
		}

		ashPositions = new Vector3[maxParticles];

		for(int i = 0; i < ashPositions.Length; i++) {
			//Set initial position
			ashPositions[i].x = UnityEngine.Random.Range(0, rectTransform.rect.width * 1.3f);
			// Type 0 pieces start within the top quarter of the height, below the origin. Other
			// types spread over the full height.
			ashPositions[i].y = UnityEngine.Random.Range(0, i < ashSettings.particleQuantity[0] ? -rectTransform.rect.height / 4 : -rectTransform.rect.height);
		}

		//Create instances of the particles for repositioning
		ashInstances = new RectTransform[maxParticles];

		int particleCounter = 0;
		//Iterate through each type of prefab
		for(int i = 0; i < ashPrefabs.Length; ++i) {
			//Setup ash particles
			for(int j = 0; j < ashSettings.particleQuantity[i]; ++j) {
				//Create new object at position
				GameObject currentAsh = (Instantiate(ashPrefabs[i].gameObject, transform, true)).gameObject;
				currentAsh.transform.localPosition = ashPositions[i];
				currentAsh.transform.localScale = Vector3.one;

				//Store particle
				ashInstances[particleCounter++] = (RectTransform)currentAsh.transform;
			}
		}

		//Deactivate prefab ash objects
		foreach(RectTransform ash in ashPrefabs)
			ash.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the ash particles every frame
	/// </summary>
	void Update() {
		RectTransform rectTransform = (RectTransform)transform;
		int ashTextureCounter = 0;
		int ashCounter = ashSettings.particleQuantity[0];
		// Speeds and the ground line are given for a 3840x2160 reference and scaled to the actual
		// rect. For example, a rect 1080 high gives a scaleFactor of 0.5 and a ground level of
		// -367.5.
		float scaleFactor = rectTransform.rect.height / 2160;
		float groundLevel = -735 * scaleFactor;
        
		for(int i = 0; i < ashPositions.Length; i++) {
			//Move particles horizontally
			float dx = ashSettings.windSpeed[ashTextureCounter] / 3840 * rectTransform.rect.width * Time.deltaTime;

			//Move particles vertically
			float dy = ashSettings.fallSpeed[ashTextureCounter] / 2160 * rectTransform.rect.height * Time.deltaTime;

			//Apply to position
			ashPositions[i].x -= dx;
			// Y decreases as pieces fall, so the visible area runs from 0 down to minus the rect
			// height.
			ashPositions[i].y -= dy;

			//Simulate turbulence
			ashPositions[i].x -= Mathf.Cos(ashPositions[i].x / rectTransform.rect.width * 360) * Mathf.Sin(ashPositions[i].y / -rectTransform.rect.height * 360) * ashSettings.turbulence[ashTextureCounter] * Time.deltaTime;

			//Check if the particles have reached the left side, or hit the ground level
			if(ashPositions[i].x < -(ashSettings.ashTextures[ashTextureCounter].rect.width * scaleFactor) || (ashPositions[i].y <= -rectTransform.rect.height || (ashTextureCounter == 0 && ashPositions[i].y <= groundLevel))) {
				//Move back to top/down by at least one height
				ashPositions[i].y = ashSettings.ashTextures[ashTextureCounter].rect.height + UnityEngine.Random.Range(0, ashSettings.ashTextures[ashTextureCounter].rect.height);
				//Recenter at sceren width
				ashPositions[i].x = UnityEngine.Random.Range(0, rectTransform.rect.width * 1.3f);
			}

			//Apply current position
			ashInstances[i].transform.localPosition = ashPositions[i];

			//Correct ash type
			if(i == ashCounter && ashTextureCounter < ashSettings.ashTextures.Length) {
				// Advancing the type when the index reaches the end of the current block keeps
				// each piece's speed, turbulence and texture size matched to its block.
				ashTextureCounter++;
				ashCounter += ashSettings.particleQuantity[ashTextureCounter];
			}
		}
	}
}

[System.Serializable]
public class FallingAshSettings {
	public int[] particleQuantity;
	public Sprite[] ashTextures;
	public float[] fallSpeed;
	public float[] windSpeed;
    public float[] turbulence;
}
