// Stand-in for Unity 4's audio (AudioClip, AudioSource, AudioListener, Microphone); nothing is heard here: sources keep their state and one-shots are printed.
using System;

namespace UnityEngine
{
	/// <summary>A clip of samples (silence until SetData); its length comes from its sample count and frequency.</summary>
	public class AudioClip : Object
	{
		float[] data;
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }
		public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
		}
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			return Create(name, lengthSamples, channels, frequency, stream);
		}

		/// <summary>Writes interleaved samples from sample frame <paramref name="offsetSamples"/>, wrapping at the end of the clip.</summary>
		public void SetData(float[] data, int offsetSamples)
		{
			int total = samples * channels;
			if (total <= 0) return;
			if (this.data == null) this.data = new float[total];
			for (int i = 0; i < data.Length; i++) this.data[(offsetSamples * channels + i) % total] = data[i];
		}
		/// <summary>Reads interleaved samples from sample frame <paramref name="offsetSamples"/>, wrapping at the end of the clip.</summary>
		public void GetData(float[] data, int offsetSamples)
		{
			int total = samples * channels;
			for (int i = 0; i < data.Length; i++) data[i] = this.data == null || total <= 0 ? 0f : this.data[(offsetSamples * channels + i) % total];
		}
	}

	/// <summary>Plays nothing audible: isPlaying lasts for the clip's length (for ever when looping); one-shots are counted and printed as "[Audio] name".</summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] float m_Volume = 1f;
		[SerializeField] bool m_Loop;
		/// <summary>How many one-shots this source has played.</summary>
		public int oneShots;
		AudioClip playing;
		float playEnd, oneShotEnd;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool isPlaying
		{
			get { return isActiveAndEnabled && ((playing != null && (m_Loop || Time.time < playEnd)) || Time.time < oneShotEnd); }
		}

		public void Play()
		{
			if (m_Clip == null || !isActiveAndEnabled) return;
			playing = m_Clip;
			playEnd = Time.time + m_Clip.length;
		}
		public void Stop() { playing = null; oneShotEnd = 0f; }
		public void PlayOneShot(AudioClip clip)
		{
			if (clip == null || !isActiveAndEnabled) return;
			oneShots++;
			oneShotEnd = Math.Max(oneShotEnd, Time.time + clip.length);
			Console.WriteLine("[Audio] " + clip.name);
		}
	}

	public class AudioListener : Behaviour { }

	/// <summary>
	/// The microphone is a device we lack: one stand-in device that records silence, its position
	/// advancing with the real clock at the requested frequency.
	/// </summary>
	public static class Microphone
	{
		static AudioClip recording;
		static bool looping;
		static float startedAt;

		public static string[] devices { get { return new[] { "Stand-in Microphone" }; } }

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			looping = loop;
			startedAt = Time.realtimeSinceStartup;
			return recording;
		}
		public static void End(string deviceName) { recording = null; }
		public static bool IsRecording(string deviceName) { return recording != null && (looping || Elapsed() < recording.samples); }
		/// <summary>The sample frame the recording has reached (wrapping when looping).</summary>
		public static int GetPosition(string deviceName)
		{
			if (recording == null || recording.samples <= 0) return 0;
			long elapsed = Elapsed();
			return (int)(looping ? elapsed % recording.samples : Math.Min(elapsed, recording.samples));
		}
		static long Elapsed() { return (long)((Time.realtimeSinceStartup - startedAt) * (double)recording.frequency); }
	}
}
