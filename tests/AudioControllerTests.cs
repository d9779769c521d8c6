/*
 * Checks that AudioController pools its sources, sets mixer volumes, cross-fades and layers music,
 * and plays tagged effects. Each test gets its controller from Program.Setup and then drives it
 * through its public methods. Program.Run advances time, so fades and delayed clips can be checked
 * after a known interval. Sources are looked up by name, and the mixer is read back through
 * Program.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Effect = AudioTag.AudioTagEffect;
using Music = AudioTag.AudioTagMusic;

// One class: Instance and Time.deltaTime are static.
public class AudioControllerTests
{
	/// <summary>
	/// xUnit builds a new class instance for each test, so every test starts with its own
	/// controller from Program.Setup.
	/// </summary>
	readonly AudioController audio = Program.Setup();
	/// <summary>
	/// This source is not part of the controller's set, so it shows what happens when callers pass
	/// in their own source.
	/// </summary>
	readonly AudioSource own = new GameObject("Own").AddComponent<AudioSource>();

	AudioSource Source(string name) => Program.Source(audio, name);

	float Mixer(string name) => Program.Mixer(audio, name);

	[Fact]
	public void StartSetsInstanceAndClonesSources()
	{
		Assert.Same(audio, AudioController.Instance);
		// Twelve distinct sources: the two music sources plus ten effect sources, all with
		// different references.
		Assert.Equal(12, Program.Sources(audio).Distinct().Count());
		Assert.True(Source("Music2").loop);
		Assert.Same(Source("Music").outputAudioMixerGroup, Source("Music2").outputAudioMixerGroup);
		Assert.Same(Source("Effects").outputAudioMixerGroup, Source("Effects10").outputAudioMixerGroup);
	}

	[Fact]
	public void VolumesSetTheMixerInDecibels()
	{
		audio.SetMusicVolume(0.5f);
		audio.SetSFXVolume(0.5f);
		// At half volume the two mixer parameters are expected to differ, at -2 and -2.5, while
		// zero gives -80 for both.
		Assert.Equal((-2f, -2.5f), (Mixer("MusicVolume"), Mixer("EffectsVolume")));
		audio.SetMusicVolume(0);
		audio.SetSFXVolume(0);
		Assert.Equal((-80f, -80f), (Mixer("MusicVolume"), Mixer("EffectsVolume")));
	}

	[Fact]
	public void PlayMusicCrossFadesToTheIdleSource()
	{
		audio.PlayMusic(Music.Menu);
		Program.Run(3);
		var menu = audio.MusicItems[0];
		Assert.Contains(Source("Music2").clip, menu.clips);
		// After the fade only Music2, which was idle, plays, taking the item's volume and pitch
		// while Music has stopped.
		Assert.Equal((menu.volume, menu.pitch, true, false), (Source("Music2").volume, Source("Music2").pitch, Source("Music2").isPlaying, Source("Music").isPlaying));
		audio.PlayMusic(Music.Menu);
		Program.Run(3);
		// Asking again for the track already playing leaves Music silent, so no new fade starts.
		Assert.False(Source("Music").isPlaying);
		audio.PlayMusic(Music.Game);
		Program.Run(3);
		Assert.Contains(Source("Music").clip, audio.MusicItems[1].clips);
		Assert.Equal((0.6f, true, false), (Source("Music").volume, Source("Music").isPlaying, Source("Music2").isPlaying));
		// A second request within the fade: the first fade must not stop the new track.
		audio.PlayMusic(Music.Menu);
		// This is half a second into the Menu fade, so the Game request arrives while that fade is
		// still running.
		Program.Run(0.5f);
		audio.PlayMusic(Music.Game);
		Program.Run(3);
		Assert.Equal((0.6f, true, false), (Source("Music").volume, Source("Music").isPlaying, Source("Music2").isPlaying));
	}

	[Fact]
	public void SwitchMusicKeepsOneLayerAudible()
	{
		var item = audio.MusicItems[1];
		var layers = new[] { Source("Music"), Source("Music2") };
		audio.PlayMusic(Music.Menu);
		audio.SwitchMusic(item);
		Assert.Equal(item.clips, layers.Select(s => s.clip));
		Assert.All(layers, s => Assert.True(s.isPlaying));
		// Right after the switch both layers are playing, but only one is audible, at the item's
		// volume.
		Assert.Equal(item.volume, Assert.Single(layers, s => s.volume > 0).volume);
		// Each check falls 1 s after a pick of the next layer, its fade done; six picks, so the
		// layers change hands with all but certainty.
		Program.Run(item.clips[0].length - 1.1f + 1);
		for (int i = 0; i < 6; i++, Program.Run(item.clips[0].length - 0.7f))
			Assert.Equal(item.volume, Assert.Single(layers, s => s.volume > 0 && s.isPlaying).volume);
		// Back to a single track: the layers no longer change hands.
		audio.PlayMusic(Music.Game);
		for (int i = 0; i < 10; i++)
		{
			Program.Run(9);
			Assert.Equal((0.6f, true), (Source("Music").volume, Source("Music").isPlaying));
		}
	}

	[Fact]
	public void PlayTakesAnIdlePooledSource()
	{
		// The first two sources are the music layers, so the effect sources start at index two.
		var effects = Program.Sources(audio).Skip(2).ToArray();
		var click = audio.GetAudioByTag(Effect.Click);
		audio.Play(Effect.Click);
		Assert.Equal((click.clips[0], click.volume, click.pitch), (effects[0].oneShot, effects[0].oneShotVolume, effects[0].pitch));
		audio.Play(Effect.Hit, 0.3f);
		Assert.Equal((audio.GetAudioByTag(Effect.Hit).clips[0], 0.3f), (effects[1].oneShot, effects[1].oneShotVolume));

		// Neither a None tag nor a tag that no longer has an item starts a source, so only the two
		// earlier one-shots are playing.
		audio.Play(Effect.None);
		audio.AudioItems.RemoveAll(i => i.name == "Hit");
		audio.Play(Effect.Hit);
		Assert.Equal(2, effects.Count(s => s.isPlaying));

		// With two sources busy, eight more clicks fill the other eight of the ten. The eleventh
		// request then falls back to effects[0], which is why its volume becomes 0.1.
		for (int i = 0; i < 8; i++)
			audio.Play(Effect.Click);
		audio.Play(Effect.Click, 0.1f);
		Assert.Equal(0.1f, effects[0].oneShotVolume);
	}

	[Fact]
	public void PlayDelayedKeepsTheSourceBusyThroughDelayAndClip()
	{
		var hit = audio.GetAudioByTag(Effect.Hit);
		audio.PlayDelayed(Effect.Hit, 1);
		Assert.Equal((hit.clips[0], hit.volume), (Source("Effects").clip, Source("Effects").volume));
		Program.Run(1.4f);
		Assert.True(Source("Effects").isPlaying);
		// Effects is still busy with the delayed Hit, so the next delayed request takes Effects2.
		audio.PlayDelayed(Effect.Hit, 1, 0.3f);
		Assert.Equal(0.3f, Source("Effects2").volume);
	}

	[Fact]
	public void PlayWithSourceKeepsTheCallersVolume()
	{
		var click = audio.GetAudioByTag(Effect.Click);
		own.volume = 0.4f;
		audio.PlayWithSource(Effect.Click, own);
		Assert.Equal((click.clips[0], click.pitch, 0.4f), (own.oneShot, own.pitch, own.volume));
	}

	[Fact]
	public void SetAudioOnFalseStopsEffectsStarting()
	{
		var sources = Program.Sources(audio).Append(own);
		void PlayAll()
		{
			audio.Play(Effect.Click);
			audio.PlayDelayed(Effect.Click, 0);
			audio.PlayWithSource(Effect.Click, own);
		}
		audio.SetAudioOn(false);
		PlayAll();
		Assert.DoesNotContain(sources, s => s.isPlaying);
		audio.SetAudioOn(true);
		PlayAll();
		// Three sources play: a pooled one from Play, one from PlayDelayed with zero delay, and
		// own.
		Assert.Equal(3, sources.Count(s => s.isPlaying));
	}

	[Fact]
	public void GetAudioByTagTakesTheFirstItemWithTheName()
	{
		var hit = audio.GetAudioByTag(Effect.Hit);
		Assert.Equal("Hit", hit.name);
		audio.AudioItems.Add(new AudioController.AudioItem { name = "Hit" });
		// A second item named Hit is added after the first, and the lookup still returns the first
		// one.
		Assert.Same(hit, audio.GetAudioByTag(Effect.Hit));
		audio.AudioItems.RemoveAll(i => i.name == "Hit");
		Assert.Null(audio.GetAudioByTag(Effect.Hit));
		Assert.Contains(audio.GetClip(audio.MusicItems[0]), audio.MusicItems[0].clips);
	}
}
