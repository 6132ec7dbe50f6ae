// Start: the lobby's and the room screen's scene data that the code reads beyond what Builder wires: the room list
// and chat room list templates, each the hidden first child of its own list, the room list row's three state icons,
// and one difficulty colour per map difficulty on the room screen.
using System;
using UnityEngine;

namespace Start
{
	public static class Lobby
	{
		public static void Build(GUIManager manager)
		{
			LobbyUI lobby = manager.lobby;
			List("ServerList", lobby.serverListPrefab, lobby.transform);
			List("ChatRoomList", lobby.chatRoomPrefab, lobby.transform);
			// Icon 0: joinable, 1: running with late join, 2: running without.
			lobby.serverListPrefab.stateIcons = Builder.Placeholders<Sprite>(3, "roomState");

			manager.room.difficultyColors = new Color[Enum.GetValues(typeof(MapDifficulty)).Length];
		}

		private static void List(string name, Component template, Transform screen)
		{
			GameObject list = new GameObject(name, typeof(RectTransform));
			list.transform.SetParent(screen, false);
			template.transform.SetParent(list.transform, false);
			template.gameObject.SetActive(false);
		}
	}
}
