using System;
using UnityEngine;

public static class FloatExtensions {
    public static String FormatScore(this float score) {
        // Scores grow in tenths; the labels show whole points, so 12.9 shows "12".
        return Mathf.FloorToInt(score).ToString();
    }
}
