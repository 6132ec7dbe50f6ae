/*
 * Server and campaign state kept in a save: round counters and timers, time of day, squad and
 * difficulty settings, game state, objective states by key, visited locations, world map position,
 * squad members, wave system states and players.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavedServerData
{
	public int roundCount;

	public float hourOfDay;

	public int squadSize;

	public ServerConfig.DifficultyModifier difficultyModifier;

	public int hostileFirePercent;

	public bool instantDeath;

	public GameState currentState;

	public float roundTimeLeftCounter;

	public float roundTimeOutCounter;

	public int last_AI_ID;

	public int currentTerritoryIndex;

	public Dictionary<string, int> campaignObjectiveStateStorage;

	public List<string> visitedLocations;

	public Vector2 playerWorldMapPosition;

	public List<CharacterData> oldSquadMates;

	public List<CharacterData> currentSquad;

	public List<WaveSystemSaveData> waveSystemStates;

	public List<PlayerInfo> players;

	public string nextSuggestedLocation;
}
