// Helpers: the start program's own layout, played on the engine stand-in's clock.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	/// <summary>Loads the Battle scene at the stage, with a fresh save folder and a fixed seed.</summary>
	public static BaseEnemy Stage(int stage)
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "battle-tests", Guid.NewGuid().ToString("N"));
		UnityEngine.Random.InitState(1);
		EngineLoop.Reset();
		BattleScene.Start(stage);
		return BaseEnemy.main;
	}

	public static string Do(string line) => Program.Command(line.Split(' '));
}
