/*
 * Starts an offline match after a 0.1 s wait. It shows the load screen, reads the named map from
 * local maps, creates a local room and GameManager, sets server details, config and team, sends
 * the chosen characters and starts the match. MapLoaded reports the level as loaded for the local
 * player and switches to the in-game screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuickPlay : Photon.MonoBehaviour
{
	public int teamToSpawn;

	public string mapToLoad = "lazarus_town.map";

	public ServerConfig serverConfig;

	public string[] JaysCharactersToSpawnByName;

	public string[] GoatsCharactersToSpawnByName;

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(0.1f);
		GUIManager.isEditingMap = false;
		LoadingScreenUI.isSP = false;
		GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.loadScreen);
		MapData mapData = GUIManager.GetInstance().mapCache.ReadMapData(MapDataLocation.MyMaps, 0uL, mapToLoad);
		PhotonNetwork.Disconnect();
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.CreateRoom(string.Empty);
		PhotonNetwork.Instantiate("GameManager", Vector3.zero, Quaternion.identity, 0);
		GameManager gameManager = (GameManager)FindObjectOfType(typeof(GameManager));
		gameManager.serverName = "QuickPlay";
		gameManager.serverComment = "Test, dont join!";
		gameManager.SetCurrentMapData(mapData);
		gameManager.serverConfig = serverConfig;
		gameManager.SetTeam(teamToSpawn, PhotonNetwork.player);
		List<CharacterData> allCharactersOnDisk = CharacterData.GetAllCharactersOnDisk(loadPremades: false);
		List<CharacterData> charactersToSpawn = new List<CharacterData>();
		List<string> characterNames = new List<string>();
		characterNames.AddRange(JaysCharactersToSpawnByName);
		characterNames.AddRange(GoatsCharactersToSpawnByName);
		// Each name is checked against every character on disk, so a name with several matches
		// adds each one and a name with none adds nothing.
		foreach (string name in characterNames)
		{
			foreach (CharacterData item in allCharactersOnDisk)
			{
				if (name.Equals(item.name))
				{
					charactersToSpawn.Add(item);
				}
			}
		}
		gameManager.SetCharacters(Utilities.Serialize(charactersToSpawn), PhotonNetwork.player);
		gameManager.StartMatch();
	}

	public void MapLoaded()
	{
		GameManager gameManager = (GameManager)FindObjectOfType(typeof(GameManager));
		gameManager.LevelLoaded(PhotonNetwork.player);
		GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.ingame);
	}
}
