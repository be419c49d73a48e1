// The enemy's script, the battle, each stage played through from the start program's typed lines,
// and the start's answers to slips.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScriptTests
{
	[Fact]
	public void EveryStageLoadsEachRowWithTheDataRunReads()
	{
		// Each nested-type field of BaseEnemy.Data holds one command kind's arguments.
		var kinds = typeof(BaseEnemy.Data).GetFields().Where(f => f.FieldType.IsNested).ToList();
		for (int stage = 0; stage <= 6; stage++)
		{
			// Each stage's script rows must map one to one onto the parsed data.
			var rows = CsvReader.Read(Play.Stage(stage).csvText.text);
			var data = BaseEnemy.data;
			Assert.Equal(rows.Count, data.Count);
			for (int i = 0; i < rows.Count; i++)
			{
				var d = data[i];
				Assert.Equal(rows[i][0], d.func);
				// For example, "@jump_if" gives "datajumpif". Exactly the field whose type name
				// matches must be set, so a label row such as "*a" sets none.
				var kind = "data" + d.func.Replace("@", "").Replace("_", "");
				Assert.Equal(kinds.Where(f => f.FieldType.Name.ToLower() == kind), kinds.Where(f => f.GetValue(d) != null));
				// Every jump target must name a row in the script. Only one kind field is set per
				// row, so the targets come from a single command.
				var targets = new[] { d.datajump?.text, d.datajumpif3?.rabel }.Where(t => t != null)
					.Concat(d.datajumpif?.rabel ?? d.datajumpif2?.rabel ?? new List<string>());
				Assert.All(targets, t => Assert.Contains(data.Values, r => r.func == t));
				// Each listed label needs a positive weight, so the count of positive weights
				// equals the count of targets.
				var weights = d.datajumpif?.percent ?? d.datajumpif2?.percent;
				if (weights != null)
					Assert.Equal(targets.Count(), weights.Count(p => p > 0));
				foreach (var id in new[] { d.datames?.textID, d.dataname?.textID }.Where(t => t != null))
					Assert.True(BaseText.data.ContainsKey(id.Value), "stage " + stage + " row " + i);
			}
		}
	}

	[Fact]
	public void MessageShowsInTheLanguageWithNamesReplacedAndWaitsForNextUnlessType1()
	{
		// Type 1 on the first message moves on without a "next", so the inserted text id 1 shows
		// by five seconds.
		var enemy = Play.Script("@name,10002", "@message,11001,1", "@message,1,0", "@message,10302,0", "@stop");
		SaveData.Instance.main.playerName = "Kai";
		// Id 1 is added with three language entries. The player name fills both [name] and
		// [playername], and the enemy name fills [enemy].
		BaseText.data[1] = new BaseText { text = new MyText(new[] { "[name] and [playername] meet [enemy]", "[enemy]!", "" }) };
		try
		{
			Play.Do("wait 5");
			Assert.Equal("Kai and Kai meet Twin Prism", enemy.enemyMessage.text);
			// Switching language redraws the current message: the second entry, "[enemy]!", with
			// the Japanese enemy name.
			Play.Do("lang Japanese");
			Assert.Equal("ツインプリズム!", enemy.enemyMessage.text);
			Assert.Equal("ツインプリズム", enemy.enemyName.text);
			Play.Do("next");
			Play.Do("wait 0.1");
			Assert.Equal("右か左か？", enemy.enemyMessage.text);
		}
		finally
		{
			// The inserted id is removed and English restored, because BaseText.data and the
			// language persist into later tests.
			BaseText.data.Remove(1);
			Play.Do("lang English");
		}
	}

	// 109 damage leaves 91 of 200 HP: 45 percent.
	[Theory]
	[InlineData(45, 45, true)]
	[InlineData(46, 100, false)]
	[InlineData(0, 44, false)]
	public void JumpIfGoesByWeightOnlyWithinItsHpRange(int min, int max, bool jumps)
	{
		// *a has weight 0, so inside the HP range only *b (message 11001) can be drawn. Outside
		// the range the row falls through to message 10201. Min and max are inclusive: 45–45 jumps
		// at 45 percent.
		var enemy = Play.Script("@name,10001", "@hp,200", "@turn_pc", $"@jump_if,min={min}%,max={max}%,*a=0%,*b=1%", "@message,10201", "@stop",
			"*a", "@message,10202", "@stop", "*b", "@message,11001", "@stop");
		BattleManager.main.AddPower(109);
		Play.Do("wait 10");
		Assert.Equal(jumps ? "Flame Orb appeared!" : "Burn burn! You shall not pass!", enemy.enemyMessage.text);
	}

	[Fact]
	public void ChoiceDrawsInProportionToTheWeights()
	{
		UnityEngine.Random.InitState(1);
		// The weights sum to 100, so 10000 draws expect weight × 100 each, for example 30 → 3000 ±
		// 200. A zero weight is never drawn.
		var weights = new float[] { 20, 0, 30, 50 };
		var counts = new int[4];
		for (int i = 0; i < 10000; i++)
			counts[Choice.GetChoice(weights)]++;
		Assert.Equal(0, counts[1]);
		for (int i = 0; i < 4; i++)
			Assert.InRange(counts[i], weights[i] * 100 - 200, weights[i] * 100 + 200);
	}

	[Fact]
	public void EmptyCellsReadAsZeroAndEndTheJumpList()
	{
		// The empty cell ends the label list, so *b=99% is never read. Only *a remains, and its
		// message 10202 follows the "next".
		var enemy = Play.Script("@name,10001", "@message,11001", "@jump_if,min=0%,max=100%,*a=1%,,*b=99%",
			"*b", "@message,10201", "@stop", "*a", "@message,10202", "@stop");
		Play.Do("wait 5");
		Assert.Equal("Flame Orb appeared!", enemy.enemyMessage.text);
		Play.Do("next");
		Play.Do("wait 0.1");
		Assert.Equal("Hot hot hot!", enemy.enemyMessage.text);
	}

	[Fact]
	public void MissingLabelFallsThroughToTheNextRow()
	{
		// A label that no row carries does not stop the script: the next row's message shows.
		var enemy = Play.Script("@name,10001", "@jump,*nowhere", "@message,10202", "@stop");
		Play.Do("wait 2");
		Assert.Equal("Hot hot hot!", enemy.enemyMessage.text);
	}
}

