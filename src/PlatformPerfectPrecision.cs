/*
 * Exposes a precision stored inverted in each material's _PerfectPrecision float: setting 0.225
 * writes 0.775 to every material, and reading uses only the first material.
 */
using UnityEngine;

public class PlatformPerfectPrecision : MonoBehaviour
{
    public Material[] Materials;

    public static float ComputeCurrentRiquiredPercision(GameProgression progression)
    {
        return 0.225f;
    }
    
    public float Precision
    {
        get => 1-Materials[0].GetFloat("_PerfectPrecision");
        set
        {
            foreach (var material in Materials)
            {
                material.SetFloat("_PerfectPrecision", 1-value);
            }
        }
    }
}
