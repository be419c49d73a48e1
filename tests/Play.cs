// Helpers: the start program's own layout, played on the engine stand-in's clock.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	/// <summary>Loads the Battle scene at the stage, with a fresh save folder and a fixed seed.</summary>
	public static BaseEnemy Stage(int stage)
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "battle-tests", Guid.NewGuid().ToString("N"));
		Saved();
		UnityEngine.Random.InitState(1);
		EngineLoop.Reset();
		BattleScene.Start(stage);
		return BaseEnemy.main;
	}

	/// <summary>Stage 1 with these rows as its script, each padded to the 12 columns, swapped in before Awake.</summary>
	public static BaseEnemy Script(params string[] rows)
	{
		Stage(1);
		var csv = new TextAsset(string.Join("\n", rows.Select(r => r + new string(',', 11 - r.Count(c => c == ',')))));
		Action<Scene, LoadSceneMode> swap = (s, m) => UnityEngine.Object.FindObjectOfType<BaseEnemy>().csvEnemy1 = csv;
		SceneManager.sceneLoaded += swap;
		SceneManager.LoadScene("Battle");
		SceneManager.sceneLoaded -= swap;
		return BaseEnemy.main;
	}

	/// <summary>The records as a new run reads them back from the save folder.</summary>
	public static SaveData Saved()
	{
		typeof(SaveData).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return SaveData.Instance;
	}

	/// <summary>Types the lines round after round until done holds, at most max rounds.</summary>
	public static bool Until(Func<bool> done, int max, params string[] lines)
	{
		for (int i = 0; i < max && !done(); i++)
			foreach (var line in lines)
				Do(line);
		return done();
	}

	public static string Do(string line) => Program.Command(line.Split(' '));
}
