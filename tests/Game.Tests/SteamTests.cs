using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using Xunit;

public class SteamTests
{
	[Fact]
	public void RankIsReadOnceTheStatsArrive()
	{
		StartTests.StartGame("Tester");

		SteamAchievements stats = SteamAchievements.GetInstance();
		Assert.True(stats.statsValid);
		Assert.Equal(0f, stats.GetSteamStatValue(SteamStatID.Progression));
		// OnUserStatsReceived publishes the rank it read to the other players.
		Assert.Equal(0, PhotonNetwork.player.CustomProperties["Rank"]);
	}

	[Fact]
	public void CompletedMissionIsStoredAndCounted()
	{
		ExpiredDailyMission();
		StartTests.StartGame("Tester");
		MissionManager missions = MissionManager.GetInstance();
		MissionData mission = missions.GetCurrentMissions()[0];

		// What the score screen calls at a match's end (the gameplay events reach it only in a room).
		missions.UpdateMissionProgress(mission.missionType, mission.targetAmount);
		missions.LoadMissionData();

		MissionData stored = missions.GetCurrentMissions()[0];
		Assert.Equal((mission.missionType, mission.targetAmount, true), (stored.missionType, stored.progress, stored.completed));
		int tasks;
		Assert.True(SteamUserStats.GetStat("Tasks_completed", out tasks));
		Assert.Equal(1, tasks);
	}

	[Fact]
	public void LeaderboardsListTheUploadedTaskScore()
	{
		ExpiredDailyMission();
		GUIManager gui = StartTests.StartGame("Tester");
		MissionManager missions = MissionManager.GetInstance();
		MissionData mission = missions.GetCurrentMissions()[0];
		// Completing a mission uploads the completed task count to the task board.
		missions.UpdateMissionProgress(mission.missionType, mission.targetAmount);

		gui.SetCurrentScreen(GUIManager.GUIScreen.leaderboards);
		gui.leaderboards.SetGamestyle(-1);
		EngineLoop.Run(2);

		LeaderbordPlayerListElement template = gui.leaderboards.leaderboardListPrfab;
		List<(string, string, string)> rows = new List<(string, string, string)>();
		foreach (Transform row in template.transform.parent)
			if (row != template.transform && row.name.StartsWith(template.name))
			{
				LeaderbordPlayerListElement element = row.GetComponent<LeaderbordPlayerListElement>();
				rows.Add((element.rank.text, element.playerName.text, element.score.text));
			}
		Assert.Equal(new[] { ("#1", "Tester", "1") }, rows);
	}

	// The saved missions hold one expired daily, so the game rolls a fresh one on its first physics step.
	static void ExpiredDailyMission()
	{
		PlayerPrefs.SetString("CurrentMissions", Utilities.StringSerializeObject(new List<MissionData> { new MissionData { isDailyMission = true } }));
	}
}
