/*
 * Shrinks platforms over real play time: at 0 s the scale is 1 / (0 + 1 / 1.2) = 1.2, easing
 * toward 1 / (0.82 + 0.833) ≈ 0.60.
 */
using UnityEngine;

public class PlatformSizeController : MonoBehaviour
{
    public static float GetCurrentScale(GameProgression progression)
    {
        const float alpha = 16;
        const float beta = 120;
        const float C = 0.82f;
        const float epsilon = 1.2f;

        float time = progression.CurrentRealTime;

        float F = alpha * Mathf.Exp(-time / alpha) - beta * Mathf.Exp(-time / beta);
        float Dn = C * (1 + (1 / (beta - alpha)) * F);
        return 1.0f / (Dn + (1.0f / epsilon));
    }
}
