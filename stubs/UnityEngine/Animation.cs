// Stand-in for the engine's legacy Animation, AnimationState and AnimationClip: clips and states hold their
// values; a playing state's time follows Time.time, and a non-looping clip stops once its length has passed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4,
	}

	public enum QueueMode
	{
		CompleteOthers = 0,
		PlayNow = 2,
	}

	public enum AnimationBlendMode
	{
		Blend = 0,
		Additive = 1,
	}

	public sealed class AnimationClip : Object
	{
		internal float m_Length;

		public AnimationClip()
		{
			m_Name = string.Empty;
		}

		public float length { get { return m_Length; } }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;
		public bool legacy { get; set; } = true;
	}

	public sealed class AnimationState
	{
		internal Animation m_Animation;
		AnimationClip m_Clip;
		string m_Name;
		bool m_Enabled;
		float m_BaseTime;
		float m_Stamp;
		float m_Speed = 1f;
		WrapMode m_WrapMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			m_Animation = owner;
			m_Clip = clip;
			m_Name = name;
			m_WrapMode = clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode;
		}

		public string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }
		public float weight { get; set; }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		bool Loops
		{
			get { return m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong || m_WrapMode == WrapMode.ClampForever; }
		}

		// time since the stamp; a stamp in the future (a queued clip) has not started yet
		float Elapsed
		{
			get
			{
				float e = Time.time - m_Stamp;
				return e > 0f ? e : 0f;
			}
		}

		// a non-looping clip that ran past its end stops and rewinds, as in the engine
		internal void Refresh()
		{
			if (!m_Enabled || Loops || m_Speed == 0f)
				return;
			float t = m_BaseTime + Elapsed * m_Speed;
			if ((m_Speed > 0f && t >= length) || (m_Speed < 0f && t <= 0f))
			{
				m_Enabled = false;
				m_BaseTime = 0f;
				m_Stamp = Time.time;
			}
		}

		public bool enabled
		{
			get
			{
				Refresh();
				return m_Enabled;
			}
			set
			{
				Refresh();
				if (m_Enabled == value)
					return;
				if (value)
				{
					m_Stamp = Time.time;
				}
				else
				{
					m_BaseTime = m_BaseTime + Elapsed * m_Speed;
					m_Stamp = Time.time;
				}
				m_Enabled = value;
			}
		}

		// started and not yet at its end
		internal bool IsRunning
		{
			get
			{
				Refresh();
				return m_Enabled && Time.time >= m_Stamp;
			}
		}

		public float time
		{
			get
			{
				Refresh();
				return m_Enabled ? m_BaseTime + Elapsed * m_Speed : m_BaseTime;
			}
			set
			{
				m_BaseTime = value;
				m_Stamp = Time.time;
			}
		}

		public float normalizedTime
		{
			get
			{
				float l = length;
				return l > 0f ? time / l : 0f;
			}
			set { time = value * length; }
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Refresh();
				if (m_Enabled)
				{
					m_BaseTime = m_BaseTime + Elapsed * m_Speed;
					m_Stamp = Mathf.Max(m_Stamp, Time.time);
				}
				m_Speed = value;
			}
		}

		// seconds left until a non-looping clip ends (a looping one: until the end of its current pass)
		internal float Remaining
		{
			get
			{
				if (!enabled || m_Speed <= 0f)
					return 0f;
				float l = length;
				float t = time;
				float wait = m_Stamp > Time.time ? m_Stamp - Time.time : 0f;
				if (Loops && l > 0f)
					return wait + (l - (t % l)) / m_Speed;
				return wait + Mathf.Max(0f, l - t) / m_Speed;
			}
		}

		internal void Start(float delay)
		{
			if (!enabled)
				m_BaseTime = 0f;
			else
				m_BaseTime = time;
			m_Stamp = Time.time + delay;
			m_Enabled = true;
			weight = 1f;
		}

		internal void Halt()
		{
			m_Enabled = false;
			m_BaseTime = 0f;
			m_Stamp = Time.time;
			weight = 0f;
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		// what is set up before play (serialised with the component)
		List<AnimationClip> m_Clips = new List<AnimationClip>();
		List<string> m_ClipNames = new List<string>();
		AnimationClip m_DefaultClip;
		WrapMode m_WrapMode = WrapMode.Default;
		// the clips a prefab lists, taken into the clip list on first use
		[SerializeField] AnimationClip[] m_Animations;
		// states made from the clips for this instance (a copy made by Instantiate makes its own)
		List<AnimationState> m_States;
		int m_StatesOwner;
		bool m_AutoPlayed;

		public bool playAutomatically { get; set; } = true;
		public Bounds localBounds { get; set; }

		public AnimationClip clip
		{
			get { return m_DefaultClip; }
			set
			{
				m_DefaultClip = value;
				if (value != null && GetClip(value.name) == null)
					AddClip(value, value.name);
			}
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState s in States())
					s.wrapMode = value;
			}
		}

		void TakeSerializedClips()
		{
			if (m_Animations == null)
				return;
			AnimationClip[] clips = m_Animations;
			m_Animations = null;
			foreach (AnimationClip c in clips)
			{
				if (c != null && !m_ClipNames.Contains(c.name))
				{
					m_Clips.Add(c);
					m_ClipNames.Add(c.name);
				}
			}
		}

		List<AnimationState> States()
		{
			TakeSerializedClips();
			if (m_States == null || m_StatesOwner != GetInstanceID())
			{
				m_StatesOwner = GetInstanceID();
				m_States = new List<AnimationState>();
				for (int i = 0; i < m_Clips.Count; i++)
					m_States.Add(new AnimationState(this, m_Clips[i], m_ClipNames[i]));
				m_AutoPlayed = false;
			}
			// the engine starts the default clip when the object comes alive
			if (!m_AutoPlayed && playAutomatically && m_DefaultClip != null && enabled && gameObject != null && gameObject.activeInHierarchy)
			{
				m_AutoPlayed = true;
				AnimationState s = Find(m_DefaultClip.name);
				if (s != null)
					s.Start(0f);
			}
			return m_States;
		}

		AnimationState Find(string name)
		{
			foreach (AnimationState s in m_States)
			{
				if (s.name == name)
					return s;
			}
			return null;
		}

		public AnimationState this[string name]
		{
			get
			{
				States();
				return Find(name);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States()).GetEnumerator();
		}

		// ---- clips ----

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
				throw new NullReferenceException();
			List<AnimationState> states = States();
			int i = m_ClipNames.IndexOf(newName);
			if (i >= 0)
			{
				m_Clips[i] = clip;
				for (int k = 0; k < states.Count; k++)
				{
					if (states[k].name == newName)
						states[k] = new AnimationState(this, clip, newName);
				}
				return;
			}
			m_Clips.Add(clip);
			m_ClipNames.Add(newName);
			states.Add(new AnimationState(this, clip, newName));
		}

		public AnimationClip GetClip(string name)
		{
			TakeSerializedClips();
			int i = m_ClipNames.IndexOf(name);
			return i >= 0 ? m_Clips[i] : null;
		}

		public int GetClipCount()
		{
			TakeSerializedClips();
			return m_Clips.Count;
		}

		// ---- playing ----

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States())
				{
					if (s.enabled)
						return true;
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			// a queued clip counts once it has started
			AnimationState s = this[name];
			return s != null && s.IsRunning;
		}

		void StopOthers(AnimationState keep, PlayMode mode)
		{
			foreach (AnimationState s in States())
			{
				if (s != keep && (mode == PlayMode.StopAll || s.layer == keep.layer))
					s.Halt();
			}
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (m_DefaultClip == null)
				return false;
			return Play(m_DefaultClip.name, mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// a clip already playing goes on from where it is; a stopped one starts from the beginning
		public bool Play(string animation, PlayMode mode)
		{
			if (!enabled)
				return false;
			AnimationState s = this[animation];
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
				return false;
			}
			StopOthers(s, mode);
			s.Start(0f);
			return true;
		}

		// fading is not simulated: the clip plays at full weight at once
		public void CrossFade(string animation) { CrossFade(animation, 0.3f, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }
		public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

		public AnimationState PlayQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState PlayQueued(string animation, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }

		// CompleteOthers: the clip starts when the clips now playing have ended
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode)
		{
			// This stub reuses the named state itself, halting and restarting it from zero if it
			// was playing. The engine instead plays and returns a queued copy of the state, and
			// leaves the original state as it was.
			AnimationState s = this[animation];
			if (s == null)
				return null;
			if (queue == QueueMode.PlayNow)
			{
				Play(animation, mode);
				return s;
			}
			float delay = 0f;
			foreach (AnimationState o in States())
			{
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer))
					delay = Mathf.Max(delay, o.Remaining);
			}
			if (s.enabled)
				s.Halt();
			s.Start(delay);
			return s;
		}

		public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		/// <summary>
		/// fadeLength is ignored here, as in CrossFade, whereas the engine fades the queued clip in
		/// over that many seconds.
		/// </summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength) { return PlayQueued(animation, QueueMode.CompleteOthers, PlayMode.StopSameLayer); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue) { return PlayQueued(animation, queue, PlayMode.StopSameLayer); }
		public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode) { return PlayQueued(animation, queue, mode); }

		public void Stop()
		{
			foreach (AnimationState s in States())
				s.Halt();
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
				s.Halt();
		}

		public void Rewind()
		{
			foreach (AnimationState s in States())
				s.time = 0f;
		}

		public void Rewind(string name)
		{
			AnimationState s = this[name];
			if (s != null)
				s.time = 0f;
		}

		// nothing is posed headless
		public void Sample()
		{
		}
	}
}
