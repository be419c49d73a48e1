// The start: loads the Battle scene at the stage given as the argument, runs the engine's loop and
// reads the player's input as typed lines (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives the Battle scene from typed lines. Main checks the optional stage argument, starts the
/// scene, then reads lines until end of input or "quit", echoing each one. Command turns the split
/// words into calls on the scene's objects and advances the engine through EngineLoop. Drag feeds a
/// pointer gesture frame by frame through Input.SetMouse, and Look prints the visible state.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		// With no argument the stage is 1. An argument that is not a whole number from 0 to 6,
		// such as "7" or "x", sets exit code 2.
		if ((args.Length > 0 ? Stage(args, 0) : 1) is not int stage)
		{
			Console.WriteLine("the argument is a stage from 0 to 6");
			Environment.ExitCode = 2;
			return;
		}
		BattleScene.Start(stage);
		string line;
		// ReadLine returns null at the end of input, which ends the loop the same way "quit" does.
		while ((line = Console.ReadLine()) != null)
		{
			// Empty entries are dropped, so "  drag  5 -3 " gives the words drag, 5 and -3. A
			// blank line is skipped without an echo.
			var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (words[0] == "quit")
				break;
			Console.WriteLine("> " + line.Trim());
			var answer = Command(words);
			// An empty answer means the command has nothing to report.
			if (answer != "")
				Console.WriteLine(answer);
		}
	}

	/// <summary>The number in words[i], or null where it is missing or unreadable.</summary>
	static float? Number(string[] words, int i) =>
		i < words.Length && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : null;

	/// <summary>The stage in words[i], or null where it is missing or not a stage script (0 to 6).</summary>
	static int? Stage(string[] words, int i) =>
		i < words.Length && int.TryParse(words[i], out var n) && n >= 0 && n <= 6 ? n : null;

	/// <summary>Runs one typed line and answers what it did.</summary>
	public static string Command(string[] words)
	{
		var enemy = BaseEnemy.main;
		switch (words[0])
		{
			case "wait":
				// Numbers are read with the invariant culture, so "0.5" parses and "1,5" gives the
				// usage text.
				if (Number(words, 1) is not float seconds)
					return "wait S: S seconds";
				EngineLoop.Run(seconds);
				return "";
			case "next":
				enemy.OnNext();
				// One engine step lets the script's response to the tap show up before the next
				// command.
				EngineLoop.Step();
				return "";
			case "drag":
				if (Number(words, 1) is not float dx || Number(words, 2) is not float dy)
					return "drag DX DY: two numbers";
				Drag(dx, dy);
				return "";
			case "continue":
				if (!BattleManager.main.gameOver.activeInHierarchy)
					return "no game over on screen";
				BattleManager.main.OnContinue();
				return "";
			case "skip":
				// The button must be both shown and accepting input.
				if (!enemy.skipButton.gameObject.activeInHierarchy || !enemy.skipButton.blocksRaycasts)
					return "no skip button on screen";
				enemy.StaffSkip();
				return "";
			case "boss":
				if (Stage(words, 1) is not int stage)
					return "boss N: a stage from 0 to 6";
				enemy.GoBoss(stage);
				// Reports the static stage after GoBoss has run, not the number that was typed.
				return "stage " + BaseEnemy.enemyNumber;
			case "lang":
				// Names match without regard to case, and the usage text lists every language
				// name, joined by "|".
				if (words.Length < 2 || !Enum.GetNames<MyTextLanguage>().Contains(words[1], StringComparer.OrdinalIgnoreCase))
					return "lang " + string.Join("|", Enum.GetNames<MyTextLanguage>());
				SystemConfig.ChangeLanguage(Enum.Parse<MyTextLanguage>(words[1], true));
				return "";
			case "ad":
				return Ad(words.Length > 1 ? words[1] : "");
			case "android":
				return "API " + AndroidUtil.apiLevel + ", target SDK " + AndroidUtil.targetSdkVersion
					+ ", storage readable " + AndroidUtil.readableExternalStorage + ", writeable " + AndroidUtil.writeableExternalStorage
					+ ", WRITE_EXTERNAL_STORAGE " + AndroidUtil.checkSelfPermission(AndroidPermission.WRITE_EXTERNAL_STORAGE)
					+ "\nfiles " + AndroidUtil.internalFilesPath + "\ncache " + AndroidUtil.internalCachePath
					+ "\nexternal files " + AndroidUtil.externalFilesPath + "\nexternal cache " + AndroidUtil.externalCachePath;
			case "look":
				return Look();
			default:
				return "unknown: " + words[0];
		}
	}

	/// <summary>A press, a move over a few frames, and a release, as a finger would.</summary>
	static void Drag(float dx, float dy)
	{
		// The press begins at (360, 640), the centre of a 720 x 1280 screen.
		var from = new Vector3(360, 640, 0);
		Input.SetMouse(from, true);
		EngineLoop.Step();
		// Ten steps each move one tenth of the way. For "drag 100 0", x goes 370, 380, up to 460.
		// BattleManager.Update adds each frame's pointer change, so the player moves the full
		// offset unless the play area clamps it.
		for (int i = 1; i <= 10; i++)
		{
			Input.SetMouse(from + new Vector3(dx, dy, 0) * (i / 10f), true);
			EngineLoop.Step();
		}
		// The release frame is held at the end point, so it adds no further movement.
		Input.SetMouse(from + new Vector3(dx, dy, 0), false);
		EngineLoop.Step();
	}

	static string Ad(string kind)
	{
		var ads = AdmobManager.Instance;
		switch (kind)
		{
			case "banner":
				ads.ShowBanner();
				// Reports false when there is no current banner.
				return "banner shown: " + (GoogleMobileAds.Api.BannerView.Current?.IsShown ?? false);
			case "hide":
				ads.HideBanner();
				return "banner shown: " + (GoogleMobileAds.Api.BannerView.Current?.IsShown ?? false);
			case "interstitial":
				// The callback prints the response code. Running the engine for one second lets
				// the wrapped coroutine advance before the elapsed time is read.
				ads.StartCoroutine(Report(ads.ShowInterstitial((s, code) => Console.WriteLine("interstitial " + code))));
				EngineLoop.Run(1);
				return "since last interstitial: " + ads.GetTimeElpasedInterstitial() + " s";
			case "reward":
				ads.StartCoroutine(Report(ads.ShowReward((s, code) => Console.WriteLine("reward " + code))));
				EngineLoop.Run(1);
				return "";
			default:
				return "ad banner|hide|interstitial|reward";
		}
	}

	/// <summary>Runs an ad's coroutine and prints the last value it yields.</summary>
	static IEnumerator Report(IEnumerator show)
	{
		// Each yielded value is passed on so the engine waits on it exactly as it would on the
		// ad's own coroutine.
		object last = null;
		while (show.MoveNext())
		{
			last = show.Current;
			yield return last;
		}
		Console.WriteLine("ad done, last yield: " + (last ?? "null"));
	}

	/// <summary>What the screen shows.</summary>
	public static string Look()
	{
		var enemy = BaseEnemy.main;
		var battle = BattleManager.main;
		var lasers = enemy.GetComponent<BulletManager>().lasers;
		// Adds a bracketed tag only for objects that are active in the hierarchy.
		string Shown(GameObject g, string what) => g.activeInHierarchy ? " [" + what + "]" : "";
		// The message text appears only while the window is visible.
		return "enemy: " + enemy.enemyName.text + "  HP " + enemy.hpSlider.value + "/" + enemy.hpSlider.maxValue
			+ (enemy.enemyDamage.enabled ? "  damage " + enemy.enemyDamage.text : "")
			+ "\nmessage: " + (battle.messageWindow.activeInHierarchy ? enemy.enemyMessage.text : "")
			+ (enemy.iconImage.gameObject.activeInHierarchy ? " (next)" : "")
			+ "\nplayer: " + battle.hpText.text + " at " + battle.pcPosition.position + "  power " + battle.GetPower()
			+ "  " + battle.turnText.text + (BattleManager.isDeath ? "  dead" : "")
			+ "\nlasers: " + lasers.Count + string.Concat(lasers.Select(l => "\n  " + (l.isFlying ? "flying" : "warning") + " at " + l.transform.position + " width " + l.weight))
			+ "\nmusic: " + (AudioManager.Instance.PlayingBGM() ?? "none")
			+ Shown(enemy.icon1, "swipe hint") + Shown(enemy.icon2, "target spot at " + enemy.icon2.transform.position) + Shown(enemy.icon3, "approach hint")
			+ Shown(battle.gameOver, "game over: continue") + Shown(enemy.skipButton.gameObject, "skip")
			+ Shown(enemy.endroll.gameObject, "end roll") + Shown(enemy.stageResult, "stage result");
	}
}
