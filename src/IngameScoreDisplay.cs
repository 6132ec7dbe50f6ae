/*
 * HUD score panel for competitive modes. Reset clears the labels, sets team labels and zero scores
 * outside Territory, and sets the cached values to -1. It hides the panel in Cooperative,
 * SoloMission and CampaignMission modes, or when a Tutorial instance exists. Update refreshes your
 * score and the best enemy score, the round timer, and a round or territory label. Except for the
 * timer, text is written only when a cached value changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class IngameScoreDisplay : MonoBehaviour
{
	public void Reset()
	{
		this.yourScore.text = string.Empty;
		this.theirScore.text = string.Empty;
		this.roundTimer.text = string.Empty;
		this.roundLabel.text = string.Empty;
		this.yourTeamLabel.text = string.Empty;
		this.theirTeamLabel.text = string.Empty;
		if (GameManager.GetInstance().GetServerConfig().gameStyle != GameStyleID.Territory)
		{
			int teamCount = GameManager.GetInstance().CountPlayableTeams();
			this.yourTeamLabel.text = Texts.GetText(GameManager.GetInstance().serverConfig.freeForAllMode ? "UI.InGame.ScoreDisplay.You" : "UI.InGame.ScoreDisplay.YourTeam");
			// The label reads as an enemy team when there are two or fewer playable teams and the
			// mode is not free-for-all; otherwise it reads as the best enemy.
			this.theirTeamLabel.text = Texts.GetText((teamCount <= 2 && !GameManager.GetInstance().serverConfig.freeForAllMode) ? "UI.InGame.ScoreDisplay.EnemyTeam" : "UI.InGame.ScoreDisplay.BestEnemy");
			this.yourScore.text = "0";
			this.theirScore.text = "0";
		}
		// Setting -1 makes the first Update write every value, since real scores and indices
		// differ from it.
		this.lastScore_yours = -1;
		this.lastScore_theirs = -1;
		this.lastRound = -1;
		if (GameManager.GetInstance().GetServerConfig().gameStyle == GameStyleID.Cooperative || GameManager.GetInstance().GetServerConfig().gameStyle == GameStyleID.SoloMission || GameManager.GetInstance().GetServerConfig().gameStyle == GameStyleID.CampaignMission || Tutorial.GetInstance() != null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
	}

	private void Update()
	{
		if (GameManager.GetInstance().GetServerConfig().gameStyle != GameStyleID.Territory)
		{
			int score = 0;
			PlayerInfo playerInfo = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player);
			// A player with team -1 is scored by total kills; otherwise the score is the team's
			// wins.
			if (playerInfo.team != -1)
			{
				score = GameManager.GetInstance().currentMapData.teams[playerInfo.team].wins;
			}
			else
			{
				score = playerInfo.killsTotal;
			}
			if (this.lastScore_yours != score)
			{
				this.lastScore_yours = score;
				this.yourScore.text = score.ToString();
			}
			int bestEnemyScore = GameManager.GetInstance().GetBestEnemyScore(playerInfo);
			if (this.lastScore_theirs != bestEnemyScore)
			{
				this.lastScore_theirs = bestEnemyScore;
				this.theirScore.text = bestEnemyScore.ToString();
			}
		}
		if (GameManager.GetInstance().currentState == GameState.Running && GameManager.GetInstance().GetServerConfig().timeLimit > 0)
		{
			// The timer is rewritten every frame while the game is Running and a time limit above
			// 0 is set.
			this.roundTimer.text = Utilities.SecToTime((int)GameManager.GetInstance().roundTimeLeftCounter).ToString();
		}
		if (GameManager.GetInstance().GetServerConfig().gameStyle == GameStyleID.Territory)
		{
			if (this.lastRound != GameManager.GetInstance().currentTerritoryIndex)
			{
				this.lastRound = GameManager.GetInstance().currentTerritoryIndex;
				// Fills {CURRENT} with currentTerritoryIndex and {MAX} with the count of territory
				// switches.
				this.roundLabel.text = Texts.GetText("UI.InGame.ScoreDisplay.TerritoryLabel").Replace("{CURRENT}", GameManager.GetInstance().currentTerritoryIndex.ToString()).Replace("{MAX}", GameManager.GetInstance().territorySwitches.Count.ToString());
				return;
			}
		}
		else if (GameManager.GetInstance().serverConfig.numberOfRounds > 1 && this.lastRound != GameManager.GetInstance().roundCount)
		{
			this.lastRound = GameManager.GetInstance().roundCount;
			this.roundLabel.text = Texts.GetText("UI.InGame.ScoreDisplay.RoundLabel").Replace("{CURRENT}", GameManager.GetInstance().roundCount.ToString()).Replace("{MAX}", GameManager.GetInstance().serverConfig.numberOfRounds.ToString());
		}
	}

	public Text yourScore;

	public Text yourTeamLabel;

	public Text theirScore;

	public Text theirTeamLabel;

	public Text roundTimer;

	public Text roundLabel;

	private int lastScore_yours;

	private int lastScore_theirs;

	private int lastRound;
}
