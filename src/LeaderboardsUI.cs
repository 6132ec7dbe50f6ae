/*
 * Shows global leaderboards for several game modes from Steam, along with the local player's own
 * row when it falls outside the top entries. Opening the screen or picking a mode calls
 * RequestData, which clears the cached results and starts two Steam downloads. The downloads run
 * asynchronously: one fills globalRanks and the other overwrites the shared playerRank object.
 * Update redraws from those fields every frame, so results appear whenever the callbacks arrive.
 * The CallResult objects are created in Awake and must exist before RequestData runs.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardsUI : AbstractUIScreen
{
    public FrameUI frameUI;

    /// <summary>
    /// Mode code of the board on display. Update and RequestData both map it to a toggle and a
    /// Steam board: 7 LTS, 2 TDM, 1 FFA, 3 CTG, 6 Territory, and -1 Tasks, which is shown by the TM
    /// toggle.
    /// </summary>
    private int currentBoard;
    private List<LeaderbordPlayerListElement> activeListItems = new List<LeaderbordPlayerListElement>();
    private List<LeaderBoardEntry> globalRanks = new List<LeaderBoardEntry>();
    /// <summary>
    /// Reused as one instance for the whole screen life, so playerRow always receives the same
    /// reference.
    /// </summary>
    private LeaderBoardEntry playerRank = new LeaderBoardEntry();

    public Toggle styleToggle_LTS;
    public Toggle styleToggle_TDM;
    public Toggle styleToggle_FFA;
    public Toggle styleToggle_CTG;
    public Toggle styleToggle_Territory;
    public Toggle styleToggle_TM;

    public LeaderbordPlayerListElement leaderboardListPrfab;
    public GameObject separator;
    public LeaderbordPlayerListElement playerRow;

    private void Awake()
    {
        OnLeaderBoardDownload_Global_Callresult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderBoardDownloadedGlobal);
        OnLeaderBoardDownload_Player_Callresult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderBoardDownloadedPlayer);
    }

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.leaderboards;
    }

    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        frameUI.gameObject.SetActive(true);
        frameUI.UpdateFrameButtons(getScreenEnum());
        gameObject.SetActive(true);
        leaderboardListPrfab.gameObject.SetActive(false);
        playerRow.gameObject.SetActive(false);
        separator.gameObject.SetActive(false);
        // Every opening starts on the LTS board (code 7).
        currentBoard = 7;

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        RequestData();
    }

    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        gameObject.SetActive(false);
        frameUI.gameObject.SetActive(false);
        frameUI.UpdateFrameButtons(nextScreen);
        // Drops the spawned rows; globalRanks itself is cleared only by the next RequestData.
        ClearDynamicList(activeListItems);
        return true;
    }

    void Update()
    {
        // Setting the toggles from currentBoard every frame keeps exactly one lit for a known
        // code, whatever the user clicked.
        styleToggle_LTS.isOn = currentBoard == 7;
        styleToggle_TDM.isOn = currentBoard == 2;
        styleToggle_FFA.isOn = currentBoard == 1;
        styleToggle_CTG.isOn = currentBoard == 3;
        styleToggle_Territory.isOn = currentBoard == 6;
        styleToggle_TM.isOn = currentBoard == -1;

        // Rows are rebuilt or refreshed from globalRanks each frame, so entries added by the Steam
        // callback show up without further calls.
        UpdateDynamicList(leaderboardListPrfab, activeListItems, globalRanks);

        // A rank of 0 means no player entry yet, or a failed download, and it lands here too. The
        // same branch hides the extra row when the player is already in the top ten. A rank of 11
        // or more shows the separator and the player's row below the list.
        if (playerRank.rank <= 10)
        {
            separator.gameObject.SetActive(false);
            playerRow.gameObject.SetActive(false);
        }
        else if (playerRank.rank > 0)
        {
            separator.gameObject.SetActive(true);
            playerRow.gameObject.SetActive(true);
            playerRow.UpdateUI(playerRank, false);
        }
        else
        {
            separator.gameObject.SetActive(false);
            playerRow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Handler for the mode buttons. Style takes the same codes as currentBoard.
    /// </summary>
    public void SetGamestyle(int style)
    {
        currentBoard = style;
        RequestData();
    }

    public void RequestData()
    {
        // Old results are cleared before the switch, so an unknown code leaves an empty board and
        // a hidden player row.
        globalRanks.Clear();
        playerRank.rank = 0;

        SteamLeaderboard_t steamBoard;

        switch (currentBoard)
        {
            case 3:
                steamBoard = SteamAchievements.leaderboard_CTG;
                break;
            case 1:
                steamBoard = SteamAchievements.leaderboard_FFA;
                break;
            case 7:
                steamBoard = SteamAchievements.leaderboard_LTS;
                break;
            case 2:
                steamBoard = SteamAchievements.leaderboard_TDM;
                break;
            case 6:
                steamBoard = SteamAchievements.leaderboard_Territory;
                break;
            case -1:
                steamBoard = SteamAchievements.leaderboard_Tasks;
                break;
            default:
                return;
        }

        // Global request over ranks 0 to 10. Its entries are appended to globalRanks by
        // OnLeaderBoardDownloadedGlobal.
        SteamAPICall_t api = SteamUserStats.DownloadLeaderboardEntries(steamBoard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 10);
        OnLeaderBoardDownload_Global_Callresult.Set(api);

        // Around-user request with offsets 0 to 0 asks only for the local user's own entry.
        api = SteamUserStats.DownloadLeaderboardEntries(steamBoard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0);
        OnLeaderBoardDownload_Player_Callresult.Set(api);
    }

    //Steam Callbacks
    private void OnLeaderBoardDownloadedGlobal(LeaderboardScoresDownloaded_t param, bool bIOFailure)
    {
        // On an IO failure the list stays as cleared by RequestData.
        if (bIOFailure) return;

        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();

        // Buffer for the four per-entry detail ints, reused for each entry and read in the order
        // wins, losses, kills, deaths.
        int[] details = new int[4];

        for (int i = 0; i < param.m_cEntryCount; i++)
        {
            SteamUserStats.GetDownloadedLeaderboardEntry(param.m_hSteamLeaderboardEntries, i, out leaderboardEntry, details, 4);

            LeaderBoardEntry rank = new LeaderBoardEntry();
            rank.steamID = leaderboardEntry.m_steamIDUser.m_SteamID;
            rank.rank = leaderboardEntry.m_nGlobalRank;
            rank.score = leaderboardEntry.m_nScore;
            rank.wins = details[0];
            rank.losses = details[1];
            rank.kills = details[2];
            rank.deaths = details[3];

            globalRanks.Add(rank);
        }
    }

    private void OnLeaderBoardDownloadedPlayer(LeaderboardScoresDownloaded_t param, bool bIOFailure)
    {
        // No entry means the user has no score on this board. Rank 0 keeps the player row hidden
        // in Update.
        if (bIOFailure || param.m_cEntryCount == 0)
        {
            playerRank.rank = 0;
            return;
        }

        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();

        int[] details = new int[4];
        int i = 0;
        SteamUserStats.GetDownloadedLeaderboardEntry(param.m_hSteamLeaderboardEntries, i, out leaderboardEntry, details, 4);

        playerRank.steamID = leaderboardEntry.m_steamIDUser.m_SteamID;
        playerRank.rank = leaderboardEntry.m_nGlobalRank;
        playerRank.score = leaderboardEntry.m_nScore;
        playerRank.wins = details[0];
        playerRank.losses = details[1];
        playerRank.kills = details[2];
        playerRank.deaths = details[3];
    }

    CallResult<LeaderboardScoresDownloaded_t> OnLeaderBoardDownload_Global_Callresult;
    CallResult<LeaderboardScoresDownloaded_t> OnLeaderBoardDownload_Player_Callresult;
}

[Serializable]
public class LeaderBoardEntry
{
    public ulong steamID;
    public int rank;
    public int score;
    public int wins;
    public int losses;
    public int kills;
    public int deaths;
}

public class LeaderbordPlayerListElement : MonoBehaviour, IDynamicListElement<LeaderBoardEntry>
{
    /// <summary>
    /// Last entry drawn. UpdateUI compares it by reference.
    /// </summary>
    LeaderBoardEntry data;
    public Image background;
    public Image avatar;
    public Text playerName;
    public Text rank;
    public Text score;
    public Text wins;
    public Text losses;
    public Text kills;
    public Text deaths;

    public Color highlightedRowColor;
    public Color playerRowColor;

    public void UpdateUI(LeaderBoardEntry data, bool selected)
    {
        // Redraws when the entry object changes, or when RequestUserInformation returns false.
        // That means Steam already holds the persona data, so the name and avatar fetched below
        // are current. For playerRow the reference never changes, so only the second condition can
        // trigger a redraw.
        if (this.data != data || !SteamFriends.RequestUserInformation(new CSteamID(data.steamID), false))
        {
            this.data = data;
            rank.text = "#" + data.rank.ToString();
            avatar.sprite = Utilities.GetCachedPlayerAvatarImageSmall(new CSteamID(data.steamID));
            playerName.text = SteamFriends.GetFriendPersonaName(new CSteamID(data.steamID));
            // A negative stat value is shown as a blank cell rather than a number.
            score.text = data.score >= 0 ? data.score.ToString() : string.Empty;
            wins.text = data.wins >= 0 ? data.wins.ToString() : string.Empty;
            losses.text = data.losses >= 0 ? data.losses.ToString() : string.Empty;
            kills.text = data.kills >= 0 ? data.kills.ToString() : string.Empty;
            deaths.text = data.deaths >= 0 ? data.deaths.ToString() : string.Empty;

            if (data.steamID == SteamUser.GetSteamID().m_SteamID)
            {
                background.color = playerRowColor;
            }
            else
            {
                Color rowColor = highlightedRowColor;
                // Other players' rows alternate by sibling index: odd rows get a fully transparent
                // background, even rows get the highlight colour.
                if (transform.GetSiblingIndex() % 2 == 1)
                {
                    rowColor.a = 0f;
                }
                background.color = rowColor;
            }
        }
    }
}
