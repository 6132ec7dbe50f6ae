// Stand-in for the Steamworks.NET interface classes: no Steam client runs here, so every call answers as the API does without one
// (false, empty strings, CSteamID.Nil, invalid handles, zero counts) and no call result ever comes.
using System.Collections.Generic;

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
        public static CSteamID GetSteamID() { return CSteamID.Nil; }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID() { return AppId_t.Invalid; }

        public static bool IsOverlayEnabled() { return false; }

        public static bool IsAPICallCompleted(SteamAPICall_t hSteamAPICall, out bool pbFailed)
        {
            pbFailed = false;
            return false;
        }

        public static ESteamAPICallFailure GetAPICallFailureReason(SteamAPICall_t hSteamAPICall)
        {
            return ESteamAPICallFailure.k_ESteamAPICallFailureSteamGone;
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
        public static string GetFriendPersonaName(CSteamID steamIDFriend) { return string.Empty; }

        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }

        public static int GetSmallFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static int GetLargeFriendAvatar(CSteamID steamIDFriend) { return 0; }

        public static void ActivateGameOverlayToWebPage(string pchURL) { }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }

        public static bool SetRichPresence(string pchKey, string pchValue) { return false; }
    }

    public static class SteamMatchmaking
    {
        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) { return string.Empty; }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) { return false; }

        public static void LeaveLobby(CSteamID steamIDLobby) { }

        public static SteamAPICall_t RequestLobbyList() { return SteamAPICall_t.Invalid; }

        public static CSteamID GetLobbyByIndex(int iLobby) { return CSteamID.Nil; }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() { return false; }

        public static bool StoreStats() { return false; }

        public static bool ResetAllStats(bool bAchievementsToo) { return false; }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName) { return false; }

        public static bool ClearAchievement(string pchName) { return false; }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            pData = 0f;
            return false;
        }

        public static bool SetStat(string pchName, int nData) { return false; }

        public static bool SetStat(string pchName, float fData) { return false; }

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            return SteamAPICall_t.Invalid;
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            pLeaderboardEntry = default(LeaderboardEntry_t);
            return false;
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            return SteamAPICall_t.Invalid;
        }
    }

    public static class SteamUGC
    {
        public static UGCQueryHandle_t CreateQueryAllUGCRequest(EUGCQuery eQueryType, EUGCMatchingUGCType eMatchingeMatchingUGCTypeFileType, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            return UGCQueryHandle_t.Invalid;
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            return UGCQueryHandle_t.Invalid;
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle) { return SteamAPICall_t.Invalid; }

        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = new SteamUGCDetails_t { m_rgchTitle = string.Empty, m_rgchDescription = string.Empty, m_rgchTags = string.Empty };
            return false;
        }

        public static bool GetQueryUGCPreviewURL(UGCQueryHandle_t handle, uint index, out string pchURL, uint cchURLSize)
        {
            pchURL = string.Empty;
            return false;
        }

        public static uint GetQueryUGCNumKeyValueTags(UGCQueryHandle_t handle, uint index) { return 0; }

        public static bool GetQueryUGCKeyValueTag(UGCQueryHandle_t handle, uint index, uint keyValueTagIndex, out string pchKey, uint cchKeySize, out string pchValue, uint cchValueSize)
        {
            pchKey = string.Empty;
            pchValue = string.Empty;
            return false;
        }

        public static bool AddRequiredTag(UGCQueryHandle_t handle, string pTagName) { return false; }

        public static bool AddExcludedTag(UGCQueryHandle_t handle, string pTagName) { return false; }

        public static bool AddRequiredKeyValueTag(UGCQueryHandle_t handle, string pKey, string pValue) { return false; }

        public static bool SetReturnKeyValueTags(UGCQueryHandle_t handle, bool bReturnKeyValueTags) { return false; }

        public static bool SetSearchText(UGCQueryHandle_t handle, string pSearchText) { return false; }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType) { return SteamAPICall_t.Invalid; }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID) { return UGCUpdateHandle_t.Invalid; }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle) { return false; }

        public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription) { return false; }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility) { return false; }

        public static bool SetItemTags(UGCUpdateHandle_t updateHandle, IList<string> pTags) { return false; }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder) { return false; }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile) { return false; }

        public static bool RemoveItemKeyValueTags(UGCUpdateHandle_t handle, string pchKey) { return false; }

        public static bool AddItemKeyValueTag(UGCUpdateHandle_t handle, string pchKey, string pchValue) { return false; }

        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote) { return SteamAPICall_t.Invalid; }

        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
            return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
        }

        public static SteamAPICall_t SetUserItemVote(PublishedFileId_t nPublishedFileID, bool bVoteUp) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t GetUserItemVote(PublishedFileId_t nPublishedFileID) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t StartPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t StopPlaytimeTracking(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs) { return SteamAPICall_t.Invalid; }

        public static SteamAPICall_t StopPlaytimeTrackingForAllItems() { return SteamAPICall_t.Invalid; }

        public static uint GetItemState(PublishedFileId_t nPublishedFileID) { return 0; }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            pchFolder = string.Empty;
            punTimeStamp = 0;
            return false;
        }

        public static bool GetItemDownloadInfo(PublishedFileId_t nPublishedFileID, out ulong punBytesDownloaded, out ulong punBytesTotal)
        {
            punBytesDownloaded = 0;
            punBytesTotal = 0;
            return false;
        }

        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority) { return false; }
    }
}
