/*
 * Bundles a Stats and a CharacterStatus, storing the given references without copying them.
 */
using UnityEngine;

[System.Serializable]
public class StatusNetUpdate {

	public Stats currentProperties;
	public CharacterStatus status;
		
	public StatusNetUpdate(Stats currentProperties, CharacterStatus status) {
		this.currentProperties = currentProperties;
		this.status = status;
	}
}
