using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The second form's entrance effect: BaseEnemy's boss_in frames on this object's Image.
/// </summary>
public class BattleEffector : MonoBehaviour {

    public IEnumerator OnEffect() {
        gameObject.SetActive(true);
        foreach (Sprite frame in BaseEnemy.main.boss_in) {
            GetComponent<Image>().sprite = frame;
            yield return new WaitForSeconds(0.1f);
        }
    }
}
