// The host's part, as the engine would do it: builds the "Audio" object tree and the mixer, adds
// AudioController, then calls it through AudioController.Instance as a game would and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public static class Program
{
	public static void Main()
	{
		Setup();
		var audio = AudioController.Instance;
		audio.SetMusicVolume(0.5f);
		audio.SetSFXVolume(0.8f);
		Show("SetMusicVolume(0.5), SetSFXVolume(0.8)", audio);
		audio.PlayMusic(AudioTag.AudioTagMusic.Menu);
		Show("PlayMusic(Menu)", audio);
		Run(3);
		Show("3 s later", audio);
		audio.PlayMusic(AudioTag.AudioTagMusic.Game);
		Run(1);
		Show("PlayMusic(Game), 1 s later", audio);
		Run(2);
		Show("2 s later", audio);
		audio.Play(AudioTag.AudioTagEffect.Click);
		Show("Play(Click)", audio);
		Run(1);
		Show("1 s later", audio);
	}

	// Audio holds Music and Effects, routed to the mixer's groups; each tag has an item.
	public static AudioController Setup()
	{
		var mixer = new AudioMixer();
		var audio = new GameObject("Audio");
		foreach (var name in new[] { "Music", "Effects" })
		{
			var child = new GameObject(name);
			child.AddComponent<AudioSource>().outputAudioMixerGroup = new AudioMixerGroup { name = name, audioMixer = mixer };
			child.transform.parent = audio.transform;
		}
		var controller = audio.AddComponent<AudioController>();
		controller.MusicItems = Items<AudioTag.AudioTagMusic>(0.6f, 0.9f, 2, 10);
		controller.AudioItems = Items<AudioTag.AudioTagEffect>(0.5f, 1.5f, 1, 0.5f);
		return controller;
	}

	static List<AudioController.AudioItem> Items<T>(float volume, float pitch, int clips, float seconds) where T : struct, Enum =>
		Enum.GetNames<T>().Select(name => new AudioController.AudioItem
		{
			name = name,
			volume = volume,
			pitch = pitch,
			clips = Enumerable.Range(1, clips).Select(i => AudioClip.Create(name + i, (int)(seconds * 44100), 2, 44100, false)).ToArray(),
		}).ToList();

	public static AudioSource Source(AudioController audio, string name) => audio.transform.Find(name).GetComponent<AudioSource>();

	public static IEnumerable<AudioSource> Sources(AudioController audio) =>
		new[] { "Music", "Music2", "Effects" }.Concat(Enumerable.Range(2, 9).Select(i => "Effects" + i)).Select(name => Source(audio, name));

	// Frames of 20 ms.
	public static void Run(float seconds)
	{
		for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
			Engine.RunFrame(0.02f);
	}

	static void Show(string step, AudioController audio)
	{
		Console.WriteLine(step);
		foreach (var s in Sources(audio))
			Console.WriteLine($"  {s.gameObject.name,-9} clip {s.clip?.name ?? "-",-6} volume {s.volume:0.00}  one-shot {s.oneShot?.name ?? "-",-6} at {s.oneShotVolume:0.00}  {(s.isPlaying ? "playing" : "stopped")}");
		Console.WriteLine($"  mixer MusicVolume {Mixer(audio, "MusicVolume")} dB, EffectsVolume {Mixer(audio, "EffectsVolume")} dB");
	}

	// An exposed value of the mixer behind Music's group.
	public static float Mixer(AudioController audio, string name)
	{
		Source(audio, "Music").outputAudioMixerGroup.audioMixer.GetFloat(name, out float value);
		return value;
	}
}
