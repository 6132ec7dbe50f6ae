/*
 * Shows the post-match score screen and applies the match's rewards. CopyMatchResults snapshots
 * and sorts the players and teams into static lists, and Open later builds the team grid from
 * them. The same snapshot drives the XP and rank update, the leaderboard uploads and the mission
 * progress. For workshop maps, Open also starts asynchronous Steam queries for the map's score and
 * the user's vote, and their callbacks update the stars and vote toggles. AnimateProgression
 * writes the Steam stats first and then plays the rank, level-up and leaderboard panels in
 * sequence; it reads the leaderboard ranks that OnUpdateLeaderboard writes.
 */
using ExitGames.Client.Photon;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class ScoreScreenUI : AbstractUIScreen
{
    /// <summary>
    /// Team snapshot of the last match. It is static so it outlives this screen instance;
    /// CopyMatchResults fills it and Open, the lookups and the stat updates read it.
    /// </summary>
    public static List<TeamData> lastMatchTeams = new List<TeamData>();
    /// <summary>
    /// Player snapshot of the last match, sorted by CopyMatchResults. The local player's entry is
    /// found by photonPlayer, so GetPlayersInfoInTeamLastMatch returns null unless the snapshot was
    /// taken while the player was in the match.
    /// </summary>
    public static List<PlayerInfo> lastMatchResult = new List<PlayerInfo>();

    public FrameUI frameUI;
    public GridLayoutGroup teamGrid;
    public PostGameScoreListTeamElement teamPrefab;
    public PostGameScoreListPlayerElement playerPrefab;

    public ScrollRect playersScrollview;

    /// <summary>
    /// Team elements currently instantiated in the grid; Open sizes the grid cells from their
    /// player counts and Close clears them.
    /// </summary>
    private List<PostGameScoreListTeamElement> activeTeamList = new List<PostGameScoreListTeamElement>();

    /// <summary>
    /// Published file id of the map just played; values above MapCache.OFFICIAL_MAP_THRESHOLD are
    /// treated as workshop maps.
    /// </summary>
    private ulong mapID;
    private MapData mapData;
    public GameObject headerOfficial;
    public GameObject headerUGC;
    public Text mapName;
    public Text mapAuthor;
    /// <summary>
    /// One image per star. UpdateRatingStars gives each one a sprite from yellowStars: index 0 for
    /// empty, 1 for half and 2 for full, so yellowStars needs at least three entries.
    /// </summary>
    public Image[] ratingStars;
    public Sprite[] yellowStars;
    public RawImage mapImage;
    public ImageToggle voteUp;
    public ImageToggle voteDown;
    public GameObject commentButton;

    /// <summary>
    /// Vote state mirrored onto the vote toggles every frame by Update. VoteOnMap and both Steam
    /// vote callbacks write it.
    /// </summary>
    private bool userHasVoted = false;
    private bool userVotedUp = false;
    private bool userVotedDown = false;

    public CanvasGroup RankPanel;
    public Image currentRankImage;
    public Text currentRankText;
    public Image bgXPBar;
    public Image oldXPBar;
    public Image newXPBar;
    public GameObject xpLightningEffect;
    public GameObject rankLightningEffect;

    public Image rankGlowNormal;
    public Image rankGlowElectric;
    public Image xpGlowElectric;

    public CanvasGroup LevelUpPanel;
    public Text levelUpHeader;
    public RawImage unlockedImage;
    public Text unlockedText;

    public CanvasGroup LeaderboardPanel;
    public Text modeHeader;
    public Text rankText;

    /// <summary>
    /// Global leaderboard positions before and after the upload. Open resets them to 0 and
    /// OnUpdateLeaderboard fills them when Steam answers.
    /// </summary>
    private int oldRank = 0;
    private int newRank = 0;

    /// <summary>
    /// Single pseudo-team shown in free-for-all mode in place of the map's teams.
    /// </summary>
    private TeamData freeForAllTeam;

    public Image leaderboardGlowElectric;
    public GameObject leaderboardLightningEffect;

    public AudioClip xpEarnedClip;
    public AudioClip levelUpClip;

    /// <summary>
    /// Indexed by rank clamped to 0..19, so it needs at least 20 sprites.
    /// </summary>
    public Sprite[] rankImagesLarge;

    /// <summary>
    /// Steam call results. Each one forwards a finished asynchronous Steam call to its handler on
    /// this object, and each holds one pending call at a time.
    /// </summary>
    CallResult<GetUserItemVoteResult_t> OnGetUserItemVoteResultCallResult;
    CallResult<SetUserItemVoteResult_t> OnSetUserItemVoteResultCallResult;
    CallResult<SteamUGCQueryCompleted_t> OnSteamUGCQueryCompletedCallResult;
    CallResult<LeaderboardScoreUploaded_t> OnUpdateLeaderboardCallResult;

    /// <summary>
    /// Handle of the workshop details query sent in Open; OnSteamUGCQueryCompleted reads result
    /// index 0 from it.
    /// </summary>
    UGCQueryHandle_t lastUGCQueryHandle;

    /// <summary>
    /// Builds the free-for-all team and binds the Steam call results before Open can issue any
    /// Steam call. The ffaTeamList field initializer has already run at construction, so the Add
    /// call is safe here.
    /// </summary>
    private void Awake()
    {
        freeForAllTeam = new TeamData();
        freeForAllTeam.teamName = Texts.GetText("UI.Room.FreeForAllTeamNameLabel");
        // A team index of -1 matches no real team index, and a player limit of -1 marks the team
        // as unlimited.
        freeForAllTeam.playerLimit = -1;
        freeForAllTeam.teamIndex = -1;
        ffaTeamList.Add(freeForAllTeam);

        OnGetUserItemVoteResultCallResult = CallResult<GetUserItemVoteResult_t>.Create(OnGetUserItemVoteResult);
        OnSetUserItemVoteResultCallResult = CallResult<SetUserItemVoteResult_t>.Create(OnSetUserItemVoteResult);
        OnSteamUGCQueryCompletedCallResult = CallResult<SteamUGCQueryCompleted_t>.Create(OnSteamUGCQueryCompleted);
        OnUpdateLeaderboardCallResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnUpdateLeaderboard);
    }

    private List<TeamData> ffaTeamList = new List<TeamData>();

    public override GUIManager.GUIScreen getScreenEnum()
    {
        return GUIManager.GUIScreen.scoreScreen;
    }

    /// <summary>
    /// Resets the cursor and music, builds the team grid from the snapshot and fills the map
    /// header. For workshop maps it sends the score and vote queries, then restarts the progression
    /// animation with the leaderboard ranks reset.
    /// </summary>
    public override void Open(GUIManager.GUIScreen lastScreen)
    {
        gameObject.SetActive(true);
        frameUI.gameObject.SetActive(false);
        teamPrefab.gameObject.SetActive(false);
        playerPrefab.gameObject.SetActive(false);

        GUIManager.GetInstance().SetCursor(GameCursor.Normal);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        GUIManager.GetInstance().StartMenuMusic();

        // Free-for-all shows one combined team; otherwise each team of the last match gets its own
        // element.
        if (GameManager.GetInstance().GetServerConfig().freeForAllMode) {
            UpdateDynamicList(teamPrefab, activeTeamList, ffaTeamList);
        } else {
            UpdateDynamicList(teamPrefab, activeTeamList, lastMatchTeams);
        }

        // Starts at the top of the list, since a normalized position of 1 is the top edge of a
        // vertical scroll view.
        playersScrollview.verticalNormalizedPosition = 1;
        float maxHeight = 0;
        int maxElements = 0;
        // Cell height follows the largest team: 120 plus 40 per player plus 30. For example, a
        // largest team of 5 gives 350. With no team elements the height stays 0.
        for (int i = 0; i < activeTeamList.Count; i++) {
            PostGameScoreListTeamElement teamElem = activeTeamList[i];
            if (teamElem.activePlayerList.Count > maxElements) {
                maxElements = teamElem.activePlayerList.Count;
                maxHeight = 120 + (maxElements * 40) + 30;
            }
        }

        Vector2 cellSize = teamGrid.cellSize;
        cellSize.y = maxHeight;
        teamGrid.cellSize = cellSize;

        mapID = GameManager.GetInstance().currentMapId;
        mapData = GameManager.GetInstance().currentMapData;
        mapName.text = mapData.name;
        // RequestUserInformation returns true while Steam still has to fetch the author's name, so
        // the label is left null in that case. The author line is only filled when the name is
        // already known.
        mapAuthor.text = SteamFriends.RequestUserInformation((CSteamID)mapData.author, true) ? null : Texts.GetText("UI.MapPicker.Author").Replace("{NAME}", SteamFriends.GetFriendPersonaName((CSteamID)mapData.author));
        if (mapData.image != null) {
            mapImage.texture = mapData.image;
        }

        // Shows the cached rating at once; OnSteamUGCQueryCompleted redraws the stars if the
        // workshop query returns a fresh score.
        UpdateRatingStars();

        // Workshop maps get voting, a comment button and the workshop header; official maps hide
        // all of these.
        if (mapID > MapCache.OFFICIAL_MAP_THRESHOLD) {
            voteUp.gameObject.SetActive(true);
            voteDown.gameObject.SetActive(true);
            commentButton.SetActive(true);

            headerOfficial.SetActive(false);
            headerUGC.SetActive(true);


            // Queries details for exactly one file; the trailing 1 is the length of the id array.
            lastUGCQueryHandle = SteamUGC.CreateQueryUGCDetailsRequest(new PublishedFileId_t[1] { (PublishedFileId_t)mapID }, 1);
            SteamAPICall_t handle = SteamUGC.SendQueryUGCRequest(lastUGCQueryHandle);
            OnSteamUGCQueryCompletedCallResult.Set(handle);

            // Asks Steam for the user's existing vote so the toggles start in the right state.
            SteamAPICall_t getUserItemVoteHandle = SteamUGC.GetUserItemVote((PublishedFileId_t)mapID);
            OnGetUserItemVoteResultCallResult.Set(getUserItemVoteHandle);
        } else {
            voteUp.gameObject.SetActive(false);
            voteDown.gameObject.SetActive(false);
            commentButton.SetActive(false);

            headerOfficial.SetActive(true);
            headerUGC.SetActive(false);
        }

        // Ranks go back to 0 so that a late or missing leaderboard callback does not replay the
        // previous match's numbers. The coroutine is started by name so that Close can stop it by
        // the same name.
        oldRank = 0;
        newRank = 0;
        StartCoroutine("AnimateProgression");
    }

    /// <summary>
    /// Pushes the vote flags onto the toggles every frame, so a callback that arrives late is shown
    /// without extra code. With no vote recorded, both toggles are off.
    /// </summary>
    private void Update()
    {
        if (userHasVoted) {
            voteUp.SetOnState(userVotedUp);
            voteDown.SetOnState(userVotedDown);
        } else {
            voteUp.SetOnState(false);
            voteDown.SetOnState(false);
        }
    }

    /// <summary>
    /// Fills each star from the rating. With a rating of 3.5 and five stars, stars 1 to 3 are full
    /// because 3.5 is at least 1, 2 and 3. Star 4 is half because 3.5 is below 4 but at least 3.5,
    /// and star 5 is empty.
    /// </summary>
    void UpdateRatingStars()
    {
        for (int i = 0; i < ratingStars.Length; i++) {
            if (mapData.rating >= i + 1) {
                ratingStars[i].sprite = yellowStars[2];
            } else if (mapData.rating >= i + 0.5f) {
                ratingStars[i].sprite = yellowStars[1];
            } else {
                ratingStars[i].sprite = yellowStars[0];
            }
        }
    }

    /// <summary>
    /// Hides the screen, destroys the team elements and stops the animation by the same name Open
    /// started it with. It always allows the close.
    /// </summary>
    public override bool Close(GUIManager.GUIScreen nextScreen, bool forceClose)
    {
        gameObject.SetActive(false);
        ClearDynamicList(activeTeamList);
        StopCoroutine("AnimateProgression");
        return true;
    }

    /// <summary>
    /// Picks the next screen. Solo missions return to the mission screen. A matchmade room with
    /// only the local player left is abandoned, and matchmaking restarts from the lobby. Every
    /// other case returns to the room.
    /// </summary>
    public void DonePressed()
    {
        if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.SoloMission) {

            GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.soloMission);

        } else if (GameManager.matchMadeRoom && PhotonNetwork.room.PlayerCount == 1) {

            GameManager.Disconnect();
            GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.lobby);
            GUIManager.GetInstance().lobby.StartMatchmaking(10);

        } else {

            GUIManager.GetInstance().SetCurrentScreen(GUIManager.GUIScreen.room);

        }
    }

    /// <summary>
    /// Sends the vote and sets the flags at once, so the toggles change before Steam replies;
    /// OnSetUserItemVoteResult later overwrites them from the reply.
    /// </summary>
    public void VoteOnMap(bool voteUp)
    {
        SteamAPICall_t apicall = SteamUGC.SetUserItemVote((PublishedFileId_t)mapID, voteUp);
        OnSetUserItemVoteResultCallResult.Set(apicall);
        userHasVoted = true;
        userVotedUp = voteUp;
        userVotedDown = !voteUp;
    }

    /// <summary>
    /// Loads the user's stored vote. A skipped vote counts as no vote, which leaves both toggles
    /// off.
    /// </summary>
    private void OnGetUserItemVoteResult(GetUserItemVoteResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + GetUserItemVoteResult_t.k_iCallback + " - GetUserItemVoteResult] - " + pCallback.m_nPublishedFileId + " -- " + pCallback.m_eResult + " -- " + pCallback.m_bVotedUp + " -- " + pCallback.m_bVotedDown + " -- " + pCallback.m_bVoteSkipped);
        userVotedUp = pCallback.m_bVotedUp;
        userVotedDown = pCallback.m_bVotedDown;
        userHasVoted = !pCallback.m_bVoteSkipped;
    }

    /// <summary>
    /// Takes the vote direction from Steam's reply. An up vote clears the down flag and the other
    /// way round.
    /// </summary>
    private void OnSetUserItemVoteResult(SetUserItemVoteResult_t pCallback, bool bIOFailure)
    {
        Debug.Log("[" + SetUserItemVoteResult_t.k_iCallback + " - SetUserItemVoteResult] - " + pCallback.m_nPublishedFileId + " -- " + pCallback.m_eResult + " -- " + pCallback.m_bVoteUp);
        userVotedUp = pCallback.m_bVoteUp;
        userVotedDown = !pCallback.m_bVoteUp;
        userHasVoted = true;
    }

    public void OpenWorkshopPageForMap()
    {
        Debug.Log("OpenWorkshopPageForMap");
        string url = "steam://url/CommunityFilePage/" + mapID;
        if (SteamUtils.IsOverlayEnabled()) {
            SteamFriends.ActivateGameOverlayToWebPage("steam://url/CommunityFilePage/" + mapID);
        } else {
            Application.OpenURL(url);
            GUIManager.GetInstance().OpenMessageDialog("Steam overlay not available, opening the page in the steam app! Please switch to the steam app by pressing alt+tab", DialogType.OkMessage);
        }
    }

    /// <summary>
    /// Reads the first result of the details query. On success it converts the workshop score to
    /// stars and redraws them.
    /// </summary>
    private void OnSteamUGCQueryCompleted(SteamUGCQueryCompleted_t pCallback, bool bIOFailure)
    {
        Debug.Log("OnSteamUGCQueryCompleted");
        SteamUGCDetails_t udetails;
        var success = SteamUGC.GetQueryUGCResult(lastUGCQueryHandle, 0, out udetails);
        if (success && udetails.m_eResult == EResult.k_EResultOK) {
            // Scales the workshop score by 5 onto the star scale; a score of 0.7 becomes 3.5,
            // which is three full stars and one half star.
            mapData.rating = udetails.m_flScore * 5;
            UpdateRatingStars();
        }
    }

    /// <summary>
    /// Takes the snapshot the score screen, progression and stats all read. Each cloned entry gets
    /// the live photonPlayer from the same index of GameManager's players. This must happen before
    /// sorting, because the indexes only line up in the original order.
    /// </summary>
    public static void CopyMatchResults()
    {
        lastMatchResult = GameManager.GetInstance().players.LazyClone();
        lastMatchTeams = GameManager.GetInstance().currentMapData.teams.LazyClone();
        for (int i = 0; i < lastMatchResult.Count; i++) {
            lastMatchResult[i].photonPlayer = GameManager.GetInstance().players[i].photonPlayer;
        }

        // Free-for-all orders by kills descending, then by score ascending, then by name. Other
        // styles order by score descending, then by name.
        if (GameManager.GetInstance().serverConfig.gameStyle == GameStyleID.FreeForAll) {
            lastMatchResult = lastMatchResult.OrderByDescending(x => x.kills).ThenBy(x => x.score).ThenBy(x => x.Name).ToList();
        } else {
            lastMatchResult = lastMatchResult.OrderByDescending(x => x.score).ThenBy(x => x.Name).ToList();
        }
    }

    /// <summary>
    /// Returns the snapshot players whose team equals the given index, in the snapshot's sorted
    /// order. The list is empty if none match.
    /// </summary>
    public static List<PlayerInfo> GetPlayersInTeamLastMatch(int team)
    {
        List<PlayerInfo> playersInTeam = new List<PlayerInfo>();
        foreach (PlayerInfo player in lastMatchResult) {
            if (player.team == team) {
                playersInTeam.Add(player);
            }
        }
        return playersInTeam;
    }

    /// <summary>
    /// Finds the snapshot entry for a Photon player by Equals and skips entries without a
    /// photonPlayer. It returns the first match, or null.
    /// </summary>
    public static PlayerInfo GetPlayersInfoInTeamLastMatch(PhotonPlayer photonPlayer)
    {
        foreach (PlayerInfo player in lastMatchResult) {
            if (player.photonPlayer != null && player.photonPlayer.Equals(photonPlayer)) {
                return player;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first snapshot team with the given team index, or null. The free-for-all index
    /// -1 is only found if such a team was snapshotted.
    /// </summary>
    public static TeamData GetTeamDataFromLastmatch(int team)
    {
        foreach (TeamData teamData in lastMatchTeams) {
            if (teamData.teamIndex == team) {
                return teamData;
            }
        }
        return null;
    }

    /// <summary>
    /// Applies and then shows this match's XP. It writes the new rank and progression stats and
    /// publishes the rank as a Photon player property. It runs the leaderboard and mission updates,
    /// then animates the rank panel, an optional level-up panel and, for competitive styles, the
    /// leaderboard panel, one after another across frames.
    /// </summary>
    public IEnumerator AnimateProgression()
    {
        int currentRank = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Rank);
        int oldStatVal = (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Progression);
        int nextLevelCost = AssetDB.GetInstance().balanceData.GetLevelUpCost(currentRank);
        // XP is the local player's match score times the modifier stored for the current game
        // style, indexed by the style's integer value. It needs the local player's entry in the
        // snapshot.
        int xpEarned = (int)(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).score * AssetDB.GetInstance().balanceData.progressionBalance.scoreGainModifierPerMode[(int)GameManager.GetInstance().serverConfig.gameStyle]);
        int newStatVal = oldStatVal + xpEarned;

        // At most one rank is gained per match, and the overflow carries into the next rank. From
        // 800 of 1000 with 300 earned, the total is 1100, so progression becomes 100 and the rank
        // goes up by one. The carried 100 is not checked against the next rank's cost.
        if (newStatVal >= nextLevelCost) {
            SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, (newStatVal - nextLevelCost));
            SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Rank, (currentRank + 1));

            Hashtable playerProperties = new Hashtable();
            playerProperties.Add("Rank", currentRank + 1);
            PhotonNetwork.player.SetCustomProperties(playerProperties);
        } else {
            SteamAchievements.GetInstance().SetSteamStatValue(SteamStatID.Progression, newStatVal);
        }

        Debug.Log("Progression - rank: " + currentRank + " xp earned: " + xpEarned + " , total:  " + newStatVal + " , next rank: " + nextLevelCost);

        // The stat, leaderboard and mission updates run once, before the first yield, so stopping
        // the animation early does not undo or skip them.
        UpdateLeaderBoardStats();
        UpdateMissions();

        RankPanel.alpha = 1;
        LevelUpPanel.alpha = 0;
        LeaderboardPanel.alpha = 0;

        currentRankImage.sprite = rankImagesLarge[Mathf.Clamp(currentRank, 0, 19)];
        // Ranks past 19 share the Rank_19 label with the number filled in. Rank 21 shows "22",
        // since the number shown is the rank plus one.
        if (currentRank >= 19) {
            currentRankText.text = Texts.GetText("UI.Generic.RankNames.Rank_19").Replace("{RANK}", (currentRank + 1) + "");
        } else {
            currentRankText.text = Texts.GetText("UI.Generic.RankNames.Rank_" + currentRank);
        }

        // Both bars start at the old fill. Only the new bar grows, so the gap between them shows
        // this match's gain.
        float oldFillValue = Mathf.InverseLerp(0, nextLevelCost, oldStatVal);
        oldXPBar.fillAmount = oldFillValue;
        newXPBar.fillAmount = oldFillValue;

        rankGlowNormal.gameObject.SetActive(true);
        rankGlowElectric.gameObject.SetActive(false);
        rankLightningEffect.gameObject.SetActive(false);
        xpGlowElectric.gameObject.SetActive(false);
        xpLightningEffect.gameObject.SetActive(false);
        leaderboardGlowElectric.gameObject.SetActive(false);
        leaderboardLightningEffect.gameObject.SetActive(false);

        if (xpEarned > 0) {
            float newFillValue = Mathf.InverseLerp(0, nextLevelCost, newStatVal);
            newFillValue = Mathf.Clamp(newFillValue, 0f, 1f);
            xpGlowElectric.gameObject.SetActive(true);
            xpLightningEffect.gameObject.SetActive(true);
            GUIManager.GetInstance().PlayUISound(xpEarnedClip, 1f);
            float t = 0;
            // Grows the new bar over about three seconds, because t gains a third of the frame
            // time each frame. The target is clamped to 1 so a level-up overflow does not overfill
            // the bar.
            while (t < 1) {
                newXPBar.fillAmount = Mathf.Lerp(oldFillValue, newFillValue, t);
                t += Time.deltaTime / 3f;
                yield return null;
            }
            xpGlowElectric.gameObject.SetActive(false);
            xpLightningEffect.gameObject.SetActive(false);
        }

        // The same test as the stat update, so the level-up animation plays exactly when the rank
        // stat was raised.
        if (newStatVal >= nextLevelCost) {
            GUIManager.GetInstance().PlayUISound(levelUpClip, 1.5f);

            float t = 0;
            // Fades the old rank icon out over about half a second, swaps in the new icon and
            // label, then fades back in with the electric glow.
            while (t < 1) {
                Color fadeout = currentRankImage.color;
                fadeout.a = 1 - t;
                currentRankImage.color = fadeout;
                t += Time.deltaTime * 2f;
                yield return null;
            }
            currentRankImage.sprite = rankImagesLarge[Mathf.Clamp(currentRank + 1, 0, 19)];
            // The threshold is 18 because the rank shown here is one higher. From rank 18 the new
            // rank 19 uses the Rank_19 label with "20".
            if (currentRank >= 18) {
                currentRankText.text = Texts.GetText("UI.Generic.RankNames.Rank_19").Replace("{RANK}", (currentRank + 2) + "");
            } else {
                currentRankText.text = Texts.GetText("UI.Generic.RankNames.Rank_" + (currentRank + 1));
            }
            rankGlowNormal.gameObject.SetActive(false);
            rankGlowElectric.gameObject.SetActive(true);
            rankLightningEffect.gameObject.SetActive(true);
            t = 0;
            while (t < 1) {
                Color fadeout = currentRankImage.color;
                fadeout.a = t;
                currentRankImage.color = fadeout;
                t += Time.deltaTime * 2f;
                yield return null;
            }

            // Only ranks below 19 have an unlock panel; the item is looked up by the rank held
            // before the increment.
            if (currentRank < 19) {
                yield return new WaitForSecondsRealtime(2f);

                t = 0;
                while (t < 1) {
                    RankPanel.alpha = Mathf.Clamp(1f - t, 0f, 1f);
                    t += Time.deltaTime * 2f;
                    yield return null;
                }

                RankPanel.alpha = 0;


                ItemData unlockeditem = AssetDB.GetInstance().FindItemData(AssetDB.GetInstance().balanceData.progressionUnlockItems[currentRank].itemID);
                unlockedImage.texture = unlockeditem.GetImage();
                unlockedText.text = unlockeditem.GetDisplayName();


                t = 0;
                while (t < 1) {
                    LevelUpPanel.alpha = Mathf.Clamp(t, 0f, 1f);
                    t += Time.deltaTime * 2f;
                    yield return null;
                }
                LevelUpPanel.alpha = 1;
            }
        }

        // Solo missions, cooperative and custom-map games skip the leaderboard panel. They also
        // leave the rank panel or level-up panel visible at the end.
        if (GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.SoloMission &&
            GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.Cooperative &&
            GameManager.GetInstance().serverConfig.gameStyle != GameStyleID.Custom_maps) {
            // Pauses in real time, unaffected by the time scale, then fades out whichever of the
            // rank or level-up panel is visible.
            yield return new WaitForSecondsRealtime(2f);
            Debug.Log("Animate rank");

            float t = 0;
            while (t < 1) {
                if (RankPanel.alpha > 0)
                    RankPanel.alpha = Mathf.Clamp(1f - t, 0f, 1f);
                if (LevelUpPanel.alpha > 0)
                    LevelUpPanel.alpha = Mathf.Clamp(1f - t, 0f, 1f);
                t += Time.deltaTime * 2f;
                yield return null;
            }

            RankPanel.alpha = 0;
            LevelUpPanel.alpha = 0;

            // Reads whatever ranks the leaderboard callback has written by now. If it has not
            // replied, both are still 0 from Open and the count animation is skipped.
            int _rankCgange = oldRank - newRank;
            modeHeader.text = Texts.GetText("UI.ScoreScreen.Leaderboardheader").Replace("{GAMEMODE}", Texts.GetText("UI.Generic.GameStyleID." + GameManager.GetInstance().serverConfig.gameStyle).ToUpper());
            rankText.text = "#" + oldRank;

            t = 0;
            while (t < 1) {
                LeaderboardPanel.alpha = Mathf.Clamp(t, 0f, 1f);
                t += Time.deltaTime * 2f;
                yield return null;
            }
            LeaderboardPanel.alpha = 1;

            if (_rankCgange != 0) {
                leaderboardGlowElectric.gameObject.SetActive(true);
                leaderboardLightningEffect.gameObject.SetActive(true);

                t = 0;
                // Counts the shown rank from old to new over about one second. From #120 to #100
                // it shows #110 halfway, and the final line sets the exact new rank.
                while (t < 1) {
                    t += Time.deltaTime;
                    rankText.text = "#" + (int)Mathf.Lerp(oldRank, newRank, t);
                    yield return null;
                }
                rankText.text = "#" + newRank;

                leaderboardGlowElectric.gameObject.SetActive(false);
                leaderboardLightningEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Records a win or a loss for the local player in the stats of the current style. It then
    /// uploads a leaderboard score built from that style's win, loss, kill and death stats, with
    /// the four stats attached as details. Styles without a case only store stats.
    /// </summary>
    void UpdateLeaderBoardStats()
    {
        switch (GameManager.GetInstance().serverConfig.gameStyle) {

            case GameStyleID.FreeForAll:

                // In free-for-all the winner is anyone with the top kill total, so tied players
                // all count as winners.
                int mostKills = 0;
                foreach (PlayerInfo player in ScoreScreenUI.lastMatchResult) {
                    if (player.killsTotal > mostKills) {
                        mostKills = player.killsTotal;
                    }
                }
                // A match with no kills counts as neither a win nor a loss. The early return also
                // skips StoreStats at the end.
                if (mostKills == 0) return;

                int playerKillsTotal = GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).killsTotal;

                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.FFA_wins, (playerKillsTotal == mostKills ? 1 : 0), false);
                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.FFA_losses, (playerKillsTotal == mostKills ? 0 : 1), false);

                int[] ffaDetails = new int[] {
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.FFA_wins),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.FFA_losses),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.FFA_kills),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.FFA_deaths),
                };

                int ffaScore = CalculateLeaderboardScore(
                    ffaDetails[0],
                    ffaDetails[1],
                    ffaDetails[2],
                    ffaDetails[3]
                );

                // Force-update replaces the stored leaderboard entry even if the new score is
                // lower. The reply goes to OnUpdateLeaderboard, which records the ranks for the
                // animation.
                SteamAPICall_t apicallFFA = SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_FFA, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, ffaScore, ffaDetails, 4);
                OnUpdateLeaderboardCallResult.Set(apicallFFA);

                break;

            case GameStyleID.TeamDeathMatch:

                // Team styles count a win when the local player's team has the most team wins;
                // teams tied at the top all count. If no team won anything, nothing is recorded.
                int mostWins = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWins) {
                        mostWins = team.wins;
                    }
                }
                if (mostWins == 0) return;

                // Looks up the local player's team through the snapshot, so both the player entry
                // and a team with that index must exist.
                TeamData teamData = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.TDM_wins, (teamData.wins == mostWins ? 1 : 0), false);
                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.TDM_losses, (teamData.wins == mostWins ? 0 : 1), false);

                int[] tdmDetails = new int[] {
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.TDM_wins),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.TDM_losses),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.TDM_kills),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.TDM_deaths),
                };

                int tdmScore = CalculateLeaderboardScore(
                    tdmDetails[0],
                    tdmDetails[1],
                    tdmDetails[2],
                    tdmDetails[3]
                );

                SteamAPICall_t apicallTDM = SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_TDM, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, tdmScore, tdmDetails, 4);
                OnUpdateLeaderboardCallResult.Set(apicallTDM);

                break;

            case GameStyleID.LastTeamStanding:

                int mostWinsLTS = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsLTS) {
                        mostWinsLTS = team.wins;
                    }
                }
                if (mostWinsLTS == 0) return;

                TeamData teamDataLTS = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.LTS_wins, (teamDataLTS.wins == mostWinsLTS ? 1 : 0), false);
                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.LTS_losses, (teamDataLTS.wins == mostWinsLTS ? 0 : 1), false);

                int[] ltsDetails = new int[] {
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.LTS_wins),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.LTS_losses),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.LTS_kills),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.LTS_deaths),
                };

                int ltsScore = CalculateLeaderboardScore(
                    ltsDetails[0],
                    ltsDetails[1],
                    ltsDetails[2],
                    ltsDetails[3]
                );

                SteamAPICall_t apicallyLTS = SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_LTS, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, ltsScore, ltsDetails, 4);
                OnUpdateLeaderboardCallResult.Set(apicallyLTS);

                break;

            case GameStyleID.CaptureTheGas:

                int mostWinsCTG = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsCTG) {
                        mostWinsCTG = team.wins;
                    }
                }
                if (mostWinsCTG == 0) return;

                TeamData teamDataCTG = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.CTG_wins, (teamDataCTG.wins == mostWinsCTG ? 1 : 0), false);
                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.CTG_losses, (teamDataCTG.wins == mostWinsCTG ? 0 : 1), false);

                int[] ctgDetails = new int[] {
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.CTG_wins),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.CTG_losses),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.CTG_kills),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.CTG_deaths),
                };

                int ctgScore = CalculateLeaderboardScore(
                    ctgDetails[0],
                    ctgDetails[1],
                    ctgDetails[2],
                    ctgDetails[3]
                );

                SteamAPICall_t apicallyCTG = SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_CTG, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, ctgScore, ctgDetails, 4);
                OnUpdateLeaderboardCallResult.Set(apicallyCTG);

                break;

            case GameStyleID.Territory:

                int mostWinsT = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsT) {
                        mostWinsT = team.wins;
                    }
                }
                if (mostWinsT == 0) return;

                TeamData teamDataT = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.Territory_wins, (teamDataT.wins == mostWinsT ? 1 : 0), false);
                SteamAchievements.GetInstance().UpdateSteamStats(SteamStatID.Territory_losses, (teamDataT.wins == mostWinsT ? 0 : 1), false);

                int[] tDetails = new int[] {
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Territory_wins),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Territory_losses),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Territory_kills),
                    (int)SteamAchievements.GetInstance().GetSteamStatValue(SteamStatID.Territory_deaths),
                };

                int tScore = CalculateLeaderboardScore(
                    tDetails[0],
                    tDetails[1],
                    tDetails[2],
                    tDetails[3]
                );

                SteamAPICall_t apicallT = SteamUserStats.UploadLeaderboardScore(SteamAchievements.leaderboard_Territory, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, tScore, tDetails, 4);
                OnUpdateLeaderboardCallResult.Set(apicallT);

                break;
        }

        // Commits the stat changes made above, along with the progression stats written earlier.
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Advances the active missions for the current style. Win_matches and Play_matches only
    /// advance when the mission's paramB equals the style's integer value. Only the free-for-all
    /// and team deathmatch cases also check Die_less_than.
    /// </summary>
    void UpdateMissions()
    {
        switch (GameManager.GetInstance().serverConfig.gameStyle) {

            case GameStyleID.FreeForAll:

                int mostKills = 0;
                foreach (PlayerInfo player in ScoreScreenUI.lastMatchResult) {
                    if (player.killsTotal > mostKills) {
                        mostKills = player.killsTotal;
                    }
                }
                // As in the leaderboard update, a match without kills returns early, so no mission
                // advances and StoreStats is skipped.
                if (mostKills == 0) return;

                int playerKillsTotal = GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).killsTotal;

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (playerKillsTotal == mostKills && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                int deathsTotal = GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).deathsTotal;

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Die_less_than)) {
                    // In free-for-all the death mission needs fewer deaths than half the top kill
                    // total. With a top total of 9, 4 deaths or fewer pass, since 4 is below 4.5.
                    if (deathsTotal < mostKills / 2f && MissionManager.GetInstance().FindMissionData(MissionType.Die_less_than).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Die_less_than, 1);
                    }
                }

                break;

            case GameStyleID.TeamDeathMatch:

                int mostWins = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWins) {
                        mostWins = team.wins;
                    }
                }
                if (mostWins == 0) return;

                TeamData teamData = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (teamData.wins == mostWins && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                int deathsTotalTDM = GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).deathsTotal;

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Die_less_than)) {
                    if (deathsTotalTDM < mostWins / 2f && MissionManager.GetInstance().FindMissionData(MissionType.Die_less_than).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Die_less_than, 1);
                    }
                }

                break;

            case GameStyleID.LastTeamStanding:

                int mostWinsLTS = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsLTS) {
                        mostWinsLTS = team.wins;
                    }
                }
                if (mostWinsLTS == 0) return;

                TeamData teamDataLTS = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (teamDataLTS.wins == mostWinsLTS && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                break;

            case GameStyleID.CaptureTheGas:

                int mostWinsCTG = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsCTG) {
                        mostWinsCTG = team.wins;
                    }
                }
                if (mostWinsCTG == 0) return;

                TeamData teamDataCTG = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (teamDataCTG.wins == mostWinsCTG && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                break;

            case GameStyleID.Territory:

                int mostWinsT = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsT) {
                        mostWinsT = team.wins;
                    }
                }
                if (mostWinsT == 0) return;

                TeamData teamDataT = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (teamDataT.wins == mostWinsT && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                break;
            // Cooperative matches advance missions here, even though the leaderboard update has no
            // cooperative case.
            case GameStyleID.Cooperative:

                int mostWinsCoop = 0;
                foreach (TeamData team in ScoreScreenUI.lastMatchTeams) {
                    if (team.wins > mostWinsCoop) {
                        mostWinsCoop = team.wins;
                    }
                }
                if (mostWinsCoop == 0) return;

                TeamData teamDataCoop = GetTeamDataFromLastmatch(GetPlayersInfoInTeamLastMatch(PhotonNetwork.player).team);

                if (MissionManager.GetInstance().IsMissionActive(MissionType.Win_matches)) {
                    if (teamDataCoop.wins == mostWinsCoop && MissionManager.GetInstance().FindMissionData(MissionType.Win_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Win_matches, 1);
                    }
                }
                if (MissionManager.GetInstance().IsMissionActive(MissionType.Play_matches)) {
                    if (MissionManager.GetInstance().FindMissionData(MissionType.Play_matches).paramB == (int)GameManager.GetInstance().serverConfig.gameStyle) {
                        MissionManager.GetInstance().UpdateMissionProgress(MissionType.Play_matches, 1);
                    }
                }

                break;
        }

        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Adds a win ratio weighted by 100, the wins, a kill ratio weighted by 50 and the kills, then
    /// rounds. For 10 wins, 5 losses, 40 kills and 20 deaths this gives 200 + 10 + 100 + 40 = 350.
    /// A zero loss or death count is treated as 1, so 3 wins, 0 losses and no kills give 303.
    /// </summary>
    public static int CalculateLeaderboardScore(float wins, float losses, float kills, float deaths)
    {
        int score = Mathf.RoundToInt(100f * wins / (losses == 0 ? 1 : losses) + wins + 50f * kills / (deaths == 0 ? 1 : deaths) + kills);
        Debug.Log("CalculateLeaderboardScore wins:" + wins + ", losses:" + losses + ", kills:" + kills + ", deaths:" + deaths + " > " + score);
        return score;
    }

    /// <summary>
    /// Stores the global rank before and after the upload for the leaderboard panel. The values are
    /// written whether or not the upload succeeded.
    /// </summary>
    private void OnUpdateLeaderboard(LeaderboardScoreUploaded_t result, bool bIOFailure)
    {
        Debug.Log("OnUpdateLeaderboard " + result.m_hSteamLeaderboard.m_SteamLeaderboard + " " + (result.m_bSuccess == 1) + " " + bIOFailure + " " + result.m_nGlobalRankPrevious + " >> " + result.m_nGlobalRankNew);

        oldRank = result.m_nGlobalRankPrevious;
        newRank = result.m_nGlobalRankNew;
    }
}
