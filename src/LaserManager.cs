/*
 * A laser counts down its delay, beeps once, and then shows its warning until 0.6 seconds of
 * unpaused warning time have passed. After that it moves its head along the heading every frame.
 * While flying, it tests for contact with the player at most once, treating the laser as a segment
 * of its length whose half-thickness is half its weight. It removes itself through the enemy's
 * BulletManager once both ends lie outside that manager's circle. The static flags are shared by
 * every laser, so changing one changes how all lasers hit and sound.
 */
using UnityEngine;

/// <summary>
/// One laser: it warns first, then flies, and asks BulletManager to remove it once it has left the
/// play area. Its position is its head; the rest trails behind along its heading.
/// </summary>
public class LaserManager : MonoBehaviour {
    // Hits count.
    public static bool isHitCollision = true;
    // The warning holds.
    public static bool isYokokuPause;
    // The warning's beep is not played.
    public static bool isPitch;
    // A hit damages the player instead of killing.
    public static bool isSokushiNot;

    const float YokokuTime = 0.6f;
    const float BaseSpeed = 400;
    const float PlayerRadius = 16;

    public int weight;
    public int length;
    [HideInInspector]
    public bool isTouched;
    [HideInInspector]
    public bool isFlying;

    Vector2 heading;
    float delay;
    float speed;
    float yokoku;
    bool isBeep;

    public void Init(Vector2 start, Vector2 heading, float delay, float speedrate, int weight, int length) {
        transform.position = start;
        this.heading = heading;
        this.delay = delay;
        // Speed is in units per second, so a speedrate of 1.5 gives 600.
        speed = BaseSpeed * speedrate;
        this.weight = weight;
        this.length = length;
        ((RectTransform)transform).sizeDelta = new Vector2(weight, length);
    }

    void Update() {
        if (!isFlying) {
            delay -= Time.deltaTime;
            if (delay > 0) {
                return;
            }
            if (!isBeep) {
                isBeep = true;
                if (!isPitch) {
                    AudioManager.Instance.OnPlaySE("pitch");
                }
            }
            if (!isYokokuPause) {
                yokoku += Time.deltaTime;
                // While isYokokuPause holds, yokoku stops growing, so the laser keeps warning
                // until the flag is cleared.
                isFlying = yokoku >= YokokuTime;
            }
            return;
        }

        transform.position += (Vector3)(heading * speed * Time.deltaTime);
        if (!isTouched && TouchesPlayer()) {
            isTouched = true;
            Hit();
        }

        BulletManager bm = BaseEnemy.main.GetComponent<BulletManager>();
        Vector2 center = bm.moverect.position;
        float radius = bm.Radius();
        // Both the head and the tail must be beyond the radius, so a laser that still crosses the
        // area stays.
        if (Vector2.Distance(Head(), center) > radius && Vector2.Distance(Tail(), center) > radius) {
            bm.Remove(this);
        }
    }

    Vector2 Head() {
        return transform.position;
    }

    Vector2 Tail() {
        // When heading has length 1, the tail sits exactly length units behind the head.
        return Head() - heading * length;
    }

    bool TouchesPlayer() {
        if (!BattleManager.main.pc.activeInHierarchy) {
            return false;
        }
        Vector2 p = BattleManager.main.pcPosition.position;
        Vector2 seg = Head() - Tail();
        // t projects the player onto the segment and is clamped to its ends. For example, with the
        // tail at (0,0), the head at (100,0) and the player at (150,10), t is 1 and the nearest
        // point is (100,0). The distance there is about 10.05, which counts as a hit if it is
        // below weight/2 + 16.
        float t = Mathf.Clamp01(Vector2.Dot(p - Tail(), seg) / Vector2.Dot(seg, seg));
        return Vector2.Distance(p, Tail() + seg * t) < weight / 2f + PlayerRadius;
    }

    void Hit() {
        if (!isHitCollision || BattleManager.main.muteki.isOn) {
            return;
        }
        AudioManager.Instance.OnPlaySE("Hit_laser");
        if (isSokushiNot) {
            BaseEnemy.main.PlayerDamage();
        } else {
            BattleManager.main.Death();
        }
    }
}
