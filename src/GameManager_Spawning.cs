using System.Collections.Generic;
using Photon;
using UnityEngine;
public partial class GameManager : Photon.MonoBehaviour
{

	/// <summary>
	/// Registers a sceneEntity for the network synch step,
	/// all map editor placed entities should be registered at level startup.
	/// alongside with all required scene units.
	/// </summary>
	/// <param name="entity">Entity to register.</param>
	public static void RegisterSceneEntity(Entity entity)
	{
		// Registration order sets the order view ids are assigned in. Unit entities are also
		// listed in sceneryUnits.
		sceneEntities.Add(entity);
		if(entity.entityType == EntityType.Unit)
		{
			sceneryUnits.Add((UnitController)entity);
		}
	}

		/// <summary>
		/// Unregisters a sceneEntity so it will no longer be updated on network synch events.
		/// Used for example when the object will be deleted before the match starts.
		/// </summary>
		/// <param name="entity">Entity to unregister.</param>
	public static void UnRegisterSceneEntity(Entity entity)
	{
		// Removes from both lists; an unregistered entity leaves them unchanged.
		sceneEntities.Remove(entity);
		if(entity.entityType == EntityType.Unit)
		{
			sceneryUnits.Remove((UnitController)entity);
		}
	}
}
