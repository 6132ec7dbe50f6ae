// Stand-in for UnityEngine.SceneManagement: a stand-in over the scenes that the start registers, each a build
// action in place of scene data. Loading takes effect at the start of the next frame, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public partial struct Scene
	{
		internal int m_index;
		public int buildIndex { get { return m_index; } }
		public string name { get { return SceneManager.NameOf(m_index); } }
	}

	public static partial class SceneManager
	{
		private static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
		internal static int s_activeIndex = -1;
		private static int s_pendingIndex = -1;
		private static readonly List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();

		public static void RegisterScene(string name, Action build)
		{
			for (int i = 0; i < s_scenes.Count; i++)
				if (s_scenes[i].Key == name) { s_scenes[i] = new KeyValuePair<string, Action>(name, build); return; }
			s_scenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static string NameOf(int index) { return index >= 0 && index < s_scenes.Count ? s_scenes[index].Key : ""; }

		private static int IndexOf(string name)
		{
			for (int i = 0; i < s_scenes.Count; i++) if (s_scenes[i].Key == name) return i;
			return -1;
		}

		public static Scene GetActiveScene() { Scene s = new Scene(); s.m_index = s_activeIndex; return s; }

		public static void LoadScene(string sceneName)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings."); return; }
			LoadScene(i);
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_scenes.Count) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings."); return; }
			s_pendingIndex = sceneBuildIndex;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			int i = IndexOf(sceneName);
			if (i < 0) { Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings."); return null; }
			return LoadSceneAsync(i);
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_scenes.Count) { Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings."); return null; }
			AsyncOperation op = new AsyncOperation();
			// Progress jumps straight to 0.9 with nothing loaded, where Unity raises it as loading
			// proceeds; either way it stays there until the scene activates.
			op.m_progress = 0.9f;
			s_pendingIndex = sceneBuildIndex;
			s_pendingOps.Add(op);
			return op;
		}

		internal static void ProcessPending()
		{
			if (s_pendingIndex < 0) return;
			foreach (AsyncOperation op in s_pendingOps) if (!op.allowSceneActivation) return;
			int index = s_pendingIndex;
			s_pendingIndex = -1;
			List<AsyncOperation> ops = new List<AsyncOperation>(s_pendingOps);
			s_pendingOps.Clear();
			EngineLoop.DestroySceneObjects();
			s_activeIndex = index;
			Time.LevelLoaded();
			EngineLoop.HoldWake();
			try { s_scenes[index].Value?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { EngineLoop.ReleaseWake(); }
			foreach (AsyncOperation op in ops) op.Complete();
			EngineLoop.SendToAll("OnLevelWasLoaded", index);
		}

		internal static void ResetState()
		{
			s_activeIndex = -1;
			s_pendingIndex = -1;
			s_pendingOps.Clear();
		}
	}
}
