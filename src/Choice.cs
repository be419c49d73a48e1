using UnityEngine;

public static class Choice {

    /// <summary>
    /// A random index, each chosen in proportion to its weight.
    /// </summary>
    public static int GetChoice(float[] weights) {
        float total = 0;
        foreach (float w in weights) {
            total += w;
        }

        float r = Random.Range(0, total);
        for (int i = 0; i < weights.Length; i++) {
            if (r < weights[i]) {
                return i;
            }
            r -= weights[i];
        }
        return weights.Length - 1;
    }
}
