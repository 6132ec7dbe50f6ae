/*
 * Destroys every collider on the object at start whenever GameManager.GetInstance returns
 * non-null.
 */
using System;
using UnityEngine;

public class RemoveColliderIngame : MonoBehaviour
{
	public void Start()
	{
		GameManager gameManager = GameManager.GetInstance();
		if (gameManager != null)
		{
			Collider[] components = GetComponents<Collider>();
			foreach (Collider collider in components)
			{
				UnityEngine.Object.Destroy(collider);
			}
		}
	}
}