public class BattleTests
{
	[Fact]
	public void OpeningStartsTheScriptAndShowsTheFirstMessage()
	{
		var enemy = Play.Stage(1);
		// During the first second the opening effect is up and the message is empty. By two
		// seconds the effect is gone and the first message shows.
		Play.Do("wait 1");
		Assert.True(enemy.battleEffectCanvasObject.activeInHierarchy);
		Assert.Equal("", enemy.enemyMessage.text);
		Play.Do("wait 1");
		Assert.False(enemy.battleEffectCanvasObject.activeInHierarchy);
		Assert.Equal("Flame Orb appeared!", enemy.enemyMessage.text);
	}

	[Fact]
	public void LasersWarnFlyAndLeaveWithTheirTailChargingTheirWeightWhenDodged()
	{
		var lasers = Play.Script("@name,10001", "@attack,0,1,90,0,0,0,0,1,10,400", "@stop").GetComponent<BulletManager>().lasers;
		// The drag moves the player clear of the laser. It warns first, flies by 2.2 s and passes
		// below -675. Power stays 0 until the laser is removed, then it becomes 10.
		Play.Do("drag 200 0");
		Play.Do("wait 1.6");
		Assert.False(Assert.Single(lasers).isFlying);
		Play.Do("wait 0.6");
		Assert.True(lasers[0].isFlying);
		Play.Do("wait 2.4");
		Assert.True(lasers[0].transform.position.y < -250 - 425);
		Assert.Equal(0, BattleManager.main.GetPower());
		Play.Do("wait 1");
		Assert.Empty(lasers);
		Assert.Equal(10, BattleManager.main.GetPower());
	}

	[Fact]
	public void AnAimedLaserFromWherePlayerStandsStillLeaves()
	{
		var lasers = Play.Script("@name,10002", "@attack_front,10,150,1.1,-1,1,5,2,0,1", "@turn_pc", "@stop").GetComponent<BulletManager>().lasers;
		// The aimed laser starts from where the player was. The player then steps away, and the
		// laser is gone within 15 seconds.
		Play.Do("drag 0 450");
		Play.Do("wait 1.6");
		Play.Do("drag 0 -300");
		Play.Do("wait 15");
		Assert.Empty(lasers);
	}

