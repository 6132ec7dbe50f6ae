/*
 * Builds one team block on the post-game board: the team name, a score line, and a nested list of
 * that team's players from the last match. The nested list is refreshed through
 * AbstractUIScreen.UpdateDynamicList, with activePlayerList holding the reused rows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class PostGameScoreListTeamElement : MonoBehaviour, IDynamicListElement<TeamData>
{
    public Text teamNameLabel;
    public Text teamScoreLabel;

    public PostGameScoreListPlayerElement playerPrefab;

    public Color myTeamScoreColor;
    public Color otherTeamScoreColor;

    internal List<PostGameScoreListPlayerElement> activePlayerList = new List<PostGameScoreListPlayerElement>();
    
    public void UpdateUI(TeamData data, bool selected)
    {
        teamNameLabel.text = data.teamName;

        // Free-for-all, cooperative and solo-mission games show no team score, and the label color
        // is left as it was.
        if(GameManager.GetInstance().serverConfig.freeForAllMode || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.Cooperative || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission)
        {
            teamScoreLabel.text = string.Empty;
        }
        else if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.TeamDeathMatch)
        {
            // Team deathmatch counts wins against the frag limit, while other styles use
            // numberOfRounds. For example, 2 wins of 3 rounds fills {POINTS} with 2 and {ROUNDS}
            // with 3.
            teamScoreLabel.text = Texts.GetText("UI.InGame.Scoreboard.TeamPoints").Replace("{POINTS}", data.wins.ToString()).Replace("{ROUNDS}", GameManager.GetInstance().serverConfig.fragLimit.ToString());

            // The local player's team is read from the last match's records when picking the
            // highlight color.
            teamScoreLabel.color = ScoreScreenUI.GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team == data.teamIndex ? myTeamScoreColor : otherTeamScoreColor;
        }
        else
        {
            teamScoreLabel.text = Texts.GetText("UI.InGame.Scoreboard.TeamPoints").Replace("{POINTS}", data.wins.ToString()).Replace("{ROUNDS}", GameManager.GetInstance().serverConfig.numberOfRounds.ToString());
            teamScoreLabel.color = ScoreScreenUI.GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team == data.teamIndex ? myTeamScoreColor : otherTeamScoreColor;
        }

        AbstractUIScreen.UpdateDynamicList<PostGameScoreListPlayerElement, PlayerInfo>(playerPrefab, activePlayerList, ScoreScreenUI.GetPlayersInTeamLastMatch(data.teamIndex));
    }
}
