/*
 * Tests AudioManager's background music and sound effects on EngineLoop's clock. Fresh resets the
 * loop before taking the singleton. Playing returns a copy of the private per-name source list, so
 * later plays do not change a list already taken. The sound table is swapped through
 * AudioDataBase.Init and restored from Resources CSV/SE afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SoundTests
{
	static AudioManager Fresh()
	{
		EngineLoop.Reset();
		return AudioManager.Instance;
	}

	static List<AudioSource> Playing(AudioManager audio, string name) =>
		((Dictionary<string, List<AudioSource>>)typeof(AudioManager).GetField("seSources", BindingFlags.NonPublic | BindingFlags.Instance)
			.GetValue(audio))[name].ToList();

	[Fact]
	public void StagePlaysItsMusic()
	{
		Play.Stage(1);
		Play.Do("wait 0.1");
		Assert.Contains("music: battle1", Play.Do("look"));
	}

	[Fact]
	public void MusicLoopsOrEndsOncePausesAndFades()
	{
		var audio = Fresh();
		audio.OnPlayBGM("battle1");
		var music = audio.GetComponent<AudioSource>();
		EngineLoop.Run(3);
		Assert.Equal("battle1", audio.PlayingBGM());
		audio.OnOneShotPlayBGM("Win");
		EngineLoop.Run(2.5f);
		Assert.Equal("Win", audio.PlayingBGM());
		EngineLoop.Run(1);
		Assert.Null(audio.PlayingBGM());
		audio.OnPlayBGM("battle1");
		audio.OnPauseBGM();
		Assert.Null(audio.PlayingBGM());

		audio.OnPlayBGM("battle2");
		// A one-second fade with false ends stopped: at 0.5 s the volume is about half, and after
		// 1.1 s it is 0 and the time is back to 0.
		audio.OnFadeOutBGM(1, false);
		EngineLoop.Run(0.5f);
		Assert.InRange(music.volume, 0.4f, 0.6f);
		Assert.Equal("battle2", audio.PlayingBGM());
		EngineLoop.Run(0.6f);
		Assert.Equal(0, music.volume);
		Assert.Null(audio.PlayingBGM());
		Assert.Equal(0, music.time);

		audio.OnPlayBGM("battle3");
		// With true, the fade stops the music but keeps its position near one second.
		audio.OnFadeOutBGM(1, true);
		EngineLoop.Run(1.1f);
		Assert.Null(audio.PlayingBGM());
		Assert.InRange(music.time, 0.9f, 1.1f);

		audio.OnPlayBGM("battle4");
		audio.OnFadeOutBGM(1, false);
		EngineLoop.Run(0.5f);
		// Playing during a fade takes over: the new track plays at the 0.8 volume it was given.
		audio.OnPlayBGM("battle5", 0.8f);
		EngineLoop.Run(1);
		Assert.Equal("battle5", audio.PlayingBGM());
		Assert.Equal(0.8f, music.volume);
	}

	[Fact]
	public void SoundAtItsLimitReplacesTheOneItsOrderNamesOrIsDropped()
	{
		var audio = Fresh();
		try
		{
			// First pass: no table row, so at the limit of three the oldest source, started[0],
			// restarts. Second pass: the "pitch" row makes the newest, started[2], restart. Either
			// way only one source has its time reset, with priority 10, and it moves to the end of
			// the list.
			foreach (var table in new[] { "", "pitch,3,0,10,0,1" })
			{
				if (table != "")
					AudioDataBase.Init(new TextAsset(table));
				for (int i = 0; i < 3; i++)
				{
					audio.OnPlaySE("pitch");
					EngineLoop.Run(0.1f);
				}
				var started = Playing(audio, "pitch");
				audio.OnPlaySE("pitch");
				var replaced = table == "" ? started[0] : started[2];
				Assert.Equal(0, replaced.time);
				Assert.Equal(10, replaced.priority);
				Assert.All(started, s => Assert.True(s.isPlaying));
				Assert.Equal(2, started.Count(s => s.time > 0.05f));
				Assert.Equal(replaced, Playing(audio, "pitch").Last());
				EngineLoop.Run(1);
			}
		}
		finally
		{
			AudioDataBase.Init(Resources.Load<TextAsset>("CSV/SE"));
		}

		// For Down_player the second play is dropped: one source stays, and its time keeps running
		// from the first play.
		audio.OnPlaySE("Down_player");
		EngineLoop.Run(0.1f);
		audio.OnPlaySE("Down_player");
		var kept = Assert.Single(Playing(audio, "Down_player"));
		Assert.InRange(kept.time, 0.09f, 0.11f);
	}

	[Fact]
	public void ShortRowTakesDefaultsForItsMissingColumns()
	{
		AudioDataBase.Init(Resources.Load<TextAsset>("CSV/SE"));
		// The short Turn_player row still returns full settings, with defaults filling the columns
		// it lacks.
		Assert.Equal(2, AudioDataBase.GetLimit("Turn_player"));
		Assert.Equal(SoundReplaceMode.OverrideOld, AudioDataBase.GetLimitStyle("Turn_player"));
		Assert.Equal(1000, AudioDataBase.GetPriority("Turn_player"));
		Assert.Equal(SoundReplaceOrder.Old, AudioDataBase.GetReplaceOrder("Turn_player"));
	}
}
