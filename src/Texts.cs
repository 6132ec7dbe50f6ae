/*
 * Loads localized strings from key=value text files into case-insensitive dictionaries and returns
 * them by key. The main table comes from the Languages folder; GetText loads English on its own if
 * nothing has been loaded. Campaign tables come from Resources for official campaigns and from
 * disk otherwise, falling back to English. Empty lines and lines starting with # are skipped,
 * values are unescaped, and a trailing backslash joins the next line with a newline. WriteTexts
 * saves a dictionary back to a file, sorted and escaped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using TMPro;

public class Texts
{
	/// <summary>
	/// Replaced completely by each ReadTexts call; keys ignore case.
	/// </summary>
	private static Dictionary<string, string> texts;
	private static Dictionary<string, string> campaignTexts;
	/// <summary>
	/// Cached by GetAvailableLanguages; each row holds a language code and a display name.
	/// </summary>
	private static string[,] availableLanguages;

	/// <summary>The method returns the text for the given key. If that key does not exist it will either return the default text
	/// or null.</summary>
	/// <param name="key">The key to fetch the text for.</param>
	/// <param name="defaultText">Default text if the key does not exist.</param>
	public static string GetText(string key, string defaultText = null)
	{
		if(texts == null)
		{
			ReadTexts("EN");
		}

		string text = null;
		texts.TryGetValue(key, out text);
		if(text == null && defaultText != null && defaultText.Length > 0)
			return defaultText;
		return text;
	}

	/// <summary>Checks if the given key exists and is not empty.</summary>
	public static bool HasText(string key)
	{
		// Reads texts directly, so ReadTexts or GetText must have loaded a table first.
		return texts.ContainsKey(key) && texts[key] != null && texts[key].Length > 0;
	}

	/// <summary>
	/// Returns the new table and also makes it the one GetText uses. Each line is split at its
	/// first '=', so values may contain '='. For duplicate keys the first value is kept and a
	/// warning is logged.
	/// </summary>
	public static Dictionary<string, string> ReadTexts(string language = "EN")
	{
		texts = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		string[] lines = File.ReadAllLines(Application.dataPath+"/Languages/"+language+".txt");

		for(int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			if(line.Length > 0 && !line.StartsWith("#", System.StringComparison.InvariantCulture))
			{
				int splitIndex = line.IndexOf("=", System.StringComparison.InvariantCulture);
				if(splitIndex == -1)
				{
					UnityEngine.Debug.LogWarning("bad line " + i + ":" + line);
				}
				else
				{
					string key = line.Substring(0, splitIndex);
					// Regex.Unescape turns escape sequences such as \n and \t, which WriteTexts
					// produces, back into characters.
					string entry = Regex.Unescape(line.Substring(splitIndex + 1));
					string lastLine = line;
					// While the raw line ends in a backslash, the entry's last character is
					// replaced by a newline and the next raw line is appended without unescaping.
					// i moves past each line joined this way.
					while(lastLine.EndsWith("\\", System.StringComparison.InvariantCulture))
					{
						entry = entry.Substring(0, entry.Length-1);
						entry += "\n";
						entry += lines[i+1];
						lastLine = lines[i+1];
						i++;
					}
					if(!texts.ContainsKey(key))
					{
						texts.Add(key, entry);
					}
					else
					{
						Debug.LogWarning("Duplicate text ID"+key);
					}
				}
			}
		}

		return texts;
	}

	/// <summary>
	/// Writes entries in key order. Tabs and newlines become escape sequences and carriage returns
	/// are dropped, so each entry fits on one line that ReadTexts can unescape. Curly quotes are
	/// replaced with plain quote characters.
	/// </summary>
	public static void WriteTexts(Dictionary<string, string> texts, string path)
	{
		List<string> lines = new List<string>();
		List<string> keys = new List<string>(texts.Keys);
		keys.Sort();
		for(int i = 0; i < keys.Count; i++)
		{
			string entry = texts[keys[i]];
			entry = entry.Replace("\t", "\\t");
			entry = entry.Replace("\n", "\\n");
			entry = entry.Replace("\r", string.Empty);
			entry = entry.Replace("‘", "\'");
			entry = entry.Replace("’", "\'");
			entry = entry.Replace("“", "\'");
			entry = entry.Replace("”", "\"");
			lines.Add(keys[i] + "=" + entry);
		}
		File.WriteAllLines(path, lines.ToArray());
	}

	public static string[,] GetAvailableLanguages()
	{
		// Each line is "code;name"; for example "EN;English" fills row i with "EN" and "English".
		string[] languageLines = File.ReadAllLines(Application.dataPath+"/Languages/languages.txt");
		string[,] availableLanguages = new string[languageLines.Length, 2];
		for(int i = 0; i < languageLines.Length; i++)
		{
			string[] splitLine = Regex.Split(languageLines[i], ";");
			availableLanguages[i, 0] = splitLine[0];
			availableLanguages[i, 1] = splitLine[1];
		}
		Texts.availableLanguages = availableLanguages;
		return availableLanguages;
	}

	/// <summary>
	/// Loads the language list on first use. Returns null for an unknown code; the comparison is
	/// ordinal, so case matters.
	/// </summary>
	public static string GetLanguageDisplayName(string languageCode)
	{
		if(availableLanguages == null)
		{
			GetAvailableLanguages();
		}

		for(int i = 0; i < availableLanguages.GetLength(0); i++)
		{
			if(availableLanguages[i, 0] == languageCode)
			{
				return availableLanguages[i, 1];
			}
		}
		return null;
	}

	/// <summary>
	/// Always starts from a new, empty campaign table, which stays empty if no file is found.
	/// Official campaigns load a TextAsset from Resources, with the path given without extension;
	/// others read a .txt file from disk. If the requested language is missing, the _EN file is
	/// tried.
	/// </summary>
	public static void ReadCampaignTexts(MapDataLocation location, ulong publishedFileID, string campaignName = "", string language = "EN")
	{
		campaignTexts = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
		string[] lines = null;
		string path = GUIManager.GetInstance().mapCache.GetMapDataFolder(location, publishedFileID, campaignName);
		if(location == MapDataLocation.OfficialCampaigns)
		{
			string realPath = path+campaignName+"_"+language;
			TextAsset textAsset = (TextAsset)Resources.Load(realPath, typeof(TextAsset));
			if(textAsset == null)
			{
				realPath = path+campaignName+"_EN";
				textAsset = (TextAsset)Resources.Load(realPath, typeof(TextAsset));
			}
			if(textAsset != null)
			{
				// A TextAsset may use any line ending, so the text is split on CRLF, CR or LF.
				lines = Regex.Split(textAsset.text, "\r\n|\r|\n");
			}
			else
			{
				return;
			}
		}
		else
		{
			string realPath = path+campaignName+"_"+language+".txt";
			if(!File.Exists(realPath))
			{
				realPath = path+campaignName+"_EN.txt";
			}
			if(File.Exists(realPath))
			{
				lines = File.ReadAllLines(realPath);
			}
			else
			{
				return;
			}
		}

		// Parsed with the same rules as ReadTexts.
		for(int i = 0; i < lines.Length; i++)
		{
			string line = lines[i];
			if(line.Length > 0 && !line.StartsWith("#", System.StringComparison.InvariantCulture))
			{
				int splitIndex = line.IndexOf("=", System.StringComparison.InvariantCulture);
				if(splitIndex == -1)
				{
					UnityEngine.Debug.LogWarning("bad line " + i + ":" + line);
				}
				else
				{
					string key = line.Substring(0, splitIndex);
					string entry = Regex.Unescape(line.Substring(splitIndex + 1));
					string lastLine = line;
					while(lastLine.EndsWith("\\", System.StringComparison.InvariantCulture))
					{
						entry = entry.Substring(0, entry.Length-1);
						entry += "\n";
						entry += lines[i+1];
						lastLine = lines[i+1];
						i++;
					}
					if(!campaignTexts.ContainsKey(key))
					{
						campaignTexts.Add(key, entry);
					}
					else
					{
						Debug.LogWarning("Duplicate campaign text ID"+key);
					}
				}
			}
		}
	}

	/// <summary>
	/// Needs ReadCampaignTexts to have run first; unlike GetText, it loads nothing itself.
	/// </summary>
	public static string GetCampaignText(string key, string defaultText = null)
	{
		string text = null;
		campaignTexts.TryGetValue(key, out text);
		if(text == null && defaultText != null && defaultText.Length > 0)
			return defaultText;
		return text;
	}
}