	[Theory]
	[InlineData(true, false, false, true, "HP: 1")]
	[InlineData(false, false, false, false, "HP: 1")]
	[InlineData(true, true, false, false, "HP: 1")]
	[InlineData(true, false, true, false, "HP: 998")]
	public void AHitKillsHarmsOrSparesByTheFlagsAndChargesNothing(bool collision, bool muteki, bool damageOnly, bool dies, string hp)
	{
		Play.Script("@name,10001", "@attack,0,1,90,0,0,0,0,1,10,150", "@stop");
		Play.Do("wait 0.1");
		// The flags are set once the scene is running. Cases: collision alone kills; no collision
		// or muteki spares; damage-only takes one point from 999. No case adds power.
		LaserManager.isHitCollision = collision;
		BattleManager.main.muteki.isOn = muteki;
		LaserManager.isSokushiNot = damageOnly;
		Play.Do("wait 6");
		Assert.Equal(dies, BattleManager.isDeath);
		Assert.Equal(dies, BattleManager.main.gameOver.activeInHierarchy);
		Assert.Equal(hp, BattleManager.main.hpText.text);
		Assert.Equal(0, BattleManager.main.GetPower());
	}

	[Fact]
	public void TurnTakesThePowerFromHpCountingUpAndCountsTheTurn()
	{
		var enemy = Play.Script("@name,10001", "@hp,100", "@turn_pc", "@stop");
		var battle = BattleManager.main;
		battle.AddPower(55);
		var shown = new List<string>();
		// At most 1000 frames are stepped, until the turn counter changes. The damage text counts
		// up by 2 to 40 and then shows the full 55. Power drains as it counts, so at "20" it is 55
		// - 20 = 35.
		for (int i = 0; i < 1000 && battle.turnText.text == "TURN 1"; i++)
		{
			EngineLoop.Step();
			if (enemy.enemyDamage.text == "20")
				Assert.Equal(35, battle.GetPower());
			if (enemy.enemyDamage.enabled && shown.LastOrDefault() != enemy.enemyDamage.text)
				shown.Add(enemy.enemyDamage.text);
		}
		Assert.Equal(Enumerable.Range(1, 20).Select(i => "" + 2 * i).Append("55"), shown);
		// 100 HP minus 55 leaves 45.
		Assert.Equal(45, enemy.hpSlider.value);
		Assert.Equal(0, battle.GetPower());
		Assert.Equal("TURN 2", battle.turnText.text);
	}

	[Fact]
	public void AtZeroHpTheRecordsAreSavedAndTheStageResultShows()
	{
		var enemy = Play.Script("@name,10001", "@hp,100", "@turn_pc", "@turn_pc", "@stop");
		// 70 damage leaves 30 HP, so no result shows yet. The second turn's 40 finishes the enemy.
		BattleManager.main.AddPower(70);
		Play.Do("wait 8");
		Assert.False(enemy.stageResult.activeInHierarchy);
		BattleManager.main.AddPower(40);
		Play.Do("wait 12");
		Assert.Equal(0, enemy.hpSlider.value);
		Assert.Equal("Flame Orb was defeated!", enemy.enemyMessage.text);
		Assert.True(enemy.stageResult.activeInHierarchy);
		// The records are read back through a fresh SaveData. Defeat came on turn 2, and the
		// largest single turn was 70, not 40.
		var rush = Play.Saved().rush;
		Assert.Equal(2, rush.defeatTurn[1]);
		Assert.Equal(70, rush.maxDamage[1]);
	}

	[Fact]
	public void RecordsKeepTheFewestTurnsAndTheLargestDamageAndReadBack()
	{
		Play.Stage(1);
		var rush = SaveData.Instance.rush;
		// Per stage only the fewest turns are kept: 5 over 7, and 3 over 4. For damage, 90 is kept
		// over a later 40.
		rush.SetDefeatTurn(2, 5, false);
		rush.SetDefeatTurn(2, 7, false);
		rush.SetDefeatTurn(3, 4, false);
		rush.SetDefeatTurn(3, 3, false);
		rush.SetMaxDamage(2, 90, false);
		rush.SetMaxDamage(2, 40, true);
		rush = Play.Saved().rush;
		Assert.Equal(new[] { 5, 3 }, rush.defeatTurn.Skip(2).Take(2));
		Assert.Equal(90, rush.maxDamage[2]);
	}

