// Stand-in for Unity's audio and video (AudioClip, AudioSource, UnityEngine.Audio.AudioMixer,
// UnityEngine.Video.VideoPlayer). A stand-in, not the engine: nothing is heard or shown; sources hold their
// values and count their clip's length down while "playing"; a video has no frames, so it ends at once.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed partial class AudioClip : Object
	{
		// No sound data is loaded, so every clip is empty.
		public float length { get { return 0f; } }
	}

	public sealed partial class AudioSource : Behaviour
	{
		private bool playing;
		private float delay;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public float maxDistance { get; set; } = 500f;
		public float time { get; set; }
		public bool isPlaying { get { return playing && delay <= 0f; } }

		public void Play() { playing = true; delay = 0f; time = 0f; }
		public void PlayDelayed(float delay) { playing = true; this.delay = delay; time = 0f; }
		public void Stop() { playing = false; delay = 0f; time = 0f; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		internal override void EngineUpdate()
		{
			if (!playing) return;
			if (delay > 0f) { delay -= Time.deltaTime; return; }
			time += Time.deltaTime * Math.Abs(pitch);
			float len = clip != null ? clip.length : 0f;
			if (time >= len)
			{
				if (loop && len > 0f) time %= len;
				else if (!loop) { playing = false; time = 0f; }
			}
		}
	}
}

namespace UnityEngine.Audio
{
	public partial class AudioMixer : Object
	{
		private readonly Dictionary<string, float> values = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) { values[name] = value; return true; }
	}
}

namespace UnityEngine.Video
{
	public enum VideoSource { VideoClip = 0, Url = 1 }
	public enum VideoRenderMode { RenderTexture = 2 }
	public enum VideoAudioOutputMode { AudioSource = 1 }

	public sealed partial class VideoClip : Object
	{
		public string originalPath { get; set; }
	}

	public sealed partial class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);

		public event EventHandler prepareCompleted;
		public event ErrorEventHandler errorReceived;

		private bool preparing;

		public VideoSource source { get; set; }
		public string url { get; set; }
		public VideoClip clip { get; set; }
		public bool isLooping { get; set; }
		public VideoRenderMode renderMode { get; set; }
		public RenderTexture targetTexture { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; }
		public ushort controlledAudioTrackCount { get; set; }
		public ushort audioTrackCount { get { return 0; } }
		public long frame { get; set; } = -1;
		public ulong frameCount { get { return 0; } }
		private bool isPlaying;

		// Preparing finishes on the next frame: an external file that is missing raises errorReceived,
		// anything else raises prepareCompleted. The prepared video has no frames.
		public void Prepare() { preparing = true; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; preparing = false; frame = -1; }
		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
		public void EnableAudioTrack(ushort trackIndex, bool enabled) { }

		internal override void EngineUpdate()
		{
			if (isPlaying && (long)frameCount <= frame) isPlaying = false;
			if (!preparing) return;
			preparing = false;
			if (source == VideoSource.Url && (string.IsNullOrEmpty(url) || !File.Exists(url)))
			{
				if (errorReceived != null) errorReceived(this, "Cannot read file " + url);
				return;
			}
			if (source == VideoSource.VideoClip && clip == null)
			{
				if (errorReceived != null) errorReceived(this, "No video clip set");
				return;
			}
			if (prepareCompleted != null) prepareCompleted(this);
		}
	}
}
