/*
 * Holds one match's server options as a serializable object: time of day, frag and time limits,
 * rounds, squad and bot counts, XP, difficulty, fire damage percentages and game style.
 * GetDefaultSettingsForMode builds a fresh config in two steps: it first sets the values shared by
 * every mode, then a switch on the game style overrides some of them. A style with no case in the
 * switch keeps the shared values, and any field the shared block does not set keeps its
 * initializer.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class ServerConfig
{
	[Serializable]
	public enum XPSetting
	{
		Team,
		Squad,
		Char,
		OFF,
	}
	[Serializable]
	public enum DifficultyModifier
	{
		normal,
		hard,
		easy,
	}

	[Serializable]
	public enum BotDifficultyModifier
	{
		easy,
		normal,
		hard,
	}

	[Serializable]
	public enum LateJoinSetting
	{
		ON,
		OFF,
	}

	/// <summary>
	/// A config made with the constructor starts at 12, but GetDefaultSettingsForMode sets this to
	/// -1.
	/// </summary>
	public int hourOfDay = 12;
	public short fragLimit;
	public short timeLimit;
	public const int MAX_SQUADSIZE = 6;
	public const int MAX_BOTS = 15;

	public XPSetting enableXP = XPSetting.OFF;
	public DifficultyModifier difficultyModifier;
	public int respawnTimer;
	public int squadSize = 1;
	public short numberOfRounds = 7;
	public bool competitiveObservers;
	public LateJoinSetting lateJoinAllowed = LateJoinSetting.OFF;
	public bool instantDeath = true;
	public int friendlyFirePercent = 100;
	public int hostileFirePercent = 100;
	public bool spectatorsEnabled;
	public int botCount = 8;
	public GameStyleID gameStyle;
	public bool freeForAllMode;
	public WeatherEffects weather;
	public BotDifficultyModifier botDifficulty;

	public bool customSettings;

	public ServerConfig()
	{
	}

	/// <summary>
	/// Only the game style and the custom flag change here; every other field keeps its current
	/// value.
	/// </summary>
	public void SetDefaultValues()
	{
		gameStyle = GameStyleID.Cooperative;
		customSettings = false;
	}

	public static ServerConfig GetDefaultSettingsForMode(GameStyleID gameStyle)
	{
		ServerConfig s = new ServerConfig();

		s.gameStyle = gameStyle;
		s.customSettings = false;

		s.squadSize = 1;
		s.botCount = 8;
		s.botDifficulty = BotDifficultyModifier.easy;
		s.freeForAllMode = gameStyle == GameStyleID.FreeForAll;
		s.hourOfDay = -1;
		s.spectatorsEnabled = false;
		s.competitiveObservers = false;
		s.enableXP = XPSetting.OFF;
		s.fragLimit = 0;
		s.timeLimit = 0;
		s.respawnTimer = 0;
		s.difficultyModifier = DifficultyModifier.normal;
		s.lateJoinAllowed = LateJoinSetting.ON;
		// Instant death is on for every style except Cooperative and SoloMission. CampaignMission
		// also turns it off in its own case below, so that style ends up false as well.
		s.instantDeath = gameStyle != GameStyleID.Cooperative && gameStyle != GameStyleID.SoloMission;
		switch( gameStyle )
		{

		case GameStyleID.FreeForAll:
		{
			s.respawnTimer = 10;
			s.numberOfRounds = 1;
			s.fragLimit = 20;
			s.timeLimit = 600;

			break;
		}
		case GameStyleID.LastTeamStanding:
		{

			s.numberOfRounds = 7;
			s.timeLimit = 120;
			s.competitiveObservers = true;

			break;
		}
		case GameStyleID.TeamDeathMatch:
		{
            // TeamDeathMatch example: respawnTimer 5, one round, fragLimit 50 and timeLimit 600.
            // Every other field keeps the shared values, such as botCount 8 and the initializer's
            // friendlyFirePercent of 100.
            s.respawnTimer = 5;
            s.numberOfRounds = 1;
            s.fragLimit = 50;
            s.timeLimit = 600;

			break;
		}
		case GameStyleID.Cooperative:
		{
			s.numberOfRounds = 1;
			// friendlyFirePercent is not part of the shared block, so only the styles that set it
			// get 50; all others keep the initializer's 100.
			s.friendlyFirePercent = 50;
			s.competitiveObservers = true;
			s.botCount = 0;
			s.enableXP = XPSetting.Team;

			break;
		}
		case GameStyleID.SoloMission:
		{
			s.numberOfRounds = 1;
			s.friendlyFirePercent = 50;
			s.competitiveObservers = true;
			s.botCount = 0;
			s.difficultyModifier = DifficultyModifier.easy;
			// SoloMission is the only style that uses the full MAX_SQUADSIZE of 6; CampaignMission
			// below uses 4.
			s.squadSize = 6;
			s.enableXP = XPSetting.Team;
			break;
		}
		case GameStyleID.Territory:
		{
			s.numberOfRounds = 1;
			s.respawnTimer = 10;
			s.timeLimit = 1200;
			break;
		}
		case GameStyleID.CaptureTheGas:
		{
			s.numberOfRounds = 3;
			s.respawnTimer = 10;
			s.friendlyFirePercent = 50;
			s.timeLimit = 300;
			break;
		}
		case GameStyleID.CampaignMission:
		{
			s.numberOfRounds = 1;
			s.friendlyFirePercent = 50;
			s.competitiveObservers = true;
			s.botCount = 0;
			s.squadSize = 4;
			s.enableXP = XPSetting.Team;
			// CampaignMission is the only style that turns late joining back off after the shared
			// block turned it on.
			s.lateJoinAllowed = LateJoinSetting.OFF;
            s.instantDeath = false;
            break;
		}
		}

		return s;
	}
}
