// Stand-in for Unity's TextAsset (a text or binary file under Resources). A stand-in, not the engine: the start
// or a test builds it from its contents with the documented constructors and registers it with Resources.
using System;
using System.Text;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
		public TextAsset(ReadOnlySpan<byte> bytes) { data = bytes.ToArray(); }

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return (byte[])data.Clone(); } }
	}
}
