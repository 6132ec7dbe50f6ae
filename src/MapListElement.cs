/*
 * Map picker row that renders one MapData into text, image and star widgets. UpdateUI is the entry
 * point: it stores the data, colours the title and author by selection state, fills the optional
 * difficulty and player-count labels, marks the map as official or player-made, and shows the
 * thumbnail with selection frames. The author name comes from Steam's persona lookup. Until that
 * name is available the label stays empty, and Update retries each frame using the stored mapData.
 */
using System;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapListElement : MonoBehaviour
{
	public void UpdateUI(MapData mapData, bool showThumbnail, bool selected)
	{
		this.mapData = mapData;
		this.mapName.text = mapData.name;
		this.mapName.color = (selected ? this.selectedTextColor : this.normalTitleTextColor);
		// RequestUserInformation returns true while the persona name is still being fetched; the
		// text is then left empty so Update retries until it returns false.
		this.mapAuthor.text = (SteamFriends.RequestUserInformation(new CSteamID(mapData.author), true) ? null : Texts.GetText("UI.MapPicker.Author").Replace("{NAME}", SteamFriends.GetFriendPersonaName(new CSteamID(mapData.author))));
		this.mapAuthor.color = (selected ? this.selectedTextColor : this.normalAuthorTextColor);
		if (this.difficulty != null)
		{
			// The difficulty label is shown only for custom, cooperative, solo mission and
			// campaign mission styles, but its text and colour are set in every case.
			this.difficulty.gameObject.SetActive(mapData.supportedGameStyle == GameStyleID.Custom_maps || mapData.supportedGameStyle == GameStyleID.Cooperative || mapData.supportedGameStyle == GameStyleID.SoloMission || mapData.supportedGameStyle == GameStyleID.CampaignMission);
			this.difficulty.text = Texts.GetText("UI.Generic.Difficulty." + mapData.difficulty).ToUpper();
			// The difficulty enum's integer value indexes difficultyColors, so the array needs an
			// entry for every difficulty value.
			this.difficulty.color = this.difficultyColors[(int)mapData.difficulty];
		}
		if (this.playerCount != null)
		{
			this.playerCount.text = Texts.GetText("UI.MapPicker.RecommendedPlayerCount").Replace("{MIN}", mapData.recommendedPlayersMin.ToString()).Replace("{MAX}", mapData.recommendedPlayersMax.ToString());
		}
		// Maps whose published file ID falls below the threshold count as official; all others get
		// the player-made label.
		bool active = mapData.publishedFileID < MapCache.OFFICIAL_MAP_THRESHOLD;
		this.officialMapLabel.gameObject.SetActive(active);
		this.playerMadeMapLabel.gameObject.SetActive(!active);
		this.contestWinner.gameObject.SetActive(mapData.contestWinner);
		if (showThumbnail)
		{
			this.mapImage.gameObject.SetActive(true);
			if (mapData.image != null)
			{
				this.mapImage.texture = mapData.image;
			}
			else
			{
				// tempTexture stands in whenever mapData.image is null.
				this.mapImage.texture = this.tempTexture;
			}
			// Both frames are optional and are toggled as opposites, so only the frame for the
			// current state is visible.
			if (this.unselectedFrame != null)
			{
				this.unselectedFrame.gameObject.SetActive(!selected);
			}
			if (this.selectedFrame != null)
			{
				this.selectedFrame.gameObject.SetActive(selected);
			}
		}
		else
		{
			this.mapImage.gameObject.SetActive(false);
		}
		// Each star gets sprite 2 once the rating reaches its whole number, sprite 1 at the half
		// step, and sprite 0 otherwise. For example, with five stars and a rating of 3.5, stars
		// 0–2 get sprite 2, star 3 gets sprite 1 (3.5 >= 3.5), and star 4 gets sprite 0.
		for (int i = 0; i < this.ratingStars.Length; i++)
		{
			if (mapData.rating >= (float)(i + 1))
			{
				this.ratingStars[i].sprite = this.yellowStars[2];
			}
			else if (mapData.rating >= (float)i + 0.5f)
			{
				this.ratingStars[i].sprite = this.yellowStars[1];
			}
			else
			{
				this.ratingStars[i].sprite = this.yellowStars[0];
			}
		}
	}

	private void Update()
	{
		// This reads mapData, so UpdateUI must have run before any frame in which the author text
		// is empty.
		if (string.IsNullOrEmpty(this.mapAuthor.text))
		{
			this.mapAuthor.text = (SteamFriends.RequestUserInformation(new CSteamID(this.mapData.author), true) ? null : Texts.GetText("UI.MapPicker.Author").Replace("{NAME}", SteamFriends.GetFriendPersonaName(new CSteamID(this.mapData.author))));
		}
	}

	/// <summary>
	/// Kept so Update can repeat the author lookup after UpdateUI returns.
	/// </summary>
	internal MapData mapData;

	public Color normalTitleTextColor;

	public Color normalAuthorTextColor;

	public Color selectedTextColor;

	public Text mapName;

	public Text mapAuthor;

	public Image[] ratingStars;

	public RawImage mapImage;

	public Texture2D tempTexture;

	public RectTransform unselectedFrame;

	public RectTransform selectedFrame;

	public Text difficulty;

	public Text playerCount;

	public Text officialMapLabel;

	public Text playerMadeMapLabel;

	public Image contestWinner;

	/// <summary>
	/// Indexed 0–2 by the rating loop, so at least three sprites are required.
	/// </summary>
	public Sprite[] yellowStars;

	public Color[] difficultyColors;
}
