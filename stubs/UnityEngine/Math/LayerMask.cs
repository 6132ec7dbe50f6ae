// Stand-in for UnityEngine.LayerMask: a stand-in. Layer names are project settings that do not exist here,
// so Unity's built-in names keep their indices and any other name gets the next free index from 8 on first use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		private int m_Mask;

		private static readonly object sync = new object();
		private static readonly string[] names = BuiltInNames();

		private static string[] BuiltInNames()
		{
			string[] n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			return n;
		}

		public int value { get { return m_Mask; } set { m_Mask = value; } }


		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (sync)
			{
				for (int i = 0; i < 32; i++) if (names[i] == layerName) return i;
				for (int i = 8; i < 32; i++)
				{
					if (names[i] == null) { names[i] = layerName; return i; }
				}
				return -1;
			}
		}

	}
}
