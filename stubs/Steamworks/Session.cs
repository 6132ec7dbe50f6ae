// Stand-in for the Steam client that Steamworks.NET talks to: a stand-in that holds in this process what the
// signed-in local user's client would answer (stats and achievements, leaderboards, workshop items under the
// data folder, the names of other users that a test named) and delivers call results and callbacks on a later
// frame of the engine loop. Nobody is signed in until a test calls SteamManager.SignInForTests; a reset of the
// engine loop signs out and forgets it all.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    internal interface ISteamListener
    {
        // call is 0 for a callback, else the handle of the call whose result this is.
        void Deliver(ulong call, object result);
    }

    internal sealed class LeaderboardRow
    {
        public CSteamID user;
        public int score;
        public int[] details;
    }

    internal sealed class WorkshopItem
    {
        public PublishedFileId_t id;
        public ulong owner;
        public string title = string.Empty, description = string.Empty, preview;
        public ERemoteStoragePublishedFileVisibility visibility;
        public List<string> tags = new List<string>();
        public List<KeyValuePair<string, string>> keyValueTags = new List<KeyValuePair<string, string>>();
        public uint updated;
        public bool downloading, installed;
        public bool? vote;
        public string Folder { get { return Path.Combine(SteamSession.WorkshopFolder, id.ToString()); } }
    }

    internal sealed class ItemUpdate
    {
        public WorkshopItem item;
        public string title, description, content, preview;
        public ERemoteStoragePublishedFileVisibility? visibility;
        public List<string> tags;
        public List<string> removedKeys = new List<string>();
        public List<KeyValuePair<string, string>> addedKeyValues = new List<KeyValuePair<string, string>>();
        public bool committing;
    }

    internal sealed class WorkshopQuery
    {
        public PublishedFileId_t[] ids;
        public uint page;
        public List<string> required = new List<string>(), excluded = new List<string>();
        public List<KeyValuePair<string, string>> requiredKeyValues = new List<KeyValuePair<string, string>>();
        public string searchText;
        public bool returnKeyValueTags, answered;
        public uint total;
        public List<SteamUGCDetails_t> results = new List<SteamUGCDetails_t>();
        public List<WorkshopItem> items = new List<WorkshopItem>();
    }

    internal static class SteamSession
    {
        public const int ResultsPerPage = 50;

        public static bool signedIn, statsReceived;
        public static AppId_t appID;
        public static CSteamID user;
        public static string personaName;

        public static readonly Dictionary<ulong, string> personas = new Dictionary<ulong, string>();
        public static readonly Dictionary<string, int> intStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, float> floatStats = new Dictionary<string, float>();
        public static readonly HashSet<string> achievements = new HashSet<string>();
        public static readonly Dictionary<ulong, List<LeaderboardRow>> leaderboards = new Dictionary<ulong, List<LeaderboardRow>>();
        public static readonly Dictionary<string, ulong> leaderboardNames = new Dictionary<string, ulong>();
        public static readonly Dictionary<ulong, List<KeyValuePair<LeaderboardEntry_t, int[]>>> downloadedEntries = new Dictionary<ulong, List<KeyValuePair<LeaderboardEntry_t, int[]>>>();
        public static readonly List<WorkshopItem> workshop = new List<WorkshopItem>();
        public static readonly Dictionary<ulong, ItemUpdate> updates = new Dictionary<ulong, ItemUpdate>();
        public static readonly Dictionary<ulong, WorkshopQuery> queries = new Dictionary<ulong, WorkshopQuery>();

        private sealed class Pending
        {
            public ulong call;
            public object result;
            public Action apply;
            public int frame;
        }

        private static readonly List<ISteamListener> s_listeners = new List<ISteamListener>();
        private static readonly List<Pending> s_pending = new List<Pending>();
        private static readonly HashSet<ulong> s_completed = new HashSet<ulong>();
        private static ulong s_lastHandle;
        /// <summary>
        /// Item IDs are counted up in this process from 100000001, and a reset of the loop does not
        /// restart the count. The real workshop gets its IDs from the Steam servers.
        /// </summary>
        private static ulong s_lastItem = 100000000;

        static SteamSession()
        {
            EngineLoop.FrameStarting += RunCallbacks;
            EngineLoop.Resetting += SignOut;
        }

        public static string WorkshopFolder { get { return Path.Combine(Application.persistentDataPath, "Workshop"); } }

        public static void SignIn(uint app, ulong steamID, string name)
        {
            signedIn = true;
            appID = new AppId_t(app);
            user = new CSteamID(steamID);
            personaName = name;
        }

        // A new run of the loop is a new process: nobody is signed in and the client holds nothing.
        private static void SignOut()
        {
            signedIn = statsReceived = false;
            appID = AppId_t.Invalid;
            user = CSteamID.Nil;
            personaName = null;
            // A reset empties every table as well as the listeners and the queued answers, as if
            // the client process had been restarted.
            foreach (System.Collections.IDictionary d in new System.Collections.IDictionary[] { personas, intStats, floatStats, leaderboards, leaderboardNames, downloadedEntries, updates, queries }) d.Clear();
            achievements.Clear();
            workshop.Clear();
            s_listeners.Clear();
            s_pending.Clear();
            s_completed.Clear();
        }

        public static void Listen(ISteamListener listener) { s_listeners.Add(listener); }

        public static ulong NewHandle() { return ++s_lastHandle; }

        public static PublishedFileId_t NewItemID() { return new PublishedFileId_t(++s_lastItem); }

        // Queues an answer for the next frame: apply runs first, then the result goes to the listeners.
        public static SteamAPICall_t Answer(object result, Action apply = null, bool callback = false)
        {
            ulong call = callback ? 0 : NewHandle();
            // Answers wait for a later frame and are delivered when the engine loop starts that
            // frame. The real client delivers them whenever SteamAPI.RunCallbacks is pumped after
            // the Steam servers reply, so there is no fixed one-frame delay there.
            s_pending.Add(new Pending { call = call, result = result, apply = apply, frame = Time.frameCount });
            return new SteamAPICall_t(call);
        }

        public static bool IsCompleted(SteamAPICall_t call) { return s_completed.Contains(call.m_SteamAPICall); }

        private static void RunCallbacks()
        {
            List<Pending> due = s_pending.FindAll(a => a.frame < Time.frameCount);
            s_pending.RemoveAll(a => a.frame < Time.frameCount);
            foreach (Pending a in due)
            {
                if (a.apply != null) a.apply();
                if (a.call != 0) s_completed.Add(a.call);
                if (a.result == null) continue;
                foreach (ISteamListener l in s_listeners.ToArray())
                {
                    try { l.Deliver(a.call, a.result); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        public static List<LeaderboardRow> Board(SteamLeaderboard_t board)
        {
            List<LeaderboardRow> rows;
            if (!leaderboards.TryGetValue(board.m_SteamLeaderboard, out rows)) leaderboards[board.m_SteamLeaderboard] = rows = new List<LeaderboardRow>();
            return rows;
        }

        // 1-based global rank of the user on the board, 0 without an entry.
        public static int RankOf(List<LeaderboardRow> rows, CSteamID who)
        {
            return rows.FindIndex(r => r.user == who) + 1;
        }

        public static WorkshopItem Item(PublishedFileId_t id)
        {
            return workshop.Find(i => i.id == id);
        }

        // Published, and public or the user's own.
        public static bool Visible(WorkshopItem item)
        {
            return item != null && item.updated != 0 && (item.visibility == ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic || item.owner == user.m_SteamID);
        }

        // What an upload does: the content (a folder, or a single file) replaces the item's folder, the preview is
        // kept beside it, and the details are written.
        public static EResult Commit(ItemUpdate u)
        {
            WorkshopItem item = u.item;
            if (u.content != null && !Directory.Exists(u.content) && !File.Exists(u.content)) return EResult.k_EResultFileNotFound;
            if (u.preview != null && !File.Exists(u.preview)) return EResult.k_EResultFileNotFound;
            // Nothing is uploaded here: the content is copied into a folder under
            // Application.persistentDataPath, and the commit finishes in a single step. Real
            // Steamworks sends the content to the Steam Workshop and reports upload progress while
            // it does.
            if (u.content != null)
            {
                if (Directory.Exists(item.Folder)) Directory.Delete(item.Folder, true);
                Directory.CreateDirectory(item.Folder);
                if (File.Exists(u.content)) File.Copy(u.content, Path.Combine(item.Folder, Path.GetFileName(u.content)));
                else foreach (string file in Directory.GetFiles(u.content, "*", SearchOption.AllDirectories))
                {
                    string dest = Path.Combine(item.Folder, Path.GetRelativePath(u.content, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(file, dest);
                }
            }
            if (u.preview != null)
            {
                item.preview = item.Folder + ".preview" + Path.GetExtension(u.preview);
                File.Copy(u.preview, item.preview, true);
            }
            if (u.title != null) item.title = u.title;
            if (u.description != null) item.description = u.description;
            if (u.visibility != null) item.visibility = u.visibility.Value;
            if (u.tags != null) item.tags = u.tags;
            item.keyValueTags.RemoveAll(kv => u.removedKeys.Contains(kv.Key));
            item.keyValueTags.AddRange(u.addedKeyValues);
            item.updated = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return EResult.k_EResultOK;
        }

        public static SteamUGCDetails_t Details(WorkshopItem item, PublishedFileId_t id)
        {
            if (!Visible(item)) return new SteamUGCDetails_t { m_nPublishedFileId = id, m_eResult = EResult.k_EResultFileNotFound, m_rgchTitle = string.Empty, m_rgchDescription = string.Empty, m_rgchTags = string.Empty };
            return new SteamUGCDetails_t
            {
                m_nPublishedFileId = item.id,
                m_eResult = EResult.k_EResultOK,
                m_rgchTitle = item.title,
                m_rgchDescription = item.description,
                m_ulSteamIDOwner = item.owner,
                m_rtimeUpdated = item.updated,
                m_eVisibility = item.visibility,
                m_rgchTags = string.Join(",", item.tags),
                m_flScore = item.vote == true ? 1f : 0f
            };
        }

        // The items a query matches, in its order: by vote, then oldest first; one page of them.
        public static void Run(WorkshopQuery q)
        {
            List<WorkshopItem> found = new List<WorkshopItem>();
            if (q.ids != null)
            {
                foreach (PublishedFileId_t id in q.ids)
                {
                    WorkshopItem item = Item(id);
                    q.items.Add(item);
                    q.results.Add(Details(item, id));
                }
                q.total = (uint)q.ids.Length;
            }
            else
            {
                string text = q.searchText == null ? null : q.searchText.ToLowerInvariant();
                foreach (WorkshopItem item in workshop)
                {
                    if (!Visible(item)) continue;
                    if (!q.required.TrueForAll(item.tags.Contains) || q.excluded.Exists(item.tags.Contains)) continue;
                    if (!q.requiredKeyValues.TrueForAll(item.keyValueTags.Contains)) continue;
                    // Search text is matched only as a lowercased substring of the title or the
                    // description.
                    if (text != null && !item.title.ToLowerInvariant().Contains(text) && !item.description.ToLowerInvariant().Contains(text)) continue;
                    found.Add(item);
                }
                List<WorkshopItem> ordered = found.OrderByDescending(i => i.vote == true).ToList();
                int first = (int)Math.Max(1, q.page) - 1;
                for (int i = first * ResultsPerPage; i < ordered.Count && i < (first + 1) * ResultsPerPage; i++)
                {
                    q.items.Add(ordered[i]);
                    q.results.Add(Details(ordered[i], ordered[i].id));
                }
                q.total = (uint)found.Count;
            }
        }
    }
}
