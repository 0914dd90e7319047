// Stand-in for the Unity engine: audio. Sources keep their settings; a source counts as playing for its clip's length
// (or until stopped when looping); no sound is made.
using System;

namespace UnityEngine
{

	public sealed class AudioClip : Object
	{
		float[] m_data = new float[0];
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
		internal AudioClip() { }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return new AudioClip { m_name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };
		}
		public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_data, offsetSamples * channels, Math.Min(data.Length, Math.Max(0, m_data.Length - offsetSamples * channels))); return true; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public float panLevel = 1f;
		public float pan;
		public float spread;
		public float dopplerLevel = 1f;
		[NonSerialized] bool m_playing, m_paused;
		[NonSerialized] float m_start, m_pausedAt;

		float Elapsed { get { return (m_paused ? m_pausedAt : Time.unscaledTime) - m_start; } }
		public bool isPlaying
		{
			get
			{
				if (!m_playing || m_paused || (object)clip == null) return false;
				return loop || Elapsed < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f);
			}
		}
		public float time
		{
			get { if ((object)clip == null || !m_playing) return 0f; float t = Elapsed * pitch; return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length); }
			set { m_start = Time.unscaledTime - value / Mathf.Max(Mathf.Abs(pitch), 0.01f); }
		}
		public void Play() { m_playing = true; m_paused = false; m_start = Time.unscaledTime; }
		/// <summary>
		/// The delay is ignored and playback starts at once, unlike Unity, which waits that many
		/// samples at 44.1 kHz.
		/// </summary>
		public void Play(ulong delay) { Play(); }
		/// <summary>
		/// Plays nothing and leaves isPlaying and time unchanged; in Unity the clip sounds over the
		/// current one.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { m_playing = false; m_paused = false; }
		public void Pause() { if (m_playing && !m_paused) { m_paused = true; m_pausedAt = Time.unscaledTime; } }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}
