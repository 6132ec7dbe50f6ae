/*
 * Publishes a map or campaign to the Steam Workshop through the Steamworks UGC API as a chain of
 * asynchronous calls. CreateNewItem requests a new item only when the map has no id yet. Its
 * callback writes the id onto the map and calls UploadItem. UploadItem fills an update handle with
 * title, description, visibility, tags, content and preview, then submits it. The submit callback
 * sets done and error and deletes the temporary files. Callers poll done, error and
 * GetUploadProgress; each stage catches exceptions and reports them through done and error.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using System.IO;

public class SteamUGC_Worker
{
	/// <summary>
	/// Indexed by (int)map.supportedGameStyle, so the order must match the GameStyleID values.
	/// </summary>
	public static string[] steamGameStyleTags = new string[]
	{
		"Custom modes",
		"Free for all",
		"Team Deathmatch",
		"Capture the gas",
		"Co-op assault",
		"Solo Mission",
		"Territory",
		"Last team standing",
		"Story campaign"
	};

	public static string workInProgressTag = "Work in progress";
	public static string contestWinnerTag = "Contest Winner";

	/// <summary>
	/// The map being published; its publishedFileID and author are written when a new item is
	/// created.
	/// </summary>
	MapData map;

	/// <summary>
	/// Set true when the chain stops, whether it succeeded or failed; a null error then means
	/// success.
	/// </summary>
	public bool done = false;
	public string error;
	/// <summary>
	/// Seconds during which the progress query has reported an invalid handle; more than 10 ends
	/// the upload with an error.
	/// </summary>
	float errorCounter;

	/// <summary>
	/// Starts from map.publishedFileID; PublishedFileId_t.Invalid means the map is not yet
	/// published.
	/// </summary>
	public PublishedFileId_t m_PublishedFileId;
	public bool userNeedsToAcceptWorkshopLegalAgreement;
	UGCUpdateHandle_t m_UGCUpdateHandle;
	SteamAPICall_t updateCall;

	/// <summary>
	/// The CallResult objects are held in fields so they stay alive until their callbacks fire.
	/// </summary>
	CallResult<SubmitItemUpdateResult_t> OnSubmitItemUpdateResultCallResult;
	CallResult<CreateItemResult_t> OnCreateItemResultCallResult;

	public SteamUGC_Worker(MapData map)
	{
		this.map = map;
		m_PublishedFileId = new PublishedFileId_t(map.publishedFileID);
	}

	/// <summary>
	/// A map that already has an id is refused with an error rather than given a second item;
	/// UploadItem updates an existing item.
	/// </summary>
	public void CreateNewItem()
	{
		Debug.Log("CreateNewItem");
		try {
			done = false;
			if(m_PublishedFileId == PublishedFileId_t.Invalid)
			{
				SteamAPICall_t call = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
				// The CallResult is kept in a field; the create request and upload only continue from
				// its callback.
				OnCreateItemResultCallResult = CallResult<CreateItemResult_t>.Create(OnCreateItemResult);
				OnCreateItemResultCallResult.Set(call);
			}
			else {
				done = true;
				error = "This map is already published!";
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			done = true;
			error = e.ToString();
		}
	}

	/// <summary>
	/// On success the new id is written onto the map and the author is set to the current user
	/// before the upload, so the map file written during upload carries both.
	/// </summary>
	void OnCreateItemResult(CreateItemResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("OnCreateItemResult "+pCallback.m_eResult);
		try {
			if(pCallback.m_eResult == EResult.k_EResultOK)
			{
				m_PublishedFileId = pCallback.m_nPublishedFileId;
				map.publishedFileID = m_PublishedFileId.m_PublishedFileId;
				map.author = SteamUser.GetSteamID().m_SteamID;
				userNeedsToAcceptWorkshopLegalAgreement = pCallback.m_bUserNeedsToAcceptWorkshopLegalAgreement;
				UploadItem();
			}
			else
			{
				done = true;
				error = string.Empty + pCallback.m_eResult;
			}
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			done = true;
			error = e.ToString();
		}
	}

	public void UploadItem()
	{
		Debug.Log("UploadItem");
		try {
			// The handle is kept so GetUploadProgress can query it later.
			m_UGCUpdateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), m_PublishedFileId);
			SteamUGC.SetItemTitle(m_UGCUpdateHandle, map.name);
			SteamUGC.SetItemDescription(m_UGCUpdateHandle, map.description);
			SteamUGC.SetItemVisibility(m_UGCUpdateHandle, map.workshopVisiblity);
			List<string> tags = new List<string>();
			// Exactly one game-style tag, plus the optional work-in-progress and contest-winner
			// tags.
			tags.Add(steamGameStyleTags[(int)map.supportedGameStyle]);
			if(map.workInProgress)
			{
				tags.Add(workInProgressTag);
			}
			if(map.contestWinner)
			{
				tags.Add(contestWinnerTag);
			}
			SteamUGC.SetItemTags(m_UGCUpdateHandle, tags.ToArray());
			// Each key-value tag is removed before it is added, so repeated updates leave one
			// value per key instead of piling up values.
			SteamUGC.RemoveItemKeyValueTags(m_UGCUpdateHandle, "PlayersMin");
			SteamUGC.RemoveItemKeyValueTags(m_UGCUpdateHandle, "PlayersMax");
			SteamUGC.RemoveItemKeyValueTags(m_UGCUpdateHandle, "Difficulty");
			SteamUGC.RemoveItemKeyValueTags(m_UGCUpdateHandle, "MapTips");
			SteamUGC.AddItemKeyValueTag(m_UGCUpdateHandle, "PlayersMin", map.recommendedPlayersMin.ToString());
			SteamUGC.AddItemKeyValueTag(m_UGCUpdateHandle, "PlayersMax", map.recommendedPlayersMax.ToString());
			SteamUGC.AddItemKeyValueTag(m_UGCUpdateHandle, "Difficulty", ((int)map.difficulty).ToString());
			SteamUGC.AddItemKeyValueTag(m_UGCUpdateHandle, "MapTips", map.mapTips);

			// Non-campaign maps upload one map file written to a temp path, with its CRC stored as
			// a tag and a preview JPG encoded from map.image. Campaigns upload their folder and
			// the folder's preview, if one exists.
			if(map.supportedGameStyle != GameStyleID.CampaignMission)
			{
				// The map is also saved to the regular map folder under its cleaned-up name,
				// alongside the temp copy that is uploaded.
				MapCache.WriteOwnedMapFile(map, MapCache.MAPDATAFOLDER+Utilities.StripIvalidFilenameCharacters(map.name)+".map");
				MapCache.WriteOwnedMapFile(map, MapCache.TEMPMAPDATAFOLDER+m_PublishedFileId);
				SteamUGC.SetItemContent(m_UGCUpdateHandle, MapCache.TEMPMAPDATAFOLDER+m_PublishedFileId);
				// CRC of the exact bytes being uploaded, stored under the MapCRC key.
				string crc = Crc32.CountCrc(File.ReadAllBytes(MapCache.TEMPMAPDATAFOLDER+m_PublishedFileId)).ToString();
				SteamUGC.RemoveItemKeyValueTags(m_UGCUpdateHandle, "MapCRC");
				SteamUGC.AddItemKeyValueTag(m_UGCUpdateHandle, "MapCRC", crc);
				File.WriteAllBytes(MapCache.TEMPMAPDATAFOLDER+"tmpPreview.jpg", map.image.EncodeToJPG());
				SteamUGC.SetItemPreview(m_UGCUpdateHandle, MapCache.TEMPMAPDATAFOLDER+"tmpPreview.jpg");
			}
			else
			{
				// The campaign's name and description replace the title and description set above.
				SteamUGC.SetItemTitle(m_UGCUpdateHandle, map.campaignData.campaignName);
				SteamUGC.SetItemDescription(m_UGCUpdateHandle, map.campaignData.description);
				// Id and author are copied onto the campaign data before it is written, so the
				// uploaded campaign folder includes them.
				map.campaignData.publishedFileID = map.publishedFileID;
				map.campaignData.author = map.author;
				MapCache.WriteCampaignDataFile(map.campaignData);
				SteamUGC.SetItemContent(m_UGCUpdateHandle, MapCache.MAPDATAFOLDER+map.campaignData.campaignName);
				if(File.Exists(MapCache.MAPDATAFOLDER+map.campaignData.campaignName+Path.DirectorySeparatorChar+"Preview.jpg"))
				{
					SteamUGC.SetItemPreview(m_UGCUpdateHandle, MapCache.MAPDATAFOLDER+map.campaignData.campaignName+Path.DirectorySeparatorChar+"Preview.jpg");
				}
			}

			OnSubmitItemUpdateResultCallResult = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
			// "Map update" is the change note sent with the submission.
			updateCall = SteamUGC.SubmitItemUpdate(m_UGCUpdateHandle, "Map update");
			OnSubmitItemUpdateResultCallResult.Set(updateCall);
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			done = true;
			error = e.ToString();
		}
	}

	/// <summary>
	/// done becomes true either way; on failure, error holds the API call's failure reason. The
	/// temp map and preview are then deleted. For campaigns these files were never written, and
	/// File.Delete does nothing when the file is missing.
	/// </summary>
	void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t pCallback, bool bIOFailure)
	{
		Debug.Log("OnSubmitItemUpdateResult "+pCallback.m_eResult);
		try {
			if(pCallback.m_eResult == EResult.k_EResultOK)
			{
				done = true;
				error = null;
			}
			else
			{
				done = true;
				error = string.Empty + SteamUtils.GetAPICallFailureReason(updateCall);
			}
			File.Delete(MapCache.TEMPMAPDATAFOLDER + m_PublishedFileId);
			File.Delete(MapCache.TEMPMAPDATAFOLDER+"tmpPreview.jpg");
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			done = true;
			error = e.ToString();
		}
	}

	/// <summary>
	/// Reports percent of bytes processed, or 0 while the total is unknown. Example: 300 of 1200
	/// bytes gives 25. While the status stays invalid, Time.deltaTime is added on each call, so the
	/// 10-second limit assumes one call per frame.
	/// </summary>
	public void GetUploadProgress(out int progressPercent, out EItemUpdateStatus status)
	{
		progressPercent = 0;
		status = EItemUpdateStatus.k_EItemUpdateStatusInvalid;
		ulong punBytesProcessed;
		ulong punBytesTotal;
		status = SteamUGC.GetItemUpdateProgress(m_UGCUpdateHandle, out punBytesProcessed, out punBytesTotal);
		progressPercent = punBytesTotal > 0 ? (int)((float)punBytesProcessed * 100 / (float)punBytesTotal) : 0;
		if(status == EItemUpdateStatus.k_EItemUpdateStatusInvalid)
		{
			errorCounter += Time.deltaTime;
			if(errorCounter > 10f)
			{
				done = true;
				error = "Invalid handle";
			}
		}
	}
}
