// Start: the dev scenes that only the editor opens, built from the game's classes with what their code finds: the
// weapon range ("KillingFloor", KillingFloorUI) and quick play ("QuickPlay"). The start registers them and never loads
// them itself.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
	public static class DevScenes
	{
		public static void Register()
		{
			SceneManager.RegisterScene("KillingFloor", KillingFloor);
			SceneManager.RegisterScene("QuickPlay", QuickPlay);
		}

		// The range: a level (the level scene's build) whose camera rig is named as the range finds it ("MainCamera"; its
		// input handler is the one that the range's Awake reads), its camera off beside the plain preview camera that shows
		// the unit ("Main Camera"), and the range with its shot, fired from in front of the unit at chest height.
		private static void KillingFloor()
		{
			Level.Scene();
			GameObject rig = GameObject.Find("IsoCamera");
			rig.name = "MainCamera";
			Camera game = rig.GetComponent<IsoCameraMovement>().isoCamera;
			game.enabled = false;
			game.tag = "Untagged";
			GameObject preview = new GameObject("Main Camera", typeof(Camera));
			preview.tag = "MainCamera";
			preview.transform.position = new Vector3(0f, 1.5f, 4f);
			preview.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -0.2f, -1f));
			KillingFloorUI range = Builder.SceneObject("KillingFloor", typeof(KillingFloorUI)).GetComponent<KillingFloorUI>();
			range.projectile.speed = 20f;
			range.projectileSource.position = new Vector3(0f, 1.2f, 3f);
			range.projectileSource.rotation = Quaternion.LookRotation(Vector3.back);
		}

		// Quick play: the level that the match loads into is the empty scene; this one holds only the quick play, which
		// names a map in MyMaps and the characters on disk that it brings.
		private static void QuickPlay()
		{
			QuickPlay quick = Builder.SceneObject("QuickPlay", typeof(QuickPlay)).GetComponent<QuickPlay>();
			quick.mapToLoad = "lazarus_town";
			quick.JaysCharactersToSpawnByName = new[] { "Jay" };
			quick.GoatsCharactersToSpawnByName = new[] { "Goat" };
			// Its named characters are the squad: no squad pick.
			quick.serverConfig.squadSize = 0;
		}
	}
}
