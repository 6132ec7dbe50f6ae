// Stand-in for Photon's ExitGames.Client.Photon types (Hashtable, traffic stats); a plain stand-in, no network.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; return TryGetValue(key, out value) ? value : null; }
			set { base[key] = value; }
		}
	}

	public class TrafficStatsGameLevel
	{
		public int TotalMessageCount { get { return 0; } }
	}
}
