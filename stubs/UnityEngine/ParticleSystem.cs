// Stand-in for the engine's UnityEngine.ParticleSystem: settings held, and play/pause/stop state whose time
// follows Time.time; no particle is simulated or drawn.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool m_Started;
		bool m_Playing;
		bool m_Paused;
		// Time.time at which the system's time 0 lay; a paused or stopped system keeps its time in m_Time
		float m_StartStamp;
		float m_Time;
		float m_StopStamp = float.NegativeInfinity;
		float m_PlaybackSpeed = 1f;

		/// <summary>
		/// Unlike the engine's ParticleSystem.duration, which is read-only, this stub lets tests
		/// set duration as well as the other settings.
		/// </summary>
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public bool playOnAwake { get; set; } = true;
		public float startDelay { get; set; }
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;

		// a system set to play on awake is playing from the first time it is looked at on an active object
		void AutoStart()
		{
			if (m_Started)
				return;
			if (playOnAwake && gameObject != null && gameObject.activeInHierarchy)
			{
				m_Started = true;
				m_Playing = true;
				m_Paused = false;
				m_StartStamp = Time.time;
				m_Time = 0f;
			}
		}

		// a non-looping system ends when its duration and its last particles' life have passed
		void Refresh()
		{
			AutoStart();
			if (!m_Playing || m_Paused || loop)
				return;
			if (RawTime() >= startDelay + duration)
			{
				m_Playing = false;
				m_Time = duration;
				m_StopStamp = m_StartStamp + (startDelay + duration) / (m_PlaybackSpeed > 0f ? m_PlaybackSpeed : 1f);
			}
		}

		float RawTime()
		{
			return (Time.time - m_StartStamp) * m_PlaybackSpeed;
		}

		public float playbackSpeed
		{
			get { return m_PlaybackSpeed; }
			set
			{
				Refresh();
				if (m_Playing && !m_Paused)
				{
					float t = RawTime();
					m_PlaybackSpeed = value;
					m_StartStamp = value != 0f ? Time.time - t / value : Time.time;
					if (value == 0f)
					{
						m_Paused = true;
						m_Time = t;
					}
				}
				else
				{
					m_PlaybackSpeed = value;
				}
			}
		}

		public float time
		{
			get
			{
				Refresh();
				if (m_Playing && !m_Paused)
				{
					float t = RawTime() - startDelay;
					if (t < 0f)
						return 0f;
					return loop && duration > 0f ? t % duration : Mathf.Min(t, duration);
				}
				return m_Time;
			}
			set
			{
				Refresh();
				if (m_Playing && !m_Paused && m_PlaybackSpeed != 0f)
					m_StartStamp = Time.time - (value + startDelay) / m_PlaybackSpeed;
				else
					m_Time = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return m_Playing && !m_Paused;
			}
		}

		public bool isPaused
		{
			get
			{
				Refresh();
				return m_Playing && m_Paused;
			}
		}

		public bool isStopped
		{
			get
			{
				Refresh();
				return !m_Playing;
			}
		}

		/// <summary>
		/// The engine asks whether any particle still lives; this stub counts none, so it calls a
		/// stopped system alive for startLifetime (scaled by playbackSpeed) after its stop.
		/// </summary>
		bool IsAliveSelf()
		{
			Refresh();
			if (m_Playing)
				return true;
			// particles already out live on after a stop
			return Time.time < m_StopStamp + startLifetime / (m_PlaybackSpeed > 0f ? m_PlaybackSpeed : 1f);
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			if (withChildren && gameObject != null)
				return gameObject.GetComponentsInChildren<ParticleSystem>(true);
			return new ParticleSystem[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.PlaySelf();
		}

		void PlaySelf()
		{
			AutoStart();
			m_Started = true;
			if (m_Playing && m_Paused)
			{
				m_Paused = false;
				m_StartStamp = m_PlaybackSpeed != 0f ? Time.time - (m_Time + startDelay) / m_PlaybackSpeed : Time.time;
				return;
			}
			if (m_Playing)
				return;
			m_Playing = true;
			m_Paused = false;
			m_StartStamp = Time.time;
			m_Time = 0f;
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.StopSelf();
		}

		void StopSelf()
		{
			AutoStart();
			m_Started = true;
			if (m_Playing)
				m_StopStamp = Time.time;
			m_Playing = false;
			m_Paused = false;
			m_Time = 0f;
		}

		public void Pause() { Pause(true); }

		public void Pause(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.PauseSelf();
		}

		void PauseSelf()
		{
			Refresh();
			m_Started = true;
			if (!m_Playing)
			{
				// pausing a stopped system leaves it paused at its start
				m_Playing = true;
				m_Time = 0f;
			}
			else if (!m_Paused)
				m_Time = time;
			m_Paused = true;
		}

		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
				ps.m_StopStamp = float.NegativeInfinity;
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps.IsAliveSelf())
					return true;
			}
			return false;
		}

		public void Simulate(float t) { Simulate(t, true, true); }
		public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }

		// fast-forwards by t seconds and leaves the system paused there
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				float from = restart ? 0f : ps.time;
				ps.m_Started = true;
				ps.m_Playing = true;
				ps.m_Paused = true;
				float d = from + t;
				ps.m_Time = ps.loop && ps.duration > 0f ? d % ps.duration : Mathf.Min(d, ps.duration);
			}
		}
	}
}
