using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle around the enemy: the opening, the player and its power, death and continue, and the
/// battle's texts and buttons. It sits on the enemy's object beside BaseEnemy and BulletManager.
/// </summary>
public class BattleManager : MonoBehaviour {
    public static BattleManager main;

    public static bool isDeath;
    public static bool isNotCtrl;
    public static bool isNotMoveCtrl;
    public static int turnCntStage;
    public static int maxDamage;
    // The power of every stage won in this game.
    public static int totalPower;

    public GameObject pc;
    public Transform pcPosition;
    public Toggle muteki;
    [HideInInspector]
    public bool isMutekiBreak;

    public Text hpText, turnText;
    public GameObject[] buttons;
    public GameObject messageWindow;
    public GameObject gameOver;
    public Transform destroyPosition;

    bool isTutorial;
    bool isEndTap;
    int power;
    int totalPowerStage;
    bool isLastRun;
    float startY;
    Vector3 lastPointer;

    void Awake() {
        main = this;

        // Statics outlive a scene load, so each battle starts them again.
        isDeath = false;
        isNotCtrl = false;
        isNotMoveCtrl = false;
        turnCntStage = 0;
        maxDamage = 0;
    }

    void Start() {
        isTutorial = BaseEnemy.main.CheckTutorial();
        // The last battle is a walk the player cannot lose.
        if (BaseEnemy.main.CheckLastBattle()) {
            muteki.isOn = true;
        }
        StartCoroutine(Opening());
    }

    IEnumerator Opening() {
        yield return StartEffect(false);
        BaseEnemy.main.isStart = true;
    }

    /// <summary>
    /// Shows the battle effect for a moment. The second form's start also brings the enemy, faded out
    /// by @boss_out, back into view.
    /// </summary>
    public IEnumerator StartEffect(bool isBoss) {
        GameObject effect = BaseEnemy.main.battleEffectCanvasObject;
        effect.SetActive(true);
        AudioManager.Instance.OnPlaySE("battle_start");
        if (isBoss) {
            BaseEnemy.main.enemyImage.color = new Color(1, 1, 1, 1);
        }
        yield return new WaitForSeconds(1.5f);
        effect.SetActive(false);
    }

    /// <summary>
    /// The player follows a drag of the pointer within the play area. After the end roll's
    /// SetBoolEndTap, a tap goes to the stage result instead.
    /// </summary>
    void Update() {
        if (isEndTap) {
            if (Input.GetMouseButtonDown(0)) {
                isEndTap = false;
                BaseEnemy.main.StaffSkip();
            }
            return;
        }

        if (Input.GetMouseButtonDown(0)) {
            lastPointer = Input.mousePosition;
        }
        if (!Input.GetMouseButton(0)) {
            return;
        }
        Vector3 delta = Input.mousePosition - lastPointer;
        lastPointer = Input.mousePosition;
        if (isNotMoveCtrl || isNotCtrl || isDeath || BaseEnemy.main.isPausePosition) {
            return;
        }

        RectTransform area = GetComponent<BulletManager>().moverect;
        Rect r = area.rect;
        Vector3 p = pcPosition.position + delta;
        p.x = Mathf.Clamp(p.x, area.position.x + r.xMin, area.position.x + r.xMax);
        p.y = Mathf.Clamp(p.y, area.position.y + r.yMin, area.position.y + r.yMax);
        pcPosition.position = p;
    }

    public int GetPower() {
        return power;
    }

    /// <summary>
    /// A laser that left the play area without touching the player.
    /// </summary>
    public void AddPower(int weight) {
        power += weight;
    }

    public void PowerDown(int n) {
        power -= n;
        if (power < 0) {
            power = 0;
        }
    }

    public void PowerInit() {
        power = 0;
    }

    /// <summary>
    /// Called as an attack starts: the stage's total, and its largest single attack.
    /// </summary>
    public void AddTotalPowerSub() {
        totalPowerStage += power;
        if (power > maxDamage) {
            maxDamage = power;
        }
    }

    /// <summary>
    /// Called when the stage is won: its total joins the game's.
    /// </summary>
    public void AddTotalPower() {
        totalPower += totalPowerStage;
    }

    public void AddTurnCnt() {
        turnCntStage++;
        turnText.text = "TURN " + (turnCntStage + 1);
    }

    /// <summary>
    /// A laser hit that kills. Outside the tutorial the game over follows; in the tutorial the
    /// script runs on to @wait_death and @sosei.
    /// </summary>
    public void Death() {
        if (isDeath) {
            return;
        }
        isDeath = true;
        AudioManager.Instance.OnPlaySE("Down_player");
        pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.death);
        BaseEnemy.main.OnGameOverStop();
        if (!isTutorial) {
            StartCoroutine(GameOver());
        }
    }

    IEnumerator GameOver() {
        yield return new WaitForSeconds(1.5f);
        AudioManager.Instance.OnPlayBGM("gameover");
        gameOver.SetActive(true);
    }

    /// <summary>
    /// The game over's continue button: the player comes back and the script resumes where it
    /// stopped.
    /// </summary>
    public void OnContinue() {
        gameOver.SetActive(false);
        GetComponent<BulletManager>().AllDelete();
        isDeath = false;
        pc.GetComponent<PlayerAnimation>().SetAnime(PlayerAnimation.Type.walk);
        BaseEnemy.main.Revival();
    }

    /// <summary>
    /// Called by BaseEnemy.Revival once the stage's music is back.
    /// </summary>
    public void RevivalBGM() {
        AudioManager.Instance.OnPlaySE("revival");
    }

    public void TutorialColor() {
        hpText.color = new Color(0.4f, 1, 0.4f);
    }

    /// <summary>
    /// @sosei's revival at 1 HP: the near-death colour, and the player is back in control.
    /// </summary>
    public void SetHinshiColor() {
        hpText.color = Color.red;
        isDeath = false;
    }

    public void HideButton() {
        foreach (GameObject button in buttons) {
            button.SetActive(false);
        }
    }

    public void HideMessage() {
        messageWindow.SetActive(false);
    }

    public void SetBoolEndTap() {
        isEndTap = true;
    }

    public void SetDestroyPosition() {
        pcPosition.position = destroyPosition.position;
    }

    /// <summary>
    /// The last run: from t = 0 to max seconds the player walks from where it stood to height y in
    /// the play area.
    /// </summary>
    public void SetLastBattlePosition(float t, float y, float max) {
        Vector3 p = pcPosition.localPosition;
        if (!isLastRun) {
            isLastRun = true;
            startY = p.y;
        }
        p.y = Mathf.Lerp(startY, y, t / max);
        pcPosition.localPosition = p;
    }
}
