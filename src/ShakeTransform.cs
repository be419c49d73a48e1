using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes its transform for a time and puts it back.
/// </summary>
public class ShakeTransform : MonoBehaviour {
    Vector3 origin;
    Coroutine shaking;

    /// <summary>
    /// Mode 0 shakes both ways, mode 1 only sideways, each by up to power.
    /// </summary>
    public void Shake(float seconds, float power, int mode) {
        if (shaking != null) {
            StopCoroutine(shaking);
            transform.localPosition = origin;
        }
        shaking = StartCoroutine(ShakeRun(seconds, power, mode));
    }

    IEnumerator ShakeRun(float seconds, float power, int mode) {
        origin = transform.localPosition;
        for (float t = 0; t < seconds; t += Time.deltaTime) {
            float y = mode == 1 ? 0 : Random.Range(-power, power);
            transform.localPosition = origin + new Vector3(Random.Range(-power, power), y, 0);
            yield return null;
        }
        transform.localPosition = origin;
        shaking = null;
    }
}
