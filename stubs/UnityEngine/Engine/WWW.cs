// Stand-in for Unity's WWW download. A stand-in, not the engine: there is no network here, so every request is
// finished at once with an error and no data. As in Unity, it can be yielded from a coroutine.
using System;
using System.Collections;

namespace UnityEngine
{
	public partial class WWW : IEnumerator
	{
		public WWW(string url)
		{
			this.url = url;
			error = string.IsNullOrEmpty(url) ? "Malformed URL" : "Cannot connect to destination host";
		}

		public string url { get; private set; }
		public string error { get; private set; }

		// There is no downloaded picture, so the texture is left as it is.
		public void LoadImageIntoTexture(Texture2D texture) { }

		object IEnumerator.Current { get { return null; } }
		bool IEnumerator.MoveNext() { return false; }
		void IEnumerator.Reset() { }
	}
}