	[Fact]
	public void OutsideTheTutorialAHitEndsInGameOverAndContinueResumesTheScript()
	{
		var enemy = Play.Script("@name,10001", "@message,11001,1", "@attack,0,1,90,0,0,0,5,0.5,10,600", "@message,10201", "@stop");
		var lasers = enemy.GetComponent<BulletManager>().lasers;
		Play.Do("wait 8");
		Assert.True(BattleManager.isDeath);
		Assert.True(BattleManager.main.gameOver.activeInHierarchy);
		Assert.Equal("Flame Orb appeared!", enemy.enemyMessage.text);
		Assert.Single(lasers);
		// Continue clears the game over and the laser. The script then resumes at the row after
		// the attack.
		Play.Do("continue");
		Assert.False(BattleManager.main.gameOver.activeInHierarchy);
		Assert.Empty(lasers);
		Play.Do("wait 2");
		Assert.False(BattleManager.isDeath);
		Assert.Equal("Burn burn! You shall not pass!", enemy.enemyMessage.text);
	}

	// Stage 0 played from its opening to @stop with typed input.
	[Fact]
	public void InTheTutorialADeathLetsTheScriptGoOnAndAfterTutorialAHitTakesOne()
	{
		var enemy = Play.Stage(0);
		var battle = BattleManager.main;
		// Typed steps through the tutorial opening, ending in a death.
		foreach (var line in new[] { "wait 2", "next", "wait 1", "drag 50 0", "wait 2", "drag 100 250", "wait 1", "next", "wait 3" })
			Play.Do(line);
		Assert.True(BattleManager.isDeath);
		// In the tutorial the death clears itself within five seconds, with no game over, and the
		// script goes on.
		Play.Do("wait 5");
		Assert.False(BattleManager.isDeath);
		Assert.False(battle.gameOver.activeInHierarchy);
		Assert.Equal("One hit and you are done!", enemy.enemyMessage.text);
		Assert.Equal("HP: 999", battle.hpText.text);
		Play.Do("drag -150 0");
		// After the tutorial a hit costs one point. Up to 40 rounds of wait and next are tried
		// until HP changes.
		Assert.True(Play.Until(() => battle.hpText.text != "HP: 999", 40, "wait 1", "next"));
		Assert.Equal("HP: 998", battle.hpText.text);
		Assert.True(Play.Until(() => enemy.enemyMessage.text == "Go now Player! Good luck!", 60, "wait 1", "next"));
		// Reaching the last message must leave finishedTutorial in the saved records.
		Assert.True(Play.Saved().main.finishedTutorial);
	}
}

public class StageTests
{
	// Stage 0 is played through in BattleTests' tutorial test.
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	[InlineData(3)]
	[InlineData(4)]
	[InlineData(5)]
	[InlineData(6)]
	public void EachStagePlaysThroughToTheResultWithTypedInput(int stage)
	{
		var enemy = Play.Stage(stage);
		Play.Do("drag 0 -150");
		// Up to 300 rounds of waiting, advancing, continuing after deaths and returning to the
		// center, until the result shows.
		Assert.True(Play.Until(() => enemy.stageResult.activeInHierarchy, 300, "wait 2", "next", "continue", "drag 0 0"));
		// Only stage 6 shows the end roll. Stages 1 to 5 must end at 0 HP.
		Assert.Equal(stage == 6, enemy.endroll.gameObject.activeInHierarchy);
		Assert.False(enemy.skipButton.gameObject.activeInHierarchy);
		if (stage < 6)
			Assert.Equal(0, enemy.hpSlider.value);
	}
}

public class StartTests
{
	[Fact]
	public void SlipsAreAnsweredWithWhatTheCommandTakesAndTheNextLineStillWorks()
	{
		var enemy = Play.Stage(1);
		foreach (var slip in new[] { "lang Klingon", "lang 1", "lang", "boss 7", "boss -1", "boss", "wait", "wait x", "drag 5", "drag x 5" })
			Assert.StartsWith(slip.Split(' ')[0] + " ", Play.Do(slip));
		Assert.Same(enemy, BaseEnemy.main);
		Play.Do("wait 2");
		Assert.Equal("Flame Orb appeared!", enemy.enemyMessage.text);

		var printed = new StringWriter();
		var console = Console.Out;
		// Console output is captured so the message printed by Main can be read.
		Console.SetOut(printed);
		try
		{
			Program.Main(new[] { "9" });
		}
		finally
		{
			Console.SetOut(console);
			// ExitCode is process-wide, so it goes back to 0 whatever Main set.
			Environment.ExitCode = 0;
		}
		Assert.Equal("the argument is a stage from 0 to 6", printed.ToString().Trim());
		// Rejecting the out-of-range argument 9 loads no new stage.
		Assert.Same(enemy, BaseEnemy.main);
	}
}
