using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes the enemy's lasers from the template and keeps the ones on screen.
/// </summary>
public class BulletManager : MonoBehaviour {
    public List<LaserManager> lasers = new List<LaserManager>();
    public GameObject laser;
    // The play area.
    public RectTransform moverect;

    /// <summary>
    /// @attack: lasers from a point on the circle round the play area, sidePos degrees (0 right, 90
    /// top) plus up to sidePosAdd, heading bulletDir degrees off the centre plus up to bulletDirAdd.
    /// Type 0 is one laser, 1 three fanned 20 degrees apart, 2 five along the circle every 15 degrees
    /// towards sideDir, 0.1 s apart.
    /// </summary>
    public void BulletCreate(int type, int sideDir, int sidePos, int sidePosAdd, int bulletDir, int bulletDirAdd, float speedrate, int weight, int length) {
        float pos = sidePos + Random.Range(0, sidePosAdd + 1);
        float dir = bulletDir + Random.Range(0, bulletDirAdd + 1);
        switch (type) {
            case 1:
                for (int i = -1; i <= 1; i++) {
                    CreateFromCircle(pos, dir + i * 20, 0, speedrate, weight, length);
                }
                break;
            case 2:
                for (int i = 0; i < 5; i++) {
                    CreateFromCircle(pos + sideDir * 15 * i, dir, 0.1f * i, speedrate, weight, length);
                }
                break;
            default:
                CreateFromCircle(pos, dir, 0, speedrate, weight, length);
                break;
        }
    }

    /// <summary>
    /// @attack_front: max lasers from the top edge between left and right (-1 the left edge, 1 the
    /// right), launched 0.15 s apart left to right (order 0), right to left (1) or at random (2),
    /// aimed at the player when pc is 1, else straight down.
    /// </summary>
    public void BulletCreate2(float left, float right, int max, int order, int pc, float speedrate, int weight, int length) {
        Rect r = moverect.rect;
        Vector2 center = moverect.position;
        // The lasers in launch order.
        List<int> launch = new List<int>();
        for (int i = 0; i < max; i++) {
            launch.Insert(order == 2 ? Random.Range(0, i + 1) : i, order == 1 ? max - 1 - i : i);
        }

        for (int i = 0; i < max; i++) {
            float t = max == 1 ? 0.5f : (float)i / (max - 1);
            Vector2 start = new Vector2(center.x + Mathf.Lerp(left, right, t) * r.width / 2, center.y + r.yMax);
            Vector2 aim = (Vector2)BattleManager.main.pcPosition.position - start;
            // A player standing on the launch point is met straight down.
            Vector2 heading = pc == 1 && aim.magnitude > 0 ? aim.normalized : new Vector2(0, -1);
            Create(start, heading, 0.15f * launch.IndexOf(i), speedrate, weight, length);
        }
    }

    public float Radius() {
        Rect r = moverect.rect;
        return new Vector2(r.width, r.height).magnitude / 2;
    }

    void CreateFromCircle(float posDeg, float dirDeg, float delay, float speedrate, int weight, int length) {
        Vector2 center = moverect.position;
        float a = posDeg * Mathf.Deg2Rad;
        Vector2 start = center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Radius();
        float h = Mathf.Atan2(center.y - start.y, center.x - start.x) + dirDeg * Mathf.Deg2Rad;
        Create(start, new Vector2(Mathf.Cos(h), Mathf.Sin(h)), delay, speedrate, weight, length);
    }

    void Create(Vector2 start, Vector2 heading, float delay, float speedrate, int weight, int length) {
        GameObject go = Instantiate(laser, moverect);
        go.SetActive(true);
        LaserManager lm = go.GetComponent<LaserManager>();
        lm.Init(start, heading, delay, speedrate, weight, length);
        lasers.Add(lm);
    }

    /// <summary>
    /// A laser that has left the play area. One that never touched the player charges its weight.
    /// </summary>
    public void Remove(LaserManager lm) {
        lasers.Remove(lm);
        Destroy(lm.gameObject);
        if (!lm.isTouched) {
            BattleManager.main.AddPower(lm.weight);
        }
    }

    public void AllDelete() {
        foreach (LaserManager lm in lasers) {
            Destroy(lm.gameObject);
        }
        lasers.Clear();
    }
}
