// Stand-in for the Steamworks.NET interface classes. With nobody signed in no Steam client runs here, so every
// call answers as the API does without one (false, empty strings, CSteamID.Nil, invalid handles, zero counts)
// and no call result ever comes. Signed in (SteamManager.SignInForTests), they answer from SteamSession, the
// in-process client: the user's id and name, the names of other users that a test named, stats and
// achievements, leaderboards, workshop items; results come on the next frame. No lobby exists, as the game
// creates none, and there is no overlay or beta branch.
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamApps
    {
        public static bool GetCurrentBetaName(out string pchName, int cchNameBufferSize)
        {
            pchName = string.Empty;
            return false;
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() { return SteamSession.signedIn ? SteamSession.user : CSteamID.Nil; }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return SteamSession.signedIn ? SteamSession.appID : AppId_t.Invalid; }

        /// <summary>
        /// Always false here, whereas the Steam client returns true while its in-game overlay is
        /// enabled.
        /// </summary>
        public static bool IsOverlayEnabled() { return false; }

        public static bool IsAPICallCompleted(SteamAPICall_t hSteamAPICall, out bool pbFailed)
        {
            // Steam sets pbFailed when the call ended in an I/O failure; here it is always false,
            // so any completed call reads as a success.
            pbFailed = false;
            return SteamSession.IsCompleted(hSteamAPICall);
        }

        public static ESteamAPICallFailure GetAPICallFailureReason(SteamAPICall_t hSteamAPICall)
        {
            return SteamSession.signedIn ? ESteamAPICallFailure.k_ESteamAPICallFailureNone : ESteamAPICallFailure.k_ESteamAPICallFailureSteamGone;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize) { return false; }
    }

    public static class SteamFriends
    {
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            string name;
            if (!SteamSession.signedIn) return string.Empty;
            return steamIDFriend == SteamSession.user ? SteamSession.personaName : SteamSession.personas.TryGetValue(steamIDFriend.m_SteamID, out name) ? name : string.Empty;
        }

        /// <summary>
        /// Steam returns true when the user's data must be fetched and will come in a
        /// PersonaStateChange_t callback, false when it is already known; the constant false here
        /// means no such callback comes.
        /// </summary>
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }

        /// <summary>
        /// Steam returns 0 for a user with no avatar set; every user gets 0 here, and GetImageSize
        /// and GetImageRGBA return false for any handle.
        /// </summary>
        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static int GetLargeFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static void ActivateGameOverlayToWebPage(string pchURL) { }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }

        public static bool SetRichPresence(string pchKey, string pchValue) { return SteamSession.signedIn; }
    }

    public static class SteamMatchmaking
    {
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) { return string.Empty; }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) { return false; }

        public static void LeaveLobby(CSteamID steamIDLobby) { }

        // Nothing in this process creates a lobby, so a signed-in list request finds none, on the next frame.
        public static SteamAPICall_t RequestLobbyList()
        {
            return SteamSession.signedIn ? SteamSession.Answer(new LobbyMatchList_t { m_nLobbiesMatching = 0 }) : SteamAPICall_t.Invalid;
        }

        public static CSteamID GetLobbyByIndex(int iLobby) { return CSteamID.Nil; }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            if (!SteamSession.signedIn) return false;
            UserStatsReceived_t received = new UserStatsReceived_t { m_nGameID = SteamSession.appID.m_AppId, m_eResult = EResult.k_EResultOK };
            SteamSession.Answer(received, delegate { SteamSession.statsReceived = true; }, true);
            return true;
        }

        /// <summary>
        /// Steam follows a successful store with a UserStatsStored_t callback; none is sent here.
        /// </summary>
        public static bool StoreStats() { return SteamSession.statsReceived; }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamSession.statsReceived) return false;
            SteamSession.intStats.Clear();
            SteamSession.floatStats.Clear();
            if (bAchievementsToo) SteamSession.achievements.Clear();
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = SteamSession.statsReceived && SteamSession.achievements.Contains(pchName);
            return SteamSession.statsReceived;
        }

        /// <summary>
        /// Any name is accepted; Steam returns false for an achievement the app does not define.
        /// </summary>
        public static bool SetAchievement(string pchName)
        {
            if (SteamSession.statsReceived) SteamSession.achievements.Add(pchName);
            return SteamSession.statsReceived;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (SteamSession.statsReceived) SteamSession.achievements.Remove(pchName);
            return SteamSession.statsReceived;
        }

        /// <summary>
        /// A stat never set reads as 0 with true, where Steam returns false for a name the app does
        /// not define.
        /// </summary>
        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (SteamSession.statsReceived) SteamSession.intStats.TryGetValue(pchName, out pData);
            return SteamSession.statsReceived;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            if (SteamSession.statsReceived) SteamSession.floatStats.TryGetValue(pchName, out pData);
            return SteamSession.statsReceived;
        }

        /// <summary>
        /// Any name is stored, and the int and float maps are separate, so one name can hold both;
        /// Steam rejects unknown names and a type that differs from the stat's definition.
        /// </summary>
        public static bool SetStat(string pchName, int nData)
        {
            if (SteamSession.statsReceived) SteamSession.intStats[pchName] = nData;
            return SteamSession.statsReceived;
        }

        public static bool SetStat(string pchName, float fData)
        {
            if (SteamSession.statsReceived) SteamSession.floatStats[pchName] = fData;
            return SteamSession.statsReceived;
        }

        // The game keeps its boards' handles; a name gets a handle of its own here, and any handle is a board.
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            if (!SteamSession.leaderboardNames.ContainsKey(pchLeaderboardName)) SteamSession.leaderboardNames[pchLeaderboardName] = SteamSession.NewHandle();
            SteamSession.Board(new SteamLeaderboard_t(SteamSession.leaderboardNames[pchLeaderboardName]));
            // Steam answers with a LeaderboardFindResult_t carrying the handle and a found flag;
            // this call completes with a null result, which no CallResult<T> accepts, so the
            // caller's handler is never invoked.
            return SteamSession.Answer(null);
        }

        // Global: ranks nRangeStart..nRangeEnd (from 1); around the user: the user's rank plus the range.
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            List<LeaderboardRow> rows = SteamSession.Board(hSteamLeaderboard);
            int first = nRangeStart, last = nRangeEnd;
            if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
            {
                int rank = SteamSession.RankOf(rows, SteamSession.user);
                first = rank == 0 ? 1 : rank + nRangeStart;
                last = rank == 0 ? 0 : rank + nRangeEnd;
            }
            List<KeyValuePair<LeaderboardEntry_t, int[]>> entries = new List<KeyValuePair<LeaderboardEntry_t, int[]>>();
            for (int rank = System.Math.Max(first, 1); rank <= last && rank <= rows.Count; rank++)
            {
                LeaderboardRow row = rows[rank - 1];
                entries.Add(new KeyValuePair<LeaderboardEntry_t, int[]>(new LeaderboardEntry_t { m_steamIDUser = row.user, m_nGlobalRank = rank, m_nScore = row.score }, row.details));
            }
            ulong handle = SteamSession.NewHandle();
            SteamSession.downloadedEntries[handle] = entries;
            return SteamSession.Answer(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboard = hSteamLeaderboard, m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle), m_cEntryCount = entries.Count });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default(LeaderboardEntry_t);
            List<KeyValuePair<LeaderboardEntry_t, int[]>> entries;
            if (!SteamSession.downloadedEntries.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Count) return false;
            pLeaderboardEntry = entries[index].Key;
            int[] details = entries[index].Value;
            for (int i = 0; pDetails != null && i < cDetailsMax && i < pDetails.Length && i < details.Length; i++) pDetails[i] = details[i];
            return true;
        }

        // The board keeps one score a user, best first; a forced update replaces the user's score.
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            List<LeaderboardRow> rows = SteamSession.Board(hSteamLeaderboard);
            int previous = SteamSession.RankOf(rows, SteamSession.user);
            // The upload method is not read: every upload replaces the user's row, whereas Steam's
            // KeepBest keeps a better earlier score.
            rows.RemoveAll(r => r.user == SteamSession.user);
            int[] details = new int[pScoreDetails == null ? 0 : System.Math.Min(cScoreDetailsCount, pScoreDetails.Length)];
            if (details.Length > 0) System.Array.Copy(pScoreDetails, details, details.Length);
            // The board is always kept highest first, whatever sort method Steam would hold for
            // it; an equal score goes after those already there, so on 50, 40 a new 40 lands at
            // index 2 and reports rank 3.
            int at = rows.FindIndex(r => r.score < nScore);
            if (at < 0) at = rows.Count;
            rows.Insert(at, new LeaderboardRow { user = SteamSession.user, score = nScore, details = details });
            return SteamSession.Answer(new LeaderboardScoreUploaded_t { m_bSuccess = 1, m_hSteamLeaderboard = hSteamLeaderboard, m_nGlobalRankNew = at + 1, m_nGlobalRankPrevious = previous });
        }
    }

    public static class SteamUGC
    {
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // Only the page is kept; the query type, matching type and app ids are ignored, where
            // Steam uses them to choose and order the items.
            return NewQuery(new WorkshopQuery { page = unPage });
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            if (pvecPublishedFileID == null) return UGCQueryHandle_t.Invalid;
            PublishedFileId_t[] ids = new PublishedFileId_t[System.Math.Min(unNumPublishedFileIDs, pvecPublishedFileID.Length)];
            System.Array.Copy(pvecPublishedFileID, ids, ids.Length);
            return NewQuery(new WorkshopQuery { ids = ids });
        }

        private static UGCQueryHandle_t NewQuery(WorkshopQuery query)
        {
            if (!SteamSession.signedIn) return UGCQueryHandle_t.Invalid;
            ulong handle = SteamSession.NewHandle();
            SteamSession.queries[handle] = query;
            return new UGCQueryHandle_t(handle);
        }

        private static WorkshopQuery Query(UGCQueryHandle_t handle, bool answered)
        {
            WorkshopQuery query;
            return SteamSession.queries.TryGetValue(handle.m_UGCQueryHandle, out query) && query.answered == answered ? query : null;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            WorkshopQuery query = Query(handle, false);
            if (query == null) return SteamAPICall_t.Invalid;
            SteamSession.Run(query);
            SteamUGCQueryCompleted_t completed = new SteamUGCQueryCompleted_t { m_handle = handle, m_eResult = EResult.k_EResultOK, m_unNumResultsReturned = (uint)query.results.Count, m_unTotalMatchingResults = query.total };
            return SteamSession.Answer(completed, delegate { query.answered = true; });
        }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            WorkshopQuery query = Query(handle, true);
            if (query == null || index >= query.results.Count)
            {
                pDetails = new SteamUGCDetails_t { m_rgchTitle = string.Empty, m_rgchDescription = string.Empty, m_rgchTags = string.Empty };
                return false;
            }
            pDetails = query.results[(int)index];
            return true;
        }

        private static WorkshopItem Result(UGCQueryHandle_t handle, uint index)
        {
            WorkshopQuery query = Query(handle, true);
            return query == null || index >= query.items.Count ? null : query.items[(int)index];
        }

        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
        {
            WorkshopItem item = Result(handle, index);
            pchURL = item == null || item.preview == null ? string.Empty : new System.Uri(item.preview).AbsoluteUri;
            return item != null;
        }

        public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t handle, uint index)
        {
            WorkshopItem item = Result(handle, index);
            return item == null || !Query(handle, true).returnKeyValueTags ? 0 : (uint)item.keyValueTags.Count;
        }

        public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t handle, uint index, uint keyValueTagIndex, out string pchKey, uint cchKeySize, out string pchValue, uint cchValueSize)
        {
            WorkshopItem item = Result(handle, index);
            bool found = keyValueTagIndex < GetQueryUGCNumKeyValueTags(handle, index);
            pchKey = found ? item.keyValueTags[(int)keyValueTagIndex].Key : string.Empty;
            pchValue = found ? item.keyValueTags[(int)keyValueTagIndex].Value : string.Empty;
            return found;
        }

        public static bool AddRequiredTag(UGCQueryHandle_t handle, string pTagName)
        {
            WorkshopQuery query = Query(handle, false);
            if (query != null) query.required.Add(pTagName);
            return query != null;
        }

        public static bool AddExcludedTag(UGCQueryHandle_t handle, string pTagName)
        {
            WorkshopQuery query = Query(handle, false);
            if (query != null) query.excluded.Add(pTagName);
            return query != null;
        }

        public static bool AddRequiredKeyValueTag(UGCQueryHandle_t handle, string pKey, string pValue)
        {
            WorkshopQuery query = Query(handle, false);
            if (query != null) query.requiredKeyValues.Add(new KeyValuePair<string, string>(pKey, pValue));
            return query != null;
        }

        public static bool SetReturnKeyValueTags(UGCQueryHandle_t handle, bool bReturnKeyValueTags)
        {
            WorkshopQuery query = Query(handle, false);
            if (query != null) query.returnKeyValueTags = bReturnKeyValueTags;
            return query != null;
        }

        public static bool SetSearchText(UGCQueryHandle_t handle, string pSearchText)
        {
            WorkshopQuery query = Query(handle, false);
            if (query != null) query.searchText = pSearchText;
            return query != null;
        }

        // A new item is the user's, unpublished until its first update is submitted.
        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            WorkshopItem item = new WorkshopItem { id = SteamSession.NewItemID(), owner = SteamSession.user.m_SteamID };
            SteamSession.workshop.Add(item);
            return SteamSession.Answer(new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = item.id });
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            WorkshopItem item = SteamSession.signedIn ? SteamSession.Item(nPublishedFileID) : null;
            if (item == null) return UGCUpdateHandle_t.Invalid;
            ulong handle = SteamSession.NewHandle();
            SteamSession.updates[handle] = new ItemUpdate { item = item };
            return new UGCUpdateHandle_t(handle);
        }

        private static ItemUpdate Update(UGCUpdateHandle_t handle)
        {
            ItemUpdate update;
            return SteamSession.updates.TryGetValue(handle.m_UGCUpdateHandle, out update) && !update.committing ? update : null;
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.title = pchTitle;
            return update != null;
        }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.description = pchDescription;
            return update != null;
        }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.visibility = eVisibility;
            return update != null;
        }

        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags)
        {
            ItemUpdate update = Update(updateHandle);
            if (update != null) update.tags = new List<string>(pTags);
            return update != null;
        }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.content = pszContentFolder;
            return update != null;
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.preview = pszPreviewFile;
            return update != null;
        }

        public static bool RemoveItemKeyValueTags(UGCUpdateHandle_t handle, string pchKey)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.removedKeys.Add(pchKey);
            return update != null;
        }

        public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue)
        {
            ItemUpdate update = Update(handle);
            if (update != null) update.addedKeyValues.Add(new KeyValuePair<string, string>(pchKey, pchValue));
            return update != null;
        }

        // The files are read when the update is submitted; the result comes on the next frame.
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            ItemUpdate update = Update(handle);
            if (update == null) return SteamAPICall_t.Invalid;
            update.committing = true;
            EResult result = SteamSession.Commit(update);
            return SteamSession.Answer(new SubmitItemUpdateResult_t { m_eResult = result }, delegate { SteamSession.updates.Remove(handle.m_UGCUpdateHandle); });
        }

        /// <summary>
        /// Steam reports preparing and uploading stages with byte counts; here the counts stay 0
        /// and the status is committing from the submit until its result is delivered, and invalid
        /// otherwise.
        /// </summary>
        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            ItemUpdate update;
            bool committing = SteamSession.updates.TryGetValue(handle.m_UGCUpdateHandle, out update) && update.committing;
            punBytesProcessed = 0;
            punBytesTotal = 0;
            return committing ? EItemUpdateStatus.k_EItemUpdateStatusCommittingChanges : EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }

        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            WorkshopItem item = SteamSession.Item(nPublishedFileID);
            if (item != null) item.vote = bVoteUp;
            EResult result = item != null ? EResult.k_EResultOK : EResult.k_EResultFileNotFound;
            return SteamSession.Answer(new SetUserItemVoteResult_t { m_nPublishedFileId = nPublishedFileID, m_eResult = result, m_bVoteUp = bVoteUp });
        }

        public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID)
        {
            if (!SteamSession.signedIn) return SteamAPICall_t.Invalid;
            WorkshopItem item = SteamSession.Item(nPublishedFileID);
            bool? vote = item == null ? null : item.vote;
            EResult result = item != null ? EResult.k_EResultOK : EResult.k_EResultFileNotFound;
            return SteamSession.Answer(new GetUserItemVoteResult_t { m_nPublishedFileId = nPublishedFileID, m_eResult = result, m_bVotedUp = vote == true, m_bVotedDown = vote == false, m_bVoteSkipped = vote == null });
        }

        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return Tracked(); }

        public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return Tracked(); }

        public static SteamAPICall_t StopPlaytimeTrackingForAllItems() { return Tracked(); }

        // Play time is not recorded; the call just completes.
        private static SteamAPICall_t Tracked() { return SteamSession.signedIn ? SteamSession.Answer(null) : SteamAPICall_t.Invalid; }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID)
        {
            WorkshopItem item = SteamSession.signedIn ? SteamSession.Item(nPublishedFileID) : null;
            if (item == null) return 0;
            // Steam also sets the subscribed (1) and needs-update bits; only installed and
            // downloading can appear here.
            return (uint)((item.installed ? EItemState.k_EItemStateInstalled : 0) | (item.downloading ? EItemState.k_EItemStateDownloading : 0));
        }

        // An installed item's folder is the one its uploads went to.
        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            WorkshopItem item = SteamSession.signedIn ? SteamSession.Item(nPublishedFileID) : null;
            bool installed = item != null && item.installed;
            punSizeOnDisk = 0;
            pchFolder = installed ? item.Folder : string.Empty;
            punTimeStamp = installed ? item.updated : 0;
            if (installed) foreach (string file in Directory.GetFiles(item.Folder, "*", SearchOption.AllDirectories)) punSizeOnDisk += (ulong)new FileInfo(file).Length;
            return installed;
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            WorkshopItem item = SteamSession.signedIn ? SteamSession.Item(nPublishedFileID) : null;
            // Steam reports download progress in bytes; both counts stay 0 here even while
            // downloading.
            punBytesDownloaded = 0;
            punBytesTotal = 0;
            return item != null && item.downloading;
        }

        // A published item downloads (is installed) by the next frame, and DownloadItemResult_t says so.
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            WorkshopItem item = SteamSession.signedIn ? SteamSession.Item(nPublishedFileID) : null;
            if (!SteamSession.Visible(item)) return false;
            item.downloading = true;
            DownloadItemResult_t result = new DownloadItemResult_t { m_unAppID = SteamSession.appID, m_nPublishedFileId = nPublishedFileID, m_eResult = EResult.k_EResultOK };
            SteamSession.Answer(result, delegate { item.downloading = false; item.installed = true; }, true);
            return true;
        }
    }
}
