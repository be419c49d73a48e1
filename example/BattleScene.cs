// The Battle scene, laid out as the scene file would: Unity scenes aren't written here, so this
// builds the same objects and references each time the scene loads.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Builds the Battle scene's objects in code each time a scene named "Battle" loads. Start hooks
/// the load event, stores the stage and loads the scene, and OnSceneLoaded then calls Build. Build
/// makes a 720 x 1280 canvas of UI objects through Make and Add, then wires them into the fields of
/// one BaseEnemy, BattleManager and BulletManager that share a single "Enemy" object. Those three
/// find one another through GetComponent on that object, so they must stay together.
/// </summary>
public static class BattleScene
{
	/// <summary>Loads the Battle scene at the given stage (BaseEnemy.enemyNumber).</summary>
	public static void Start(int stage)
	{
		// Removing the handler before adding it keeps exactly one subscription, so calling Start
		// again does not run Build twice for one load.
		SceneManager.sceneLoaded -= OnSceneLoaded;
		SceneManager.sceneLoaded += OnSceneLoaded;
		// The static stage is set before LoadScene, so it is already in place when the new scene's
		// objects are built.
		BaseEnemy.enemyNumber = stage;
		SceneManager.LoadScene("Battle");
	}

	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// The handler stays subscribed, so every later load of "Battle" rebuilds the scene, and
		// loads of other scenes are ignored.
		if (scene.name == "Battle")
			Build();
	}

	/// <summary>
	/// The object is placed by anchoredPosition relative to its parent. With w and h left at 0 its
	/// rect has no size, and active false leaves it hidden until battle code shows it.
	/// </summary>
	static GameObject Make(string name, Transform parent, float x, float y, float w = 0, float h = 0, bool active = true)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		var rt = (RectTransform)go.transform;
		rt.anchoredPosition = new Vector2(x, y);
		rt.sizeDelta = new Vector2(w, h);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent, float x, float y, float w = 0, float h = 0, bool active = true) where T : Component, new()
	{
		return Make(name, parent, x, y, w, h, active).AddComponent<T>();
	}

	/// <summary>
	/// Names the sprites from name_0 to name_(count-1); for example, Frames("walk", 4) gives walk_0
	/// to walk_3.
	/// </summary>
	static Sprite[] Frames(string name, int count) =>
		Enumerable.Range(0, count).Select(i => new Sprite(name + "_" + i)).ToArray();

	/// <summary>A 720 x 1280 canvas centred on (0, 0); the play area is 600 x 600 below the enemy.</summary>
	static void Build()
	{
		var canvas = Make("Canvas", null, 0, 0, 720, 1280).transform;
		// The enemy's object is not under the canvas, and it carries all three managers.
		var enemyObj = new GameObject("Enemy");
		var enemy = enemyObj.AddComponent<BaseEnemy>();
		var battle = enemyObj.AddComponent<BattleManager>();
		var bullets = enemyObj.AddComponent<BulletManager>();

		// Each stage script is loaded from Resources/CSV, and a missing one leaves its field null.
		enemy.csvTutorial = Resources.Load<TextAsset>("CSV/Tutorial");
		enemy.csvEnemy1 = Resources.Load<TextAsset>("CSV/Enemy1");
		enemy.csvEnemy2 = Resources.Load<TextAsset>("CSV/Enemy2");
		enemy.csvEnemy3 = Resources.Load<TextAsset>("CSV/Enemy3");
		enemy.csvEnemy4 = Resources.Load<TextAsset>("CSV/Enemy4");
		enemy.csvEnemy5 = Resources.Load<TextAsset>("CSV/Enemy5");
		enemy.csvEnd = Resources.Load<TextAsset>("CSV/End");
		// Holds 7 * 7 = 49 sprites, named enemy_0 to enemy_48.
		enemy.atlas = new SpriteAtlas(Enumerable.Range(0, 7 * 7).Select(i => new Sprite("enemy_" + i)));
		enemy.boss_in = Frames("boss_in", 5);
		enemy.boss_out = Frames("boss_out", 5);
		enemy.boss_out2 = Frames("boss_out2", 5);
		enemy.soseiSprite = Frames("sosei", 2);
		enemy.en_Logo = new Sprite("logo_en");
		enemy.jp_Logo = new Sprite("logo_jp");
		enemy.ch_Logo = new Sprite("logo_ch");
		enemy.mask2 = new Sprite("mask2");

		// The image, its ghost, the damage text and the damage effect all sit at (0, 380), so they
		// overlay one another.
		enemy.enemyImage = Add<Image>("EnemyImage", canvas, 0, 380, 300, 300);
		enemy.enemyImage.gameObject.AddComponent<ShakeTransform>();
		enemy.enemyGhost = Add<Image>("EnemyGhost", canvas, 0, 380, 300, 300, false);
		enemy.enemyDamage = Add<Text>("EnemyDamage", canvas, 0, 380, 200, 60);
		enemy.enemyDamage.gameObject.AddComponent<ShakeTransform>();
		enemy.enemyDamageEffectObj = Make("DamageEffect", canvas, 0, 380);
		enemy.enemyInfo = Add<CanvasGroup>("EnemyInfo", canvas, 0, 580, 500, 80);
		enemy.enemyInfo.gameObject.AddComponent<ShakeTransform>();
		// The name and the HP bar are children of EnemyInfo, so they move with it.
		enemy.enemyName = Add<Text>("EnemyName", enemy.enemyInfo.transform, 0, 25, 400, 30);
		enemy.hpSlider = Add<Slider>("EnemyHP", enemy.enemyInfo.transform, 0, -10, 400, 20);
		// The bar starts full, at 10000 out of 10000.
		enemy.hpSlider.maxValue = 10000;
		enemy.hpSlider.value = 10000;
		enemy.signParent = Make("Signs", enemy.enemyInfo.transform, 0, -10, 400, 20).transform;
		// The Signs rect matches the HP bar, 400 wide and centred, so the hidden Sign template at
		// x -200 starts at the bar's left edge.
		enemy.sign = Add<Image>("Sign", enemy.signParent, -200, 0, 4, 20, false);
		enemy.logoImage = Add<Image>("Logo", canvas, 0, 620, 200, 40);

		// The same window is handed to BattleManager.messageWindow, so HideMessage hides the
		// message and its next icon together.
		var window = Make("MessageWindow", canvas, 0, 150, 680, 120);
		enemy.enemyMessage = Add<Text>("Message", window.transform, 0, 0, 640, 100);
		enemy.iconImage = Add<Image>("NextIcon", window.transform, 300, -40, 30, 30, false);

		// The area is 600 x 600 and centred at y -250, so it spans y -550 to 50.
		// BattleManager.Update keeps the player inside it, and BulletManager places lasers in it.
		var area = (RectTransform)Make("PlayArea", canvas, 0, -250, 600, 600).transform;
		enemy.laserMask = area.gameObject.AddComponent<SpriteMask>();
		// BattleManager moves PlayerPosition rather than the Player object, which starts 150 below
		// the area's centre.
		var pcPosition = Make("PlayerPosition", area, 0, -150).transform;
		var pc = Make("Player", pcPosition, 0, 0, 48, 48);
		enemy.playerPosition = pcPosition;
		enemy.playerImage = pc.AddComponent<Image>();
		var anime = pc.AddComponent<PlayerAnimation>();
		anime.walk = Frames("walk", 4);
		anime.flash = Frames("flash", 4);
		anime.attack = Frames("attack", 5);
		anime.down = Frames("down", 3);
		anime.death = Frames("death", 5);
		pc.AddComponent<ShakeTransform>();
		// A hidden template. BulletManager.Create copies it under the play area and activates each
		// copy.
		var laser = Make("Laser", area, 0, 0, 10, 100, false);
		laser.AddComponent<Image>();
		laser.AddComponent<LaserManager>();
		enemy.icon1 = Make("SwipeHint", area, 0, 0, 200, 60, false);
		enemy.icon2 = Make("TargetSpot", area, 150, 100, 40, 40, false);
		enemy.icon3 = Make("ApproachHint", canvas, 0, 60, 300, 60, false);

		enemy.battleEffectCanvasObject = Make("BattleEffectCanvas", canvas, 0, 0, 720, 1280, false);
		enemy.be = Add<Image>("BossInEffect", canvas, 0, 380, 400, 400, false).gameObject.AddComponent<BattleEffector>();
		enemy.omoide = Add<Image>("Omoide", canvas, 0, 0, 720, 1280, false);
		enemy.omoide_white = Add<Image>("OmoideWhite", canvas, 0, 0, 720, 1280, false);
		enemy.cut1 = Make("Cut1", canvas, 0, 380, 300, 150, false);
		enemy.cut2 = Make("Cut2", canvas, 0, 380, 300, 150, false);
		enemy.hanareruLogo = Make("EndLayer", canvas, 0, 0).transform;
		// Centred at -1640 and 2000 tall, the roll's top edge is at -1640 + 1000 = -640, which is
		// the canvas's bottom edge, so it starts just off screen.
		enemy.endroll = (RectTransform)Make("EndRoll", canvas, 0, -1640, 720, 2000, false).transform;
		enemy.dev = (RectTransform)Make("DevCredit", enemy.endroll, 0, 0, 400, 60).transform;

		enemy.staff_black = Add<Image>("StaffBlack", canvas, 0, 0, 720, 1280, false);
		var staffArea = Make("StaffArea", canvas, 0, 0, 720, 1280).transform;
		enemy.staff_laser = Make("StaffLaser", staffArea, 0, 0, 10, 200, false);
		enemy.staff_laser.AddComponent<Image>();
		enemy.staff_laser.AddComponent<LaserManager>();
		enemy.logos = new[] { "LogoA", "LogoB" }.Select(n => Add<CanvasGroup>(n, canvas, 0, 0, 400, 200, false)).ToArray();
		// Program's skip command needs this group both active and blocking raycasts.
		enemy.skipButton = Add<CanvasGroup>("SkipButton", canvas, 280, 580, 120, 60, false);
		enemy.stageResult = Make("StageResult", canvas, 0, 0, 600, 800, false);

		battle.pc = pc;
		battle.pcPosition = pcPosition;
		// BattleManager.Start turns this toggle on for the last battle.
		battle.muteki = Add<Toggle>("Muteki", canvas, -300, 600, 40, 40);
		battle.hpText = Add<Text>("PlayerHP", canvas, -250, -600, 200, 40);
		battle.hpText.text = "HP: 1";
		// The starting label matches AddTurnCnt's format, "TURN " + (turnCntStage + 1), with the
		// count at 0.
		battle.turnText = Add<Text>("Turn", canvas, 250, 500, 200, 40);
		battle.turnText.text = "TURN 1";
		battle.buttons = new[] { Make("MenuButton", canvas, 300, -600, 80, 60) };
		battle.messageWindow = window;
		battle.gameOver = Make("GameOver", canvas, 0, 0, 600, 400, false);
		// SetDestroyPosition moves the player's holder to this point.
		battle.destroyPosition = Make("DestroyPosition", canvas, 0, 200).transform;

		// BulletManager needs the laser template and the play area for every laser it creates.
		bullets.laser = laser;
		bullets.moverect = area;

		// Program's ad command reaches this manager through AdmobManager.Instance.
		new GameObject("AdmobManager").AddComponent<AdmobManager>();
		var animated = new GameObject("TitleAnimation");
		animated.AddComponent<Animator>();
		animated.AddComponent<AnimatorTime>();
	}
}
