/*
 * Serializable curve settings; each read of CurveAmount draws a new random value within
 * CurveAmountRange, which is 4 to 5 by default.
 */
using UnityEngine;

[System.Serializable]
public class ChunkCurveSetting
{
    public FloatRange CurveAmountRange = new FloatRange
    {
        Min = 4f,
        Max = 5f
    };
    public float ToCurveDuration = 3f;
    public float CurveResetDuration = 3f;

    public float CurveAmount
    {
        get
        {
            return Random.Range(CurveAmountRange.Min, CurveAmountRange.Max);
        }
    }
}
