// Stand-in for Unity's animation (Animator, legacy Animation and AnimationState, AnimationClip, AnimationCurve,
// Keyframe). A stand-in, not the engine: nothing is posed; states hold their values and their time runs while
// playing; AnimationCurve.Evaluate is computed for real (Hermite between keys, clamped outside them, as Unity's default).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Animation state is kept without posing anything. Play stops and rewinds every other state.
	/// An update stops a state and sets its time to 0 once that time leaves 0 to length, unless its
	/// wrap mode (its own, else its clip's) is Loop, PingPong or ClampForever.
	/// </summary>
	public enum AnimatorCullingMode { CullUpdateTransforms = 1 }
	public enum AnimationCullingType { AlwaysAnimate = 0 }
	public enum AvatarIKGoal { LeftHand = 2 }
	public enum HumanBodyBones { LeftHand = 17 }

	public partial class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public partial class Animator : Behaviour
	{
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		/// <summary>
		/// This is always zero here, so applied root motion moves nothing; Unity reports the root
		/// motion since the last evaluation.
		/// </summary>
		public Vector3 deltaPosition { get { return Vector3.zero; } }

		// No avatar is loaded, so no bone is mapped (Unity answers null for a bone it can't map).
		public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
	}

	public sealed partial class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
		// The clip's events: a call by name on the animator's object when the clip's time passes the event's time.
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public sealed class AnimationEvent
	{
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float time { get; set; }
	}

	public sealed partial class AnimationState
	{
		internal bool playing;
		public string name { get; internal set; }
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public sealed partial class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationCullingType cullingType { get; set; }

		// The clips come from the model, which is not loaded here: a state named for the first time gets an
		// empty clip of that name.
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (name == null) return null;
				if (!states.TryGetValue(name, out s))
				{
					s = new AnimationState { name = name, clip = new AnimationClip { name = name } };
					states[name] = s;
				}
				return s;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states.Values) if (s.playing) return true;
				return false;
			}
		}

		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			if (target == null) return false;
			foreach (AnimationState s in states.Values) if (s != target) { s.playing = false; s.time = 0f; }
			target.playing = true;
			return true;
		}

		/// <summary>
		/// The fade length is ignored and the clip switches at once, where Unity blends the states
		/// over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }

		public void Stop()
		{
			foreach (AnimationState s in states.Values) { s.playing = false; s.time = 0f; }
		}

		public void Sample() { }

		internal override void EngineUpdate()
		{
			foreach (AnimationState s in states.Values)
			{
				if (!s.playing) continue;
				s.time += Time.deltaTime * s.speed;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip.wrapMode;
				if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) continue;
				if (s.time >= s.length || s.time < 0f) { s.playing = false; s.time = 0f; }
			}
		}
	}

	[Serializable]
	public partial struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public partial class AnimationCurve
	{
		private Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_keys.Clone(); }
			set
			{
				m_keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return m_keys.Length; } }
		public Keyframe this[int index] { get { return m_keys[index]; } }

		public float Evaluate(float time)
		{
			int n = m_keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return m_keys[0].value;
			float start = m_keys[0].time, end = m_keys[n - 1].time;
			if (time <= start) return m_keys[0].value;
			if (time >= end) return m_keys[n - 1].value;
			int i = 1;
			while (m_keys[i].time < time) i++;
			Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
		}
	}
}
