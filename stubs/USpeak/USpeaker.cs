// Stand-in for the voice-chat plug-in's speaker component (the plug-in is not available here).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using UnityEngine;
using MoPhoGames.USpeak.Interface;

// Global namespace: src names USpeaker in files that import none of the plug-in's namespaces.
/// <summary>
/// Records from the stand-in microphone while the talk controller says so and hands the frames to the
/// data handler as 16-bit PCM; plays frames received from others on its AudioSource.
/// Frame layout: sample rate (int, little-endian), then the samples (16-bit, little-endian, mono).
/// </summary>
public class USpeaker : MonoBehaviour
{
	public static List<USpeaker> USpeakerList = new List<USpeaker>();
	public static float LocalGain = 1f;
	public static float RemoteGain = 1f;
	static int inputDevice;

	const float SendInterval = 0.1f;

	public SpeakerMode SpeakerMode = SpeakerMode.Remote;
	public BandMode BandwidthMode = BandMode.Narrow;
	public float SpeakerVolume = 1f;
	public float VolumeThreshold = 0.01f;

	ISpeechDataHandler handler;
	IUSpeakTalkController talkController;
	int settingsBand = -1;
	bool sending;
	string device;
	AudioClip recording;
	int readPosition;
	float sendTimer;
	float talkingUntil;

	public bool IsTalking
	{
		get { return SpeakerMode == SpeakerMode.Local ? sending : Time.time < talkingUntil; }
	}

	public static void SetInputDevice(int deviceID)
	{
		inputDevice = deviceID;
	}

	/// <summary>The USpeaker on the GameObject of a component or GameObject.</summary>
	public static USpeaker Get(UnityEngine.Object source)
	{
		if (source is GameObject go)
			return go.GetComponent<USpeaker>();
		if (source is Component c)
			return c.GetComponent<USpeaker>();
		return null;
	}

	static int SampleRate(BandMode band)
	{
		switch (band)
		{
			case BandMode.Wide: return 16000;
			case BandMode.UltraWide: return 32000;
			default: return 8000;
		}
	}

	void Awake()
	{
		handler = GetComponent(typeof(ISpeechDataHandler)) as ISpeechDataHandler;
		talkController = GetComponent(typeof(IUSpeakTalkController)) as IUSpeakTalkController;
	}

	void Start()
	{
		if (!USpeakerList.Contains(this))
			USpeakerList.Add(this);
	}

	void OnDestroy()
	{
		StopRecording();
		USpeakerList.Remove(this);
	}

	/// <summary>Settings received from the owner of this speaker: the band it records with.</summary>
	public void InitializeSettings(int data)
	{
		BandwidthMode = (BandMode)data;
		settingsBand = data;
	}

	void Update()
	{
		if (SpeakerMode != SpeakerMode.Local)
		{
			StopRecording();
			return;
		}

		// Runs after every Start, so the data handler has applied the player's settings first.
		if (handler != null && settingsBand != (int)BandwidthMode)
		{
			settingsBand = (int)BandwidthMode;
			handler.USpeakInitializeSettings(settingsBand);
		}

		// Asked once a frame: a toggling controller flips on each call.
		if (talkController == null || !talkController.ShouldSend())
		{
			StopRecording();
			return;
		}
		int rate = SampleRate(BandwidthMode);
		if (!sending || recording.frequency != rate)
		{
			StopRecording();
			device = inputDevice < Microphone.devices.Length ? Microphone.devices[inputDevice] : null;
			recording = Microphone.Start(device, true, 1, rate);
			readPosition = 0;
			sending = true;
		}
		sendTimer += Time.deltaTime;
		if (sendTimer < SendInterval)
			return;

		// The samples of the game time since the last frame sent (the stand-in microphone hears silence).
		float[] samples = new float[(int)(rate * sendTimer)];
		sendTimer = 0f;
		recording.GetData(samples, readPosition);
		readPosition = (readPosition + samples.Length) % recording.samples;
		if (handler != null)
			handler.USpeakOnSerializeAudio(Encode(samples, rate, LocalGain));
	}

	void StopRecording()
	{
		if (sending)
			Microphone.End(device);
		sending = false;
		sendTimer = 0f;
	}

	static byte[] Encode(float[] samples, int rate, float gain)
	{
		byte[] data = new byte[4 + samples.Length * 2];
		BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(0, 4), rate);
		for (int i = 0; i < samples.Length; i++)
		{
			float v = Mathf.Clamp(samples[i] * gain, -1f, 1f);
			BinaryPrimitives.WriteInt16LittleEndian(data.AsSpan(4 + i * 2, 2), (short)(v * short.MaxValue));
		}
		return data;
	}

	static float[] Decode(byte[] data, out int rate)
	{
		rate = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(0, 4));
		float[] samples = new float[(data.Length - 4) / 2];
		for (int i = 0; i < samples.Length; i++)
			samples[i] = BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(4 + i * 2, 2)) / (float)short.MaxValue;
		return samples;
	}

	/// <summary>Plays a frame from the speaker's owner.</summary>
	public void ReceiveAudio(byte[] data)
	{
		int rate;
		float[] samples = Decode(data, out rate);
		if (samples.Length == 0)
			return;
		float gain = RemoteGain * SpeakerVolume;
		for (int i = 0; i < samples.Length; i++)
			samples[i] = Mathf.Clamp(samples[i] * gain, -1f, 1f);

		AudioClip clip = AudioClip.Create("USpeak", samples.Length, 1, rate, false, false);
		clip.SetData(samples, 0);
		AudioSource source = GetComponent<AudioSource>();
		if (source == null)
			source = gameObject.AddComponent<AudioSource>();
		source.clip = clip;
		source.Play();

		talkingUntil = Time.time + samples.Length / (float)rate;
	}
}
