/*
 * Runs one enemy battle from a CSV script chosen for each stage. Awake uses the static enemyNumber
 * to pick a TextAsset and parses each row into a Data entry in the static dictionary. The Run
 * coroutine then carries out rows one at a time according to their func command. FixedUpdate
 * starts Run again whenever it is not running, so the script advances through a shared index and
 * goes back to row 0 after the last row; jump commands move that index. HP, damage counting, boss
 * entry and exit, staff roll, ending and tutorial steps are all script commands. OnGameOverStop
 * and Revival pause and resume the same stored enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityEngine.U2D;

/// <summary>
/// 敵に関するすべて
/// </summary>
[DefaultExecutionOrder(0)]
public class BaseEnemy : DataBase {

    public Sprite[] boss_in;                // 2個目復活イラスト
    public Sprite[] boss_out;               // 2個目
    public Sprite[] boss_out2;              // 最後
    public TextAsset csvTutorial;           // チュートリアル
    /// <summary>
    /// Stage scripts for enemyNumber 1 to 5; Awake lists them between csvTutorial and csvEnd.
    /// </summary>
    public TextAsset csvEnemy1;
    public TextAsset csvEnemy2;
    public TextAsset csvEnemy3;
    public TextAsset csvEnemy4;
    public TextAsset csvEnemy5;
    public TextAsset csvEnd;                    // 最後
    /// <summary>
    /// Indexes both csvData in Awake and the bgm array. Because it is static it survives a scene
    /// reload, and GoBoss depends on that.
    /// </summary>
    public static int enemyNumber = 2;         // 次のステージ敵

    // データロード用
    public static Dictionary<int, Data> data = new Dictionary<int, Data>();
    public class Data {
        public int id;
        public string func;
        public DataName dataname;
        public DataMessage datames;
        public DataJump datajump;
        public DataJumpif datajumpif;
        public DataJumpif2 datajumpif2;
        public DataJumpif3 datajumpif3;
        public DataAttack dataattack;
        public DataAttackFront dataattackfront;
        public DataGraphic datagraphic;
        public DataHP datahp;
        public DataMuteki datamuteki;

        public Data() {
            id = cnt;

            // Concatenating with string.Empty turns the cell object into text, and a null cell
            // becomes an empty string, so the switch always compares strings.
            func = string.Empty + cells[0];
            switch (func) {
                case "@muteki": datamuteki = new DataMuteki(); break;
                case "@hp": datahp = new DataHP(); break;
                case "@graphic": datagraphic = new DataGraphic(); break;           //まとめて
                case "@flash": break;
                case "@name": dataname = new DataName(); break;
                case "@message": datames = new DataMessage(); break;
                case "@jump": datajump = new DataJump(); break;
                case "@jump_if": datajumpif = new DataJumpif(); break;
                case "@jump_if2": datajumpif2 = new DataJumpif2(); break;
                case "@jump_if3": datajumpif3 = new DataJumpif3(); break;
                case "@attack": dataattack = new DataAttack(); break;
                case "@attack_front": dataattackfront = new DataAttackFront(); break;
            }

            cnt++;
        }
    }

    public class DataName {
        public int textID;
        public DataName() {
            textID = CsvReader.Int(cells[1]);
        }
    }

    public class DataMessage {
        public int textID;
        public int type;
        public DataMessage() {
            textID = CsvReader.Int(cells[1]);
            type = CsvReader.Int(cells[2]);
        }
    }

    public class DataJump {
        public string text;
        public DataJump() {
            text = string.Empty + cells[1];
        }
    }

    public class DataHP {
        public int hp;
        public DataHP() {
            hp = CsvReader.Int(cells[1]);
        }
    }

    public class DataMuteki {
        public int muteki;
        public DataMuteki() {
            muteki = CsvReader.Int(cells[1]);
        }
    }

    public class DataGraphic {
        public int gid;
        public DataGraphic() {
            gid = CsvReader.Int(cells[1]);
        }
    }

    public class DataAttack {
        public int type;            //敵の攻撃パターン
        public int sideDir;         // 円の方向
        public int sidePos;         // 円の位置
        public int sidePosAdd;      // 円の位置 ランダム
        public int bulletDir;       // 弾の方向
        public int bulletDirAdd;    // 弾の方向 ランダム
        public float wait;           // 次に行くまでの時間

        public float speedrate;     // レーザーの速度 
        public int weight;          // レーザーの重さ
        public int length;          // レーザーの長さ

        public DataAttack() {
            type = CsvReader.Int(cells[1]);
            sideDir = CsvReader.Int(cells[2]);
            sidePos = CsvReader.Int(cells[3]);
            sidePosAdd = CsvReader.Int(cells[4]);
            bulletDir = CsvReader.Int(cells[5]);
            bulletDirAdd = CsvReader.Int(cells[6]);
            wait = CsvReader.Float(cells[7]);
            speedrate = CsvReader.Float(cells[8]);
            weight = CsvReader.Int(cells[9]);
            length = CsvReader.Int(cells[10]);
        }
    }


    public class DataAttackFront {
        public int weight;
        public int length;
        public float speedrate;
        public float left;
        public float right;
        public int max;
        public int order;
        public int pc;
        public float wait;
        public DataAttackFront() {
            weight = CsvReader.Int(cells[1]);
            length = CsvReader.Int(cells[2]);
            speedrate = CsvReader.Float(cells[3]);
            left = CsvReader.Float(cells[4]);
            right = CsvReader.Float(cells[5]);
            max = CsvReader.Int(cells[6]);
            order = CsvReader.Int(cells[7]);
            wait = CsvReader.Float(cells[8]);
            pc = CsvReader.Int(cells[9]);
        }
    }

    public class DataJumpif {
        public int min;
        public int max;

        public List<string> rabel = new List<string>();                                   // 対象ラベル
        public List<float> percent = new List<float>();                                         // 確率

        public DataJumpif() {
            string[] w = (cells[1] as string).Split('=');
            min = int.Parse(w[1].Replace("%", string.Empty));
            w = (cells[2] as string).Split('=');
            max = int.Parse(w[1].Replace("%", string.Empty));

            for (int i = 3; i < cells.Count - 1; i++) {
                if (string.Empty + cells[i] == string.Empty) {
                    break;
                }

                w = (cells[i] as string).Split('=');
                rabel.Add(w[0]);
                percent.Add(int.Parse(w[1].Replace("%", string.Empty)));
            }
        }
    }

    public class DataJumpif2 {
        public List<string> rabel = new List<string>();                                   // 対象ラベル
        public List<float> percent = new List<float>();                                         //	確率
        public DataJumpif2() {
            string[] w;

            for (int i = 1; i < cells.Count - 1; i++) {
                if (string.Empty + cells[i] == string.Empty) {
                    break;
                }

                w = (cells[i] as string).Split('=');
                rabel.Add(w[0]);
                percent.Add(int.Parse(w[1].Replace("%", string.Empty)));
            }
        }
    }

    public class DataJumpif3 {
        public string rabel;
        public DataJumpif3() {
            rabel = cells[1] as string;
        }
    }

    /// <summary>
	///		Singleton instance
	/// </summary>
	public static BaseEnemy main = null;
    private int hpmax = 10000;
    private int hpnow = 10000;

    public CanvasGroup tutorialCanvasGroup;
    public CanvasGroup enemyInfo;
    public SpriteAtlas atlas;
    public Sprite bossSprite;

    //dic使いたくないけど早さが欲しい
    Dictionary<string, Sprite> clonesprite = new Dictionary<string, Sprite>();                  // 画像キャッシュ

    /// <summary>
    /// 	Awake
    /// </summary>
    void Awake()
    {
        // Static handle; each Awake replaces it with the newest instance.
        main = this;

        // The array order defines enemyNumber: 0 is the tutorial, 1 to 5 are enemy stages and 6 is
        // the ending script. The same order indexes bgm. A value outside 0..6 throws here.
        TextAsset[] csvData = new TextAsset[] { csvTutorial, csvEnemy1, csvEnemy2, csvEnemy3, csvEnemy4, csvEnemy5, csvEnd };
        csvText = csvData[enemyNumber];
        // The static dictionary is replaced before loading, so rows left from a previous scene's
        // stage are not mixed in.
        data = new Dictionary<int, Data>();
        LoadData2(csvText, data);

        // Sets the name id from the first @name row, so OnUpdateLanguage has a name to show when
        // OnEnable fires.
        GetNameInitID();

        enemyDamage.enabled = false;
        enemyDamageEffectObj.SetActive(false);

        // index restarts at row 0. The first sprite is the base frame of the first @graphic id, or
        // enemy_0 when the script has none.
        index = 0;
        enemyImage.sprite = GetSprite("enemy_" + (GetGraphicID() * 7));     // 初期画像
    }

    /// <summary>
    /// Returns the atlas sprite for a name, stored once per key. SpriteAtlas.GetSprite gives a new
    /// Sprite copy on each call, and FixedUpdate asks for frames many times a second, so the cache
    /// keeps one instance per name. A name missing from the atlas gives null, and that null is
    /// cached as well.
    /// </summary>
    Sprite GetSprite(string keyname) {
        if (clonesprite.ContainsKey(keyname)) {
            return clonesprite[keyname];
        }

        Sprite sp = atlas.GetSprite(keyname);       // 複製禁止！！二倍重くなる！
        clonesprite.Add(keyname, sp);
        return sp;
    }

    /// <summary>
    /// Registering the callback and calling it once right away keeps name, message and logo in the
    /// current language, both on first enable and after later switches. OnDisable removes the
    /// registration.
    /// </summary>
    void OnEnable()
    {
        SystemConfig.RegisterChangeLanguageCallback(OnUpdateLanguage);
        OnUpdateLanguage();
    }

    void OnDisable()
    {
        SystemConfig.UnRegisterChangeLanguageCallback(OnUpdateLanguage);
    }

    /// <summary>
    /// Rebuilds every text that depends on language: the enemy name from the current name id, the
    /// message through MessageUpdate, and the logo sprite. Any language other than English or
    /// Japanese falls to ch_Logo.
    /// </summary>
    void OnUpdateLanguage() {
        print(BaseText.data[GetNameID()].text.GetText());
        enemyName.text = BaseText.data[GetNameID()].text.GetText();

        MessageUpdate();

        if (TextLocalize.GetCurrentLanguage() == MyTextLanguage.English) {
            logoImage.sprite = en_Logo;
        } else if (TextLocalize.GetCurrentLanguage() == MyTextLanguage.Japanese) {
            logoImage.sprite = jp_Logo;
        } else {
            logoImage.sprite = ch_Logo;
        }
    }

    /// <summary>
    /// Resumes the battle after game over. The stage BGM restarts; the ending stage, whose entry is
    /// "none", plays the ending track once instead. runcoroutine is the same enumerator that
    /// OnGameOverStop stopped, so StartCoroutine continues it after its last yield instead of
    /// starting from a fresh row. After a win it is null and nothing restarts.
    /// </summary>
    public void Revival() {
        if (bgm[enemyNumber] != "none" ) {
            AudioManager.Instance.OnPlayBGM(bgm[enemyNumber], 1.0f);
        } else {
            AudioManager.Instance.OnOneShotPlayBGM ("ending", 1.0f);
        }
        BattleManager.main.RevivalBGM();

        if (runcoroutine != null) {
            StartCoroutine(runcoroutine);
            print("敵再開");
        }
        print("敵再開_CODE2 " + runcoroutine);

        // The flag is cleared only after the restart, so a resumed @attack wait loop first sees it
        // still set and yields one frame without counting time.
        isGameOverStop = false;
    }

    public void OnGameOverStop() {
        if (!isTutorial) {
            isGameOverStop = true;
            if (runcoroutine != null) {
                StopCoroutine(runcoroutine);
                print("敵停止");
            }
        }
    }

    private void Start()
    {
        if (bgm[enemyNumber] != "none") {
            AudioManager.Instance.OnPlayBGM(bgm[enemyNumber], 1.0f);
        }

        // These LaserManager flags are static and outlast a scene load, so each battle resets them
        // here; script commands change them later.
        LaserManager.isHitCollision = true;
        LaserManager.isYokokuPause = false;
        LaserManager.isPitch = false;
        LaserManager.isSokushiNot = false;

        GetGid();

        BattleManager.turnCntStage = 0;
        BattleManager.maxDamage = 0;
    }

    /// <summary>
    /// One entry per stage in csvData order. "none" marks a stage that starts no looping BGM.
    /// </summary>
    string[] bgm = new string[] { "battle0", "battle1", "battle2", "battle3", "battle4", "battle5", "none" };

    [HideInInspector]
    public bool isStart;

    public GameObject battleEffectCanvasObject;

    public bool CheckTutorial() {
        for (int i = 0; i < data.Count; i++) {
            if ("@tutorial" == data[i].func) {
                GetComponent<BattleManager>().TutorialColor();
                GetComponent<BattleManager>().hpText.text = "HP: " + life;

                isTutorial = true;
                return true;
            }
        }

        return false;
    }

    public bool CheckLastBattle() {
        for (int i = 0; i < data.Count; i++) {
            if ("@lastbattle" == data[i].func) {
                isLastbattle = true;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The running Run enumerator, kept so OnGameOverStop can stop it and Revival can resume that
    /// same instance.
    /// </summary>
    IEnumerator runcoroutine;

    public BattleEffector be;

    /// <summary>
    /// 	Enemy revival.
    /// </summary>
    public IEnumerator EnemyRevival()
    {
        enemyImage.color = new Color(1, 1, 1, 1);
        enemyImage.enabled = true;
        enemyImage.gameObject.SetActive(true);


        Vector3 nowpos = enemyImage.transform.position;
        float dis = 100;
        float sp = 30;
        while (true) {
            enemyImage.transform.position = nowpos + Vector3.down * dis;
            dis -= Time.deltaTime * sp;
            if (dis < 0) break;
            yield return null;
        }
    }


    public GameObject icon1, icon2, icon3;

    public CanvasGroup[] logos;
    int logonum;


    private int messageID;


    private bool isNextButton;

    /// <summary>
    /// isGidUpdate turns on the idle sprite animation once a graphic id is known; gid is the
    /// current graphic id.
    /// </summary>
    bool isGidUpdate;
    int gid;



    /// <summary>
    /// True while a Run is executing, so FixedUpdate never starts a second one.
    /// </summary>
    private bool isRun;

    [HideInInspector]
    public bool isPausePosition;

    public CanvasGroup skipButton;
    /// <summary>
    /// Set by Skip; any Run that starts afterwards exits before reading a row.
    /// </summary>
    private bool isStop;

    

    /// <summary>
    /// Executes script rows starting at index. Each pass computes hpp, runs the command of
    /// data[index], then advances index and wraps to 0 past the last row. isNext is cleared before
    /// each command, so usually one row runs and Run ends, and FixedUpdate starts a new Run on a
    /// following step. Only an attack row with zero wait sets isNext again, chaining the next row
    /// with no frame gap. A func that matches no case, such as a label, just advances index.
    /// </summary>
    IEnumerator Run() {
        if (isStop) {
            yield break;
        }

        if (isRun) {
            yield break;
        }
        isRun = true;

        bool isNext = true;
        while (isNext) {
            int hpp = 0;
            // HP percent truncated toward zero but kept at least 1 while any HP remains, so only a
            // defeated enemy reads 0. With hpmax 10000, hpnow 50 gives 0.5, truncated to 0 and
            // raised to 1; hpnow 3150 gives 31. It is taken once per row, before the command
            // changes HP.
            if (hpnow > 0) {
                hpp = (int)(((float)hpnow / hpmax) * 100.0f);
                if (hpp <= 0) {
                    hpp = 1;
                }
            }

            {
                isNext = false;

                switch (data[index].func) {
                    // @turn_pc, the player's attack turn: it waits until every laser has cleared,
                    // turns muteki off, plays the flash and attack animations, and then applies
                    // BattleManager's power as damage.
                    case "@turn_pc":
                        while (GetComponent<BulletManager>().lasers.Count != 0) {
                            yield return null;
                        }

                        yield return new WaitForSeconds(1.4f);
                        BattleManager.main.muteki.isOn = false;
                        BattleManager.main.isMutekiBreak = true;

                        

                        yield return null;


                        // Fixed text id for the turn; if BaseText has no entry for it,
                        // MessageUpdate leaves the old text in place.
                        messageID = 11203;
                        MessageUpdate();
                        


                        yield return new WaitForSeconds (1.0f);

                        AudioManager.Instance.OnPlaySE ("Turn_player");
                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.flash);
                        while (true) {
                            if (BattleManager.main.pc.GetComponent<PlayerAnimation>().Fin()) break;
                            yield return null;
                        }

                        


                        enemyDamageEffectObj.SetActive (true);
                        AudioManager.Instance.OnPlaySE ("Hit_player_atk");
                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.attack);
                        while (true) {
                            if (BattleManager.main.pc.GetComponent<PlayerAnimation>().Fin()) break;
                            yield return null;
                        }
                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.walk);

                        int damageTarget = BattleManager.main.GetPower();
                        BattleManager.main.AddTotalPowerSub();

                        // damageTarget is the whole hit; truehp is the HP after it, with a floor
                        // of 0.
                        int truehp = hpnow - damageTarget;

                        if (truehp < 0) {
                            truehp = 0;
                        }

                        // The count-up uses at most 20 ticks. With damageTarget 45, cutnum is 20
                        // and each tick is 2.25: the integer display rises by 2 to 40, the slider
                        // falls 2.25 per tick for the full 45, and the exact 45 is written after
                        // the loop. Damage of 0 or less skips the loop, so its division never
                        // runs.
                        int cutnum = damageTarget;

                        if (cutnum > 20) {
                            cutnum = 20;
                        }

                        float hpsub = hpnow;

                        int hpp2 = 0;
                        if (truehp > 0) {
                            hpp2 = (int)(((float)truehp / hpmax) * 100.0f);
                            if (hpp2 <= 0) {
                                hpp2 = 1;
                            }
                        }

                        // Shake strength follows the HP percent after the hit, worked out like
                        // hpp: above 30 gives a light shake, otherwise a longer and stronger one.
                        if (hpp2 > 30)
                        {
                            enemyImage.GetComponent<ShakeTransform>().Shake(1, 15, 0);
                            enemyInfo.GetComponent<ShakeTransform>().Shake(1, 15, 0);
                            enemyDamage.GetComponent<ShakeTransform>().Shake(1, 15, 0);
                        }
                        else
                        {
                            enemyImage.GetComponent<ShakeTransform>().Shake(1.6f, 20, 0);
                            enemyInfo.GetComponent<ShakeTransform>().Shake(1.6f, 20, 0);
                            enemyDamage.GetComponent<ShakeTransform>().Shake(1.6f, 20, 0);
                        }


                        

                        yield return new WaitForSeconds(0.5f);

                        enemyDamage.enabled = true;

                        float damage = 0;
                        enemyDamage.text = string.Empty + damage;

                        // isAnimeStop keeps FixedUpdate from overwriting the hurt sprite (offset
                        // 2) while the damage counts up.
                        isAnimeStop = true;

                        enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 2));
                        StartCoroutine (TextAnime (enemyDamage));

                        for (int i = 0; i < cutnum; i++) {
                            BattleManager.main.PowerDown((int)((float)damageTarget / cutnum));

                            damage += (int)((float)damageTarget / cutnum);

                            if (damage > damageTarget) {
                                damage = damageTarget;
                            }

                            enemyDamage.text = string.Empty + (int)(damage);

                            hpsub -= (float)damageTarget / cutnum;
                            if (hpsub < 0) {
                                hpsub = 0;
                            }
                            hpSlider.value = hpsub;

                            yield return new WaitForSeconds(0.03f);
                        }

                        // After the ticks, the display and HP are set to their exact values,
                        // removing the rounding left by integer ticks.
                        BattleManager.main.PowerInit();

                        enemyDamage.text = string.Empty + damageTarget;

                        hpnow = truehp;

                        hpSlider.value = hpnow;

                        // Defeat: results are saved before the exit animations, and Lose and Win
                        // run side by side. Outside the tutorial this coroutine stops itself and
                        // clears runcoroutine, so Revival cannot restart it. In the tutorial it
                        // waits 3 seconds and the script goes on, because FixedUpdate keeps
                        // running the tutorial even at zero HP.
                        if (hpnow <= 0) {
                            BattleManager.main.AddTotalPower();

                            print("勝利");
                            SaveData.Instance.rush.SetDefeatTurn(enemyNumber, BattleManager.turnCntStage + 1, false);
                            SaveData.Instance.rush.SetMaxDamage(enemyNumber, BattleManager.maxDamage, false);
                            if (isTutorial) {
                                SaveData.Instance.main.SetFinishedTutorial();
                            }

                            SaveData.Instance.Save();

                            StartCoroutine (Lose ());
                            StartCoroutine(Win());


                            if (isTutorial) {
                                yield return new WaitForSeconds(3);
                            } else {
                                StopCoroutine(runcoroutine);
                                runcoroutine = null;
                                yield break;
                            }

                            break;
                        }


                        // The enemy survived the hit: the damage number is hidden after 1.6 s, the
                        // idle animation resumes and the turn is counted.
                        yield return new WaitForSeconds(1.6f);
                        enemyDamage.enabled = false;

                        enemyDamageEffectObj.SetActive(false);
                        yield return null;

                        isAnimeStop = false;

                        BattleManager.main.AddTurnCnt();




                        break;


                    // @flash, the enemy's turn cue. A ghost copy of the current sprite grows from
                    // scale 1 to 2.5 in 12 steps while its alpha falls from 1 to 0; step i = 11
                    // gives 1 + 1.5 and alpha 0. The sprite then blinks three times between
                    // offsets 5 and 0, or between 6 and 2 when hpp is 30 or less.
                    case "@flash":
                        isAnimeStop = true;

                        AudioManager.Instance.OnPlaySE ("Turn_enemy");

                        enemyGhost.gameObject.SetActive(true);
                        enemyGhost.sprite = enemyImage.sprite;

                        int kaisu = 12;
                        for (int i = 0; i < kaisu; i++) {
                            float scale = 1 + ((1.5f / (kaisu - 1)) * i);
                            enemyGhost.rectTransform.localScale = new Vector3(scale, scale, 1);
                            enemyGhost.color = new Color(1, 1, 1, 1.0f - ((1.0f / (kaisu - 1)) * i));
                            yield return new WaitForSeconds(0.03f);
                        }

                        kaisu = 3;
                        for (int i = 0; i < kaisu; i++) {
                            if(hpp > 30) {
                                enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 5));
                                yield return new WaitForSeconds(0.1f);
                                enemyImage.sprite = GetSprite("enemy_" + (gid * 7));
                                yield return new WaitForSeconds(0.1f);
                            } else {
                                enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 6));
                                yield return new WaitForSeconds(0.1f);
                                enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 2));
                                yield return new WaitForSeconds(0.1f);
                            }
                        }


                        isAnimeStop = false;
                        break;


                    // @wait_swipe holds until the player has moved more than 10 units from where
                    // it stood when the row began; Vector2.Distance ignores z.
                    case "@wait_swipe":
                        Vector3 pos0 = playerPosition.position;


                        while (true) {
                            if (Vector2.Distance(pos0, playerPosition.position) > 10) {
                                break;
                            }
                            yield return null;

                        }

                        print("@wait_swipe " + pos0);
                        print("@wait_swipe " + playerPosition.position);
                        print("@wait_swipe " + Vector2.Distance(pos0, playerPosition.position));

                        break;

                    // @wait_approach waits until the player is within 10 units of icon2, then
                    // snaps it onto icon2's x and y while keeping its own z, and sets
                    // isPausePosition.
                    case "@wait_approach":
                        while (true) {
                            if (Vector2.Distance(icon2.transform.position, playerPosition.position) < 10) {
                                float z = playerPosition.position.z;
                                float x = icon2.transform.position.x;
                                float y = icon2.transform.position.y;

                                playerPosition.position = new Vector3(x, y, z);

                                isPausePosition = true;

                                print(Vector2.Distance(icon2.transform.position, playerPosition.position));

                                break;
                            }
                            yield return null;
                        }

                        break;

                    // @icon1 to @icon3 each toggle a hint icon. A visible icon is hidden after a
                    // delay of 1, 1 or 3 seconds, and a hidden one appears at once. Hiding icon3
                    // also clears isPausePosition.
                    case "@icon1":
                        if (icon1.activeInHierarchy) {
                            yield return new WaitForSeconds(1);
                            icon1.SetActive(false);
                        }else {
                            icon1.SetActive(true);
                        }
                        break;

                    case "@icon2":
                        if (icon2.activeInHierarchy) {
                            yield return new WaitForSeconds(1);
                            icon2.SetActive(false);
                        } else {
                            icon2.SetActive(true);
                        }
                        break;

                    case "@icon3":
                        if (icon3.activeInHierarchy) {
                            yield return new WaitForSeconds(3);
                            icon3.SetActive(false);
                            isPausePosition = false;

                        } else {
                            icon3.SetActive(true);
                        }
                        break;

                    case "@pitch_no":
                        print("プ音切る");
                        LaserManager.isPitch = true;
                        break;

                    case "@pitch_yes":
                        print("プ音いれる");
                        LaserManager.isPitch = false;
                        break;

                    // @tutorial repeats CheckTutorial's setup while the script runs, and also sets
                    // LaserManager.isSokushiNot.
                    case "@tutorial":
                        GetComponent<BattleManager>().TutorialColor();
                        GetComponent<BattleManager>().hpText.text = "HP: " + life;

                        LaserManager.isSokushiNot = true;
                        isTutorial = true;
                        break;

                    // @boss_in plays the BattleEffector effect, then resets the stage for the
                    // boss: the name is refreshed, HP markers are hidden, HP goes back to full,
                    // the turn text is hidden, and the sprite returns to the current gid's base
                    // frame at the centre. After BattleManager's start effect, the BGM switches to
                    // bgm[4] whatever the stage is.
                    case "@boss_in":
                        yield return new WaitForSeconds (0.5f);

                        yield return be.OnEffect ();

                        be.gameObject.SetActive (false);
                        enemyName.text = BaseText.data[GetNameID()].text.GetText();

                        foreach ( Image sign in signs ) {
                            sign.gameObject.SetActive (false);
                        }

                        hpSlider.value = hpmax;

                        print ("@boss_in");

                        BattleManager.main.turnText.enabled = false;

                        hpnow = hpmax;

                        LaserManager.isSokushiNot = false;

                        enemyImage.sprite = GetSprite("enemy_" + (gid * 7));

                        enemyImage.rectTransform.anchoredPosition = Vector3.zero;

                        yield return BattleManager.main.StartEffect( true );

                        AudioManager.Instance.OnPlayBGM (bgm [ 4]);

                        isAnimeStop = false;
                        print ("@boss_in end");
                        break;

                    // @wait_death holds the script until BattleManager.isDeath turns true.
                    case "@wait_death":
                        while ( !BattleManager.isDeath ) {
                            yield return null;
                        }
                        break;

                    case "@wait":
                        yield return new WaitForSeconds(1);
                        break;

                    // @boss_out shows 0 HP, then plays the boss_out frames, each waiting 1/(Length
                    // - 1) s; five frames wait 0.25 s each, 1.25 s in all. Setting alpha to 0 then
                    // hides the enemy.
                    case "@boss_out":
                        print("@staff ppp");
                        GetComponent<BattleManager>().hpText.text = "HP: " + 0;

                        yield return new WaitForSeconds(1.5f);

                        AudioManager.Instance.OnPlaySE("move");

                        isAnimeStop = true;
                        enemyImage.color = new Color(1, 1, 1, 1);
                        for (int i = 0; i < boss_out.Length; i++)
                        {
                            enemyImage.sprite = boss_out[i];
                            yield return new WaitForSeconds(1.0f / (boss_out.Length - 1));
                        }
                        enemyImage.color = new Color(1, 1, 1, 0);

                        yield return new WaitForSeconds(1);
                        break;

                    // @boss_out2 uses the same frame playback with boss_out2 and a different
                    // sound.
                    case "@boss_out2":

                        AudioManager.Instance.OnPlaySE("escape");

                        isAnimeStop = true;
                        enemyImage.color = new Color(1, 1, 1, 1);
                        for (int i = 0; i < boss_out2.Length; i++) {
                            enemyImage.sprite = boss_out2[i];
                            yield return new WaitForSeconds(1.0f / (boss_out2.Length - 1));
                        }
                        enemyImage.color = new Color(1, 1, 1, 0);

                        yield return new WaitForSeconds(1);
                        break;

                    // @endroll, the ending sequence. omoide_white fades in over 8 steps with alpha
                    // i/7, reaching 1 at i = 7, then omoide fades in over about 0.7 s, the enemy
                    // is hidden, and cut1 and cut2 appear. After the player's last attack, cut1
                    // slides left, both pieces drop, the player falls and dies, and endroll
                    // scrolls.
                    case "@endroll":
                        BattleManager.main.isMutekiBreak = true;
                        yield return null;
                        BattleManager.isNotMoveCtrl = true;
                        playerImage.GetComponent<PlayerAnimation>().speedRate = 1;
                        omoide_white.gameObject.SetActive(true);
                        omoide_white.color = new Color(1, 1, 1, 0);
                        for (int i = 0; i < 8; i++) {
                            float alpha = (1.0f / 7) * i;
                            omoide_white.color = new Color(1, 1, 1, alpha);
                            yield return new WaitForSeconds(0.03f);
                        }

                        omoide.gameObject.SetActive(true);
                        omoide.color = new Color (1, 1, 1, 0);
                        for (int i = 0; i < 8; i++) {
                            float alpha = (1.0f / 7) * i;
                            omoide.color = new Color(1, 1, 1, alpha);
                            yield return new WaitForSeconds(0.1f);
                        }

                        omoide_white.gameObject.SetActive(false);

                        enemyImage.gameObject.SetActive(false);

                        cut1.SetActive(true);
                        cut2.SetActive(true);

                        yield return new WaitForSeconds(2);

                    BattleManager.main.SetDestroyPosition();
                        for (int i = 0; i < 8; i++) {
                            float alpha = (1.0f / 7) * i;
                            omoide.color = new Color(1, 1, 1, 1- alpha);
                            yield return new WaitForSeconds(0.1f);
                        }
                        omoide.gameObject.SetActive(false);

                        AudioManager.Instance.OnPlaySE("Hit_player_atk");
                        BattleManager.main.pc.GetComponent<PlayerAnimation>().isLastStop = true;
                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.attack);
                        while (true) {
                            if (BattleManager.main.pc.GetComponent<PlayerAnimation>().Fin()) break;
                            yield return null;
                        }
                        

                        // cut1 steps to x = -1.818... * i, reaching -20 at i = 11, so it moves 20
                        // units left in 12 steps of 0.2 s.
                        for (int i = 0; i < 12; i++) {
                            Vector3 pos = cut1.transform.localPosition;
                            pos.x = -1.8181818f * i;
                            cut1.transform.localPosition = pos;
                            yield return new WaitForSeconds(0.2f);
                        }
                        yield return new WaitForSeconds(0.6f);

                        // Both pieces sink at 100 units per second until cnt, growing 20 per
                        // second, passes 30: about 1.5 s and 150 units. The ten steps that follow
                        // add 10/3 units each, about 33 more.
                        float cnt = 0;

                        while (true) {
                            cut1.transform.position += Vector3.down * Time.deltaTime * 100;
                            cut2.transform.position += Vector3.down * Time.deltaTime * 100;

                            cnt += Time.deltaTime * 20;
                            if (cnt > 30) {
                                break;
                            }
                            yield return null;
                        }

                        for (int i = 0; i < 10; i++) {
                            cut1.transform.position += Vector3.down * 10 / 3;
                            cut2.transform.position += Vector3.down * 10 / 3;
                            yield return new WaitForSeconds(0.04f);
                        }

                        yield return new WaitForSeconds(1);

                        playerImage.GetComponent<ShakeTransform>().Shake(1, 2, 1);

                        yield return new WaitForSeconds(1);

                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.down);

                        yield return new WaitForSeconds(2);

                        BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.death);

                        yield return new WaitForSeconds(4);

                        // endroll travels its own height plus 480 units in 685 steps, each waiting
                        // 70/685 s (about 0.102 s), so the scroll takes about 70 s. The player
                        // position object is moved under hanareruLogo, keeping its world position,
                        // and is pushed up by the same amount each step.
                        float allsize = endroll.rect.height + 480;
                        float endrolltime = 70;
                        float framemax = 685;
                        bool hanareru = false;
                        endroll.gameObject.SetActive(true);
                        BattleManager.main.HideButton();

                        RectTransform pcpos = BattleManager.main.pcPosition.GetComponent<RectTransform>();
                        BattleManager.main.pcPosition.transform.SetParent (hanareruLogo, true);

                        for (int i = 0; i < framemax; i++) {
                            pcpos.anchoredPosition += (Vector2.up * allsize) / framemax;
                            endroll.anchoredPosition += (Vector2.up * allsize) / framemax;

                            yield return new WaitForSeconds(endrolltime / framemax);

                            // The first time dev's world y rises above 0, it is reparented under
                            // hanareruLogo with its world position kept, and SetBoolEndTap is
                            // called; hanareru makes this happen only once.
                            if (!hanareru) {
                                if (dev.position.y > 0) {
                                    hanareru = true;
                                    dev.gameObject.transform.SetParent(hanareruLogo, true);
                                    BattleManager.main.SetBoolEndTap();
                                }
                            }


                        }

                        break;

                    // @lastrun begins the final phase. The player animation runs at double speed,
                    // the laser mask changes, and the enemy fades in over 8 steps of 1/7 s,
                    // reaching alpha 1 at i = 7 after about 1.14 s. Setting isLastAttack makes
                    // FixedUpdate count lastAttackCnt and call SetLastBattlePosition, and
                    // @jump_if3 waits for that count to pass lastBattleTime.
                    case "@lastrun":
                        isAnimeStop = false;
                        playerImage.GetComponent<PlayerAnimation>().speedRate = 2;

                        laserMask.sprite = mask2;

                        yield return new WaitForSeconds(2);



                        for (int i = 0; i < 8; i++) {
                            float alpha = 0.14285714f * i;
                            enemyImage.color = new Color(1, 1, 1, alpha);

                            yield return new WaitForSeconds(0.14285714f);
                        }

                        yield return new WaitForSeconds(1);

                        playerImage.GetComponent<PlayerAnimation>().speedRate = 2;

                        BattleManager.main.HideMessage();

                        AudioManager.Instance.OnOneShotPlayBGM ("ending");

                        isLastAttack = true;
                        BattleManager.isNotMoveCtrl = false;

                        break;

                    // @bgm_death switches to the title_clear track and waits a second.
                    case "@bgm_death":
                        AudioManager.Instance.OnPlayBGM("title_clear", 1.0f);
                        yield return new WaitForSeconds(1);
                        break;

                    // @sosei shakes the player, freezes its animation on soseiSprite[1] and shows
                    // HP 1.
                    case "@sosei":
                        playerImage.GetComponent<ShakeTransform>().Shake(1, 2, 1);
                        playerImage.GetComponent<PlayerAnimation>().enabled = false;
                        playerImage.sprite = soseiSprite[1];
                        GetComponent<BattleManager>().hpText.text = "HP: " + 1;

                        BattleManager.main.SetHinshiColor();

                        break;
                    // @puru freezes the player on soseiSprite[0] and shifts it 1 unit right on odd
                    // steps; the last step, i = 4, is even, so the player ends at its start
                    // position.
                    case "@puru":
                        playerImage.GetComponent<PlayerAnimation>().enabled = false;
                        playerImage.sprite = soseiSprite[0];
                        Vector3 ppos = playerPosition.position;
                        for (int i = 0; i < 5; i++) {
                            playerPosition.position = ppos + (Vector3.right * (i % 2));
                            yield return new WaitForSeconds(0.12f);
                        }
                        break;

                    // @stop never finishes: isRun stays true, so FixedUpdate starts no new Run and
                    // the script stays on this row.
                    case "@stop":
                        while (true) {
                            yield return null;
                        }

                    // @staff_logo_start prepares the current logo at alpha 0, hides the player and
                    // sets LaserManager.isYokokuPause until @staff_logo_end clears it.
                    case "@staff_logo_start":
                        LaserManager.isYokokuPause = true;
                        BattleManager.main.pc.SetActive (false);
                        logos[logonum].alpha = 0;
                        logos[logonum].gameObject.SetActive (true);
                        yield return new WaitForSeconds (2.0f);
                        break;

                    // @staff_logo_end fades the logo in over 13 steps of 1/12 s with alpha i/12,
                    // about one second, holds for 2 s, clears isYokokuPause, fades out the same
                    // way and advances logonum. Each start and end pair therefore shows the next
                    // entry of logos.
                    case "@staff_logo_end":
                        for (int i = 0; i < 13; i++) {
                            float rate = 0;
                            if (i > 0) {
                                rate = i / 12.0f;
                            }
                            logos[logonum].alpha = rate;
                            yield return new WaitForSeconds(0.083333333333333333333333333333333f);
                        }

                        yield return new WaitForSeconds(2.0f);

                        LaserManager.isYokokuPause = false;

                        for (int i = 0; i < 13; i++) {
                            float rate = 0;
                            if (i > 0) {
                                rate = i / 12.0f;
                            }
                            logos[logonum].alpha = 1 - rate;
                            yield return new WaitForSeconds(0.083333333333333333333333333333333f);
                        }

                        logonum++;
                        break;

                    case "@sound_p":
                            AudioManager.Instance.OnPlaySE("tutorial");


                        break;

                    case "@sound_p2":
                            AudioManager.Instance.OnPlaySE("ok_button");

                        break;


                    // @staff_start fades out the BGM and turns off laser hit collision, then fades
                    // staff_black in over about one second. It then starts the OP BGM, shows the
                    // skip button, and points BulletManager at staff_laser and its parent rect.
                    case "@staff_start":
                        yield return new WaitForSeconds(2);
                        AudioManager.Instance.OnFadeOutBGM(1,false);

                        LaserManager.isHitCollision = false;
                        staff_black.gameObject.SetActive (true);
                        staff_black.color = new Color (0,0,0,0);
                        print ("@staff ");

                        for (int i = 0; i < 13; i++) {
                            float rate = 0;
                            if (i > 0) {
                                rate = i / 12.0f;
                            }
                            Color c = staff_black.color;
                            c.a = rate;
                            staff_black.color = c;
                            yield return new WaitForSeconds (0.083333333333333333333333333333333f);
                        }

                        yield return new WaitForSeconds (2);

                        AudioManager.Instance.OnPlayBGM ("OP");               // OP音楽再生

                        StartCoroutine (ViewSkip ());

                        GetComponent<BulletManager>().moverect = staff_laser.transform.parent.GetComponent<RectTransform>();
                        GetComponent<BulletManager>().laser = staff_laser;

                        break;

                    // @staff_end fades out the music and opens the stage result.
                    case "@staff_end":
                        yield return new WaitForSeconds (1.0f);
                        AudioManager.Instance.OnFadeOutBGM (1, false);

                        yield return new WaitForSeconds (1.0f);
                        stageResult.SetActive (true);

                        break;

                    // @graphic switches gid while the script runs and turns on the idle animation
                    // for it.
                    case "@graphic":
                        if (data[index].datagraphic != null) {
                            isGidUpdate = true;
                            gid = data[index].datagraphic.gid;
                            enemyImage.sprite = GetSprite("enemy_" + (data[index].datagraphic.gid * 7));
                        }
                        print("@graphic");
                        break;

                    case "@muteki":
                        if (data[index].datamuteki != null) {
                            if(data[index].datamuteki.muteki == 0) {
                                GetComponent<BattleManager>().muteki.isOn = false;
                            } else {
                                GetComponent<BattleManager>().muteki.isOn = true;
                            }

                            print("@muteki");
                        }
                        break;

                    case "@hp":
                        if (data[index].datahp != null)
                        {
                            hpmax = data[index].datahp.hp;
                            hpnow = hpmax;
                            hpSlider.minValue = 0;
                            hpSlider.maxValue = hpmax;
                            hpSlider.value = hpnow;
                        }
                        break;

                    case "@pause_yokoku":
                        LaserManager.isYokokuPause = !LaserManager.isYokokuPause;
                        break;

                    // @name only changes the id; the shown name is refreshed at @boss_in or on a
                    // language change, while [enemy] in messages uses it at once.
                    case "@name":
                        enemyNameTempID = data[index].dataname.textID;
                        break;

                    // @message picks the normal or hurt face by hpp, then shows the text and an
                    // icon. Type 1 continues at once; any other type waits for OnNext.
                    // isNextButton is cleared first, so a press made before the message cannot
                    // skip it.
                    case "@message":
                        if (data[index].datames != null)
                        {
                            if(hpp > 30) {
                                enemyImage.sprite = GetSprite("enemy_" + (gid * 7));
                            } else {
                                enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 2));
                            }

                            messageID = data[index].datames.textID;
                            MessageUpdate();
                            print("メッセージ ID " + index + " " + messageID);
                            iconImage.gameObject.SetActive(true);

                            isNextButton = false;

                            while (true) {
                                if(data[index].datames.type == 1) {
                                    break;
                                }

                                if (isNextButton) {
                                    break;
                                }
                                yield return null;
                            }
                            iconImage.gameObject.SetActive(false);
                        }

                        break;

                    // @jump sets index to the label row, and the index++ after the switch resumes
                    // at the row after that label. An unknown label leaves index as it is, so the
                    // next row runs.
                    case "@jump":
                        if (data[index].datajump != null) {
                            GoRabel(data[index].datajump.text);

                        }
                        break;

                    // @jump_if acts only when hpp lies between min and max inclusive:
                    // Choice.GetChoice returns an index into the percent list, and the label at
                    // that index is jumped to. Outside the range, the next row runs.
                    case "@jump_if":
                        if (data[index].datajumpif != null) {
                            if (data[index].datajumpif.min <= hpp && data[index].datajumpif.max >= hpp) {
                                int choice = Choice.GetChoice(data[index].datajumpif.percent.ToArray());

                                print("@jump_if >>" + data[index].datajumpif.rabel[choice]);
                                GoRabel(data[index].datajumpif.rabel[choice]);
                            }
                        }
                        break;

                    // @jump_if2 always branches, choosing its label the same way.
                    case "@jump_if2":
                        if (data[index].datajumpif2 != null) {
                            int choice = Choice.GetChoice(data[index].datajumpif2.percent.ToArray());

                            GoRabel(data[index].datajumpif2.rabel[choice]);
                        }
                        break;


                    // @jump_if3: once lastAttackCnt exceeds lastBattleTime, it waits 3 s and
                    // jumps. Before that the row does nothing and the next row runs.
                    case "@jump_if3":
                        if (data[index].datajumpif3 != null) {
                            if(GetFinishLastAttack()) {
                                yield return new WaitForSeconds(3);
                                GoRabel(data[index].datajumpif3.rabel);
                            }

                        }
                        break;

                    // @attack fires a pattern, then waits wait seconds of unpaused time; with wait
                    // 1.5 and a game over at 0.5 s, the last 1 s is counted only after Revival. A
                    // wait of 0 or less sets isNext, so the following row runs in the same pass.
                    case "@attack":
                        if (data[index].dataattack != null) {
                            GetComponent<BulletManager>().BulletCreate(data[index].dataattack.type, data[index].dataattack.sideDir, data[index].dataattack.sidePos, data[index].dataattack.sidePosAdd
                            , data[index].dataattack.bulletDir, data[index].dataattack.bulletDirAdd, data[index].dataattack.speedrate, data[index].dataattack.weight, data[index].dataattack.length);

                            if (data[index].dataattack.wait > 0) {
                                float time = data[index].dataattack.wait;

                                float waitTime = 0;
                                while (true) {
                                    // The strict comparison means the loop ends only after the
                                    // total has passed wait.
                                    if (waitTime > time) {
                                        break;
                                    }

                                    if (isGameOverStop) {
                                        yield return null;
                                        continue;
                                    }
                                    waitTime += Time.deltaTime;
                                    yield return null;
                                }
                            } else {
                                isNext = true;
                            }
                        }
                        break;

                    // @attack_front follows the same wait rules as @attack, using BulletCreate2.
                    case "@attack_front":
                        if (data[index].dataattackfront != null) {
                            GetComponent<BulletManager>().BulletCreate2(data[index].dataattackfront.left, data[index].dataattackfront.right, data[index].dataattackfront.max, data[index].dataattackfront.order,
                                data[index].dataattackfront.pc, data[index].dataattackfront.speedrate, data[index].dataattackfront.weight, data[index].dataattackfront.length);

                            if (data[index].dataattackfront.wait > 0) {
                                float time = data[index].dataattackfront.wait;

                                float waitTime = 0;
                                while (true) {
                                    if (waitTime > time) {
                                        break;
                                    }

                                    if (isGameOverStop) {
                                        yield return null;
                                        continue;
                                    }

                                    waitTime += Time.deltaTime;
                                    yield return null;
                                }
                            } else {
                                isNext = true;
                            }

                        }
                        break;
                }
            }

            // Past the last row the script starts again at row 0, so a stage script loops until a
            // jump, @stop or defeat changes the flow.
            index++;
            if (data.Count <= index) {
                index = 0;
            }
        }

        // Cleared so FixedUpdate can start the next Run.
        isRun = false;
    }

    /// <summary>
    /// isGameOverStop is set from OnGameOverStop until Revival. While isAnimeStop is true,
    /// FixedUpdate leaves the enemy sprite alone so a scripted sprite is not overwritten.
    /// </summary>
    bool isGameOverStop;
    bool isAnimeStop;

    /// <summary>
    /// Running id for Data rows; it is static, so every row built shares one counter.
    /// </summary>
    private static int cnt = 0;

    int enemyNameTempID;
    /// <summary>
    /// Key of the current script row in data.
    /// </summary>
    int index;


    public int GetNameID() {
        return enemyNameTempID;
    }

    public int GetNameInitID() {
        for (int i = 0; i < data.Count; i++) {
            if (data[i].dataname != null) {
                enemyNameTempID = data[i].dataname.textID;
                return enemyNameTempID;
            }
        }
        return -1;
    }

    public int GetGraphicID() {
        for (int i = 0; i < data.Count; i++) {
            if (data[i].datagraphic != null) {
                return data[i].datagraphic.gid;
            }
        }
        return 0;
    }

    /// <summary>
    /// Stops at the first row whose func equals the label, so duplicate labels resolve to the
    /// earliest row.
    /// </summary>
    void GoRabel(string text) {
        print("GoRabel " + data.Count + " " + text);
        for (int i = 0; i < data.Count; i++) {
            if (text == data[i].func) {
                print(string.Empty + i + " go " + text);

                index = i;
                break;
            }
        }
    }

    public Image omoide, omoide_white;

    public GameObject cut1, cut2;


    public RectTransform endroll, dev;

    public Transform hanareruLogo;


    public SpriteMask laserMask;
    public Sprite mask2;

    IEnumerator CreateSigns() {
        yield return new WaitForEndOfFrame ();
        for ( int i = 0; i < data.Count; i++ ) {
            if ("@jump_if" == data [i].func ) {
                if ( data[i].datajumpif.min != 0) {
                    Image sign_ = Instantiate (sign, signParent);
                    signs.Add (sign_);
                    sign_.gameObject.SetActive (true);
                    float xpix = signParent.GetComponent<RectTransform>().rect.width ;
                    sign_.GetComponent<RectTransform>().position = sign.transform.position + Vector3.right * (xpix / 100.0f) * data[i].datajumpif.min;
                    print ("bbab" + data [i].datajumpif.min + " " + xpix + "  " + ((xpix / 100.0f) * data [i].datajumpif.min));
                }
            }
        }
    }

    bool isSign;

    /// <summary>
    /// After the battle starts, markers are created the first time signParent is active, and isSign
    /// limits that to once.
    /// </summary>
    void Update() {
        if ( !isStart ) {
            return;
        }

        if (!isSign) {
            if (signParent.gameObject.activeInHierarchy) {
                isSign = true;

                StartCoroutine (CreateSigns ());
            }
        }
    }

    /// <summary>
    /// Before isStart, only the idle animation runs. Afterwards, outside the tutorial, nothing more
    /// happens while the player is dead, control is locked or the enemy is down. Otherwise a new
    /// Run starts whenever none is active, and the idle animation and last-run movement are
    /// updated.
    /// </summary>
    void FixedUpdate() {
        if (!isStart) {
            if (!isAnimeStop) {
                int hpp = 0;
                if (hpnow > 0) {
                    hpp = (int)(((float)hpnow / hpmax) * 100.0f);
                    if (hpp <= 0) {
                        hpp = 1;
                    }
                }

                if (isGidUpdate) {
                    if (hpp > 30) {
                        // animeCnt grows by 5 per second, so (int)(animeCnt % 2) switches between
                        // 0 and 1 every 0.2 s. The frame pair is offsets 0 and 1 above 30% HP, and
                        // 2 and 3 at or below it.
                        enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + ((int)(animeCnt % 2))));
                    } else {
                        enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 2 + ((int)(animeCnt % 2))));
                    }
                    animeCnt += Time.deltaTime * 5;
                }
            }

            return;
        }

        if (BattleManager.isDeath || BattleManager.isNotCtrl || hpnow <= 0)
        {
            if (!isTutorial) {
                return;
            }
        }

        if (!isRun) {
            runcoroutine = Run();
            StartCoroutine(runcoroutine);
        }

        if (!isAnimeStop) {
            int hpp = 0;
            if (hpnow > 0) {
                hpp = (int)(((float)hpnow / hpmax) * 100.0f);
                if (hpp <= 0) {
                    hpp = 1;
                }
            }

            if (isGidUpdate) {
                if (hpp > 30) {
                    enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + ((int)(animeCnt % 2))));
                } else {
                    enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 2 + ((int)(animeCnt % 2))));
                }

                // During the last run the count grows twice as fast, switching frames every 0.1 s.
                if (isLastAttack) {
                    animeCnt += Time.deltaTime * 5 * 2;
                } else {
                    animeCnt += Time.deltaTime * 5;
                }

            }

        }

        // lastAttackCnt advances only while BattleManager.isNotMoveCtrl is false; @lastrun clears
        // it and @endroll sets it, which freezes the count.
        if (isLastAttack) {
            if (!BattleManager.isNotMoveCtrl) {
                lastAttackCnt += Time.deltaTime;
                BattleManager.main.SetLastBattlePosition(lastAttackCnt, -65f, lastBattleTime);
            }
        }
    }

    /// <summary>
    /// Defeat animation: shows offset 4, waits 1 s of real time and pauses the BGM. The enemy then
    /// sinks at 100 units per second until v, growing 90 per second, passes 100: about 1.1 s and
    /// 111 units.
    /// </summary>
    IEnumerator EnemyOut() {
        float v = 0;
        isAnimeStop = true;
        enemyImage.sprite = GetSprite("enemy_" + ((gid * 7) + 4));

        yield return new WaitForSecondsRealtime( 1 );



        AudioManager.Instance.OnPauseBGM();  //BGM止める
        AudioManager.Instance.OnPlaySE("Down_enemy");

        enemyDamage.enabled = false;

        while (true) {
            enemyImage.transform.position += Vector3.down * Time.deltaTime * 100;
            v += Time.deltaTime * 90;
            if (v > 100) break;
            yield return null;
        }

    }

    /// <summary>
    /// Runs beside Win after defeat. Outside the tutorial, control is locked; then EnemyOut plays,
    /// the win jingle follows and a pause comes after it. Stage 5 also switches to title_clear. The
    /// stage result opens except in the tutorial.
    /// </summary>
    IEnumerator Lose() {
        if ( !isTutorial ) {
            BattleManager.isNotCtrl = true;
        }
        yield return EnemyOut ();
        print ("WinBGM");
        AudioManager.Instance.OnOneShotPlayBGM("Win");
        if (enemyNumber == 5) {
            yield return new WaitForSecondsRealtime(2);
            AudioManager.Instance.OnPlayBGM("title_clear");
            print ("全クリ");
        } else {
            yield return new WaitForSecondsRealtime (3);
        }

        if ( isTutorial ) {
        } else {
            stageResult.SetActive (true);
        }
    }

    /// <summary>
    /// The static enemyNumber survives the scene load, so the new scene's Awake and Start pick this
    /// stage's script and BGM.
    /// </summary>
    public void GoBoss(int number) {
        enemyNumber = number;
        SceneManager.LoadScene("Battle");
    }

    /// <summary>
    /// Shows messageID's text with placeholders filled: [enemy] with the current name text, and
    /// [playername] and [name] with the saved player name. An id missing from BaseText.data leaves
    /// the previous text.
    /// </summary>
    void MessageUpdate() {
        if (!BaseText.data.ContainsKey (messageID)) {
            return;
        }
        string messageText = BaseText.data[messageID].text.GetText();
        messageText = messageText.Replace("[enemy]", BaseText.data[GetNameID()].text.GetText());
        messageText = messageText.Replace("[playername]", SaveData.Instance.main.GetPlayerName());
        messageText = messageText.Replace("[name]", SaveData.Instance.main.GetPlayerName());

        enemyMessage.text = messageText;

    }

    /// <summary>
    /// Text shown after defeat, timed in real time so it lands during EnemyOut. The player's down
    /// animation is skipped in the tutorial.
    /// </summary>
    IEnumerator Win() {
        yield return new WaitForSecondsRealtime( 1.6f );

        messageID = 11201;
        MessageUpdate();

        yield return new WaitForSecondsRealtime( 0.8f );
        if ( !isTutorial ) {
            BattleManager.main.pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.down);
        }

        yield return new WaitForSecondsRealtime( 1f );
    }

    public void OnNext() {
        isNextButton = true;
    }

    void GetGid() {
        for (int i = 0; i < data.Count; i++) {
            if (data[i].func == "@graphic") {
                if (data[i].datagraphic != null) {
                    isGidUpdate = true;
                    gid = data[i].datagraphic.gid;
                    enemyImage.sprite = GetSprite("enemy_" + (data[i].datagraphic.gid * 7));

                    break;
                }
            }
        }
    }

    private bool isTutorial;
    private bool isLastbattle;

    private float lastBattleTime = 39.0f;

    public GameObject enemyDamageEffectObj;

    private List<Sprite> enemySprite = new List<Sprite>();

    /// <summary>
    /// Pops the damage number from a flat, wide scale (1.6, 0.1) to normal in 10 steps of 0.03 s;
    /// step i = 9 gives a Lerp factor of 1.
    /// </summary>
    IEnumerator TextAnime(Text text) {
        Vector3 startSize = new Vector3(1.6f, 0.1f, 1);
        float cnt = 0;

        text.transform.localScale = startSize;

        for (int i = 0; i < 10; i++) {
            cnt = (1.0f / 9) * i;
            text.transform.localScale = Vector3.Lerp(startSize, Vector3.one, cnt);
            yield return new WaitForSeconds(0.03f);
        }

    }

    public void StaffSkip() {
        StartCoroutine (Skip ());
    }

    public Image staff_black;


    public GameObject staff_laser;


    /// <summary>
    /// Stops clicks on the skip button and sets isStop, which Run checks only when it begins. Then
    /// it fades the music and, after 1 s, opens the result and removes all bullets.
    /// </summary>
    IEnumerator Skip() {
        skipButton.blocksRaycasts = false;
        isStop = true;

        AudioManager.Instance.OnFadeOutBGM(1, false);

        yield return new WaitForSeconds(1);
        stageResult.SetActive(true);
        GetComponent<BulletManager>().AllDelete();

    }

    public Image logoImage;

    public Sprite en_Logo, jp_Logo, ch_Logo;

    /// <summary>
    /// Makes the skip button clickable and fades it in over 13 steps of 1/12 s.
    /// </summary>
    IEnumerator ViewSkip() {
        skipButton.blocksRaycasts = true;
        skipButton.alpha = 0.0f;
        skipButton.gameObject.SetActive(true);

        for (int i = 0; i < 13; i++) {
            float rate = 0;
            if (i > 0) {
                rate = i / 12.0f;
            }
            skipButton.alpha = rate;
            yield return new WaitForSeconds(0.083333333333333333333333333333333f);
        }
    }


    IEnumerator DummyBossIn() {
        yield break;
    }

    bool isLastAttack;
    float lastAttackCnt;
    float animeCnt;

    private bool GetFinishLastAttack() {
        if(lastAttackCnt > lastBattleTime) {
            return true;
        }
        return false;
    }

    int life = 999;

    /// <summary>
    /// Going below 0 resets life to 1, so 0 becomes -1 and then 1.
    /// </summary>
    public void PlayerDamage() {
        life--;
        if (life < 0) life = 1;
        GetComponent<BattleManager>().hpText.text = "HP: " + life;
    }

    public Slider hpSlider;
    public Text enemyDamage;
    public Text enemyName, enemyMessage;
    public Image enemyImage, enemyGhost, iconImage;

    public GameObject stageResult;
    public Transform signParent;
    public Image sign;

    List<Image> signs = new List<Image>();

    public Transform playerPosition;
    public Image playerImage;
    public Sprite[] soseiSprite;
}
