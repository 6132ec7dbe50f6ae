/*
 * Shows one team's header and its player rows, reusing row objects across refreshes. UpdateUI
 * hides the team when its player limit is zero. Otherwise it fetches the team's players, sorts
 * them so entries without a photonPlayer come last, and highlights the team the local player is
 * on. It then grows or shrinks the row list to match the player count and fills row i with player
 * i.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoomTeamListTeamElement : MonoBehaviour, IDynamicListElement<TeamData>
{
    internal int teamIndex;

    internal TeamData teamData;

    public Text teamName;

    public Image teamSelection;

    public Image teamBackground;

    public Color unselectedTeamColor;

    public Color selectedTeamColor;

    public Color spectatorTeamColor;


    public Transform playerListParent;

    public RoomTeamListPlayerElement playerPrefab;


    private List<RoomTeamListPlayerElement> activePlayerList = new List<RoomTeamListPlayerElement>();

    private PlayerListSorter playerSorter = new PlayerListSorter();

    public void UpdateUI(TeamData data, bool selected)
    {
        teamData = data;

        int team = data.teamIndex;

        // A zero limit returns before any row work, so existing rows keep their old contents while
        // hidden.
        if (data.playerLimit == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true); 
        }

        List<PlayerInfo> playersinTeam = GameManager.GetInstance().GetPlayersInTeam(team, false);
        playersinTeam.Sort(playerSorter);

        teamName.text = data.teamName + " (" + playersinTeam.Count + ")";
        teamSelection.gameObject.SetActive(GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == team);
        teamBackground.color = GameManager.GetInstance().FindPlayerInfo(PhotonNetwork.player).team == team ? selectedTeamColor : unselectedTeamColor;

        // Team -2 gets the spectator color whether or not it is selected.
        if (team == -2)
            teamBackground.color = spectatorTeamColor;

        // For example, 2 rows and 5 players creates 3 new rows.
        if (activePlayerList.Count < playersinTeam.Count)
        {
            int missingCount = playersinTeam.Count - activePlayerList.Count;
            for (int i = 0; i < missingCount; i++)
            {
                GameObject newPlayerListElementGO = Instantiate(playerPrefab.gameObject, playerListParent, false);
                RoomTeamListPlayerElement newPlayerListElement = newPlayerListElementGO.GetComponent<RoomTeamListPlayerElement>();
                activePlayerList.Add(newPlayerListElement);
                newPlayerListElement.gameObject.SetActive(true);
            }
        }

        // Rows are dropped from the front. Every remaining row is refilled by index below, so
        // which instances are destroyed doesn't affect what is shown.
        while (activePlayerList.Count > playersinTeam.Count)
        {
            RoomTeamListPlayerElement playerElement = activePlayerList[0];
            activePlayerList.RemoveAt(0);
            Destroy(playerElement.gameObject);
        }


        for (int i = 0; i < activePlayerList.Count; i++)
        {
            activePlayerList[i].UpdateUI(playersinTeam[i]);
        }
    }
}
