/*
 * Draws one team block on the scoreboard. UpdateUI labels the team and picks the score text and
 * colour by game style. It sorts the team's players and updates the nested player rows through
 * UpdateDynamicList. It then decides whether the Join button is shown for the local player.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

public class ScoreListTeamElement : MonoBehaviour, IDynamicListElement<TeamData>
{
    public Text teamNameLabel;
    public Text teamScoreLabel;
    public Button JoinTeamButton;

    public ScoreListPlayerElement playerPrefab;
    internal List<ScoreListPlayerElement> activePlayerList = new List<ScoreListPlayerElement>();
    internal TeamData data;
    public Color myTeamScoreColor;
    public Color otherTeamScoreColor;

    public void UpdateUI(TeamData data, bool selected)
    {
        var players = GameManager.GetInstance().GetPlayersInTeam(data.teamIndex, false);
        this.data = data;
        teamNameLabel.text = data.teamName;
        // Free-for-all and the cooperative, solo and campaign styles show no team score.
        if (GameManager.GetInstance().serverConfig.freeForAllMode
            || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.Cooperative
            || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission
            || GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.CampaignMission)
        {
            teamScoreLabel.text = string.Empty;
        }
        else if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.TeamDeathMatch)
        {
            // Team deathmatch shows wins out of the frag limit; other styles use the number of
            // rounds. Both colour the label by whether the local player is on this team.
            teamScoreLabel.text = Texts.GetText("UI.InGame.Scoreboard.TeamPoints").Replace("{POINTS}", data.wins.ToString()).Replace("{ROUNDS}", GameManager.GetInstance().serverConfig.fragLimit.ToString());
            teamScoreLabel.color = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == data.teamIndex ? myTeamScoreColor : otherTeamScoreColor;
        }
        else
        {
            teamScoreLabel.text = Texts.GetText("UI.InGame.Scoreboard.TeamPoints").Replace("{POINTS}", data.wins.ToString()).Replace("{ROUNDS}", GameManager.GetInstance().serverConfig.numberOfRounds.ToString());
            teamScoreLabel.color = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == data.teamIndex ? myTeamScoreColor : otherTeamScoreColor;
        }
        if (GameManager.GetInstance().serverConfig.freeForAllMode)
        {
            // Free-for-all sorts by kills descending, then score ascending, then name. For
            // example, two players with 5 kills and scores 20 and 10 list the 10 first. Team modes
            // sort by score descending, then name.
            players = players.OrderByDescending(x => x.kills).ThenBy(x => x.score).ThenBy(x => x.Name).ToList();
        }
        else
        {
            players = players.OrderByDescending(x => x.score).ThenBy(x => x.Name).ToList();
        }
        AbstractUIScreen.UpdateDynamicList(playerPrefab, activePlayerList, players);

        // Join is hidden for team -1, for the local player's own team, for a full team and while
        // the local player's team is -2.
        bool canJoin = true;
        if (data.teamIndex == -1)
        {
            canJoin = false;
        }
        if (data.teamIndex == GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team)
        {
            canJoin = false;
        }
        // A limit of -1 means unlimited. For example, a limit of 4 with 4 players hides Join.
        if (data.playerLimit != -1 && GameManager.GetInstance().GetPlayersInTeam(data.teamIndex, false).Count >= data.playerLimit)
        {
            canJoin = false;
        }
        if (GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == -2)
        {
            canJoin = false;
        }
        JoinTeamButton.gameObject.SetActive(canJoin);
    }
}
