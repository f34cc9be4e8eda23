// Stand-in for the engine's AudioSource, AudioClip and AudioListener: they hold their values and a source
// "plays" for its clip's length by the real clock; no sound is made.
using System;

namespace UnityEngine
{
	public enum AudioVelocityUpdateMode
	{
		Auto = 0,
		Fixed = 1,
		Dynamic = 2,
	}

	public sealed class AudioClip : Object
	{
		internal int m_Samples;
		internal int m_Channels = 2;
		internal int m_Frequency = 44100;

		internal AudioClip()
		{
			m_Name = string.Empty;
		}

		/// <summary>
		/// stream is ignored here, while Unity streams the clip's data through callbacks.
		/// </summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.m_Name = name;
			c.m_Samples = lengthSamples;
			c.m_Channels = channels;
			c.m_Frequency = frequency;
			return c;
		}

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
		public int samples { get { return m_Samples; } }
		public int channels { get { return m_Channels; } }
		public int frequency { get { return m_Frequency; } }
	}

	public sealed class AudioSettings
	{
		// the mixer's rate; nothing is mixed, so a new rate is simply kept
		public static int outputSampleRate { get; set; } = 44100;
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
		public AudioVelocityUpdateMode velocityUpdateMode { get; set; } = AudioVelocityUpdateMode.Auto;
	}

	public sealed class AudioSource : Behaviour
	{
		// playing: the clock time the clip's position 0 lines up with; a paused source keeps its position
		bool m_Playing;
		bool m_Paused;
		float m_StartClock;
		float m_PausedPosition;
		float m_OneShotEnd;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public bool bypassEffects { get; set; }
		public float panStereo { get; set; }
		[Obsolete("AudioSource.pan has been deprecated. Use AudioSource.panStereo instead.")]
		public float pan
		{
			get { return panStereo; }
			set { panStereo = value; }
		}

		float m_Pitch = 1f;

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				float pos = time;
				m_Pitch = value;
				if (m_Playing && !m_Paused)
					SetPosition(pos);
			}
		}

		static float Clock { get { return Time.realtimeSinceStartup; } }

		float ClipLength { get { return clip != null ? clip.length : 0f; } }

		void SetPosition(float position)
		{
			if (m_Playing && !m_Paused)
				m_StartClock = Clock - (m_Pitch != 0f ? position / Math.Abs(m_Pitch) : 0f);
			else
				m_PausedPosition = position;
		}

		// a clip that is not looping stops at its end
		void Refresh()
		{
			if (!m_Playing || m_Paused || loop)
				return;
			if (RawPosition() >= ClipLength)
			{
				m_Playing = false;
				m_PausedPosition = 0f;
			}
		}

		float RawPosition()
		{
			return (Clock - m_StartClock) * Math.Abs(m_Pitch);
		}

		public float time
		{
			get
			{
				Refresh();
				if (!m_Playing)
					return 0f;
				if (m_Paused)
					return m_PausedPosition;
				float pos = RawPosition();
				float len = ClipLength;
				if (pos < 0f)
					return 0f;
				if (loop && len > 0f)
					pos %= len;
				return pos;
			}
			set
			{
				float len = ClipLength;
				float pos = Mathf.Clamp(value, 0f, len);
				if (m_Playing && !m_Paused)
					SetPosition(pos);
				else
					m_PausedPosition = pos;
			}
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				if (m_Playing && !m_Paused)
					return true;
				return Clock < m_OneShotEnd;
			}
		}

		public void Play()
		{
			Play(0f);
		}

		void Play(float delay)
		{
			if (clip == null)
				return;
			float from = m_Paused ? m_PausedPosition : (m_Playing ? 0f : m_PausedPosition);
			m_Playing = true;
			m_Paused = false;
			m_StartClock = Clock + delay - (m_Pitch != 0f ? from / Math.Abs(m_Pitch) : 0f);
			m_PausedPosition = 0f;
		}

		public void PlayDelayed(float delay)
		{
			Play(Mathf.Max(0f, delay));
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null)
				return;
			// volumeScale is ignored, and a one-shot only keeps isPlaying true until the clip's
			// length, scaled by pitch, has passed. Unity mixes the clip in at the source's volume
			// times volumeScale.
			float end = Clock + (m_Pitch != 0f ? clip.length / Math.Abs(m_Pitch) : 0f);
			if (end > m_OneShotEnd)
				m_OneShotEnd = end;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_PausedPosition = 0f;
			m_OneShotEnd = 0f;
		}

		public void Pause()
		{
			if (!isPlaying || !m_Playing)
				return;
			m_PausedPosition = time;
			m_Paused = true;
		}

		public void UnPause()
		{
			if (!m_Paused)
				return;
			m_Paused = false;
			SetPosition(m_PausedPosition);
		}
	}
}
