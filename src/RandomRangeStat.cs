/*
 * Serializable pair of float bounds, min and max, editable in the inspector.
 */
using UnityEngine;
using UnityEngine.Rendering;

[System.Serializable]
public struct RandomRangeStat
{
    public float min, max;

    public RandomRangeStat(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
