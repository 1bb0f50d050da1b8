/*
 * Each curve gives start when elapsed is 0 and end when elapsed equals duration, shaped in
 * between; the Vector3 and Color overloads run the float curve on each component. Elapsed is not
 * clamped, so values outside 0 to duration extend the formula past its ends.
 */
using UnityEngine;

/// <summary>
/// Penner's easing curves: the value between start and end after elapsed of duration.
/// </summary>
public static class RSLerp
{
    public static Color LinearTween(Color start, Color end, float elapsed, float duration)
    {
        // E.g. elapsed 1 of duration 4 moves each channel a quarter of the way.
        float t = elapsed / duration;
        return new Color(start.r + (end.r - start.r) * t, start.g + (end.g - start.g) * t, start.b + (end.b - start.b) * t, start.a + (end.a - start.a) * t);
    }

    public static float EaseInOut(float start, float end, float elapsed, float duration)
    {
        // At half the duration the cosine is 0, giving start plus half the distance.
        return -(end - start) / 2 * (Mathf.Cos(Mathf.PI * elapsed / duration) - 1) + start;
    }

    public static float EaseInCubic(float start, float end, float elapsed, float duration)
    {
        float t = elapsed / duration;
        return (end - start) * t * t * t + start;
    }

    public static Vector3 EaseInCubic(Vector3 start, Vector3 end, float elapsed, float duration)
    {
        return new Vector3(EaseInCubic(start.x, end.x, elapsed, duration), EaseInCubic(start.y, end.y, elapsed, duration), EaseInCubic(start.z, end.z, elapsed, duration));
    }

    public static float EaseOutCubic(float start, float end, float elapsed, float duration)
    {
        // t runs from -1 to 0, so t³ + 1 rises fast from 0 and flattens at 1.
        float t = elapsed / duration - 1;
        return (end - start) * (t * t * t + 1) + start;
    }

    public static Vector3 EaseOutCubic(Vector3 start, Vector3 end, float elapsed, float duration)
    {
        return new Vector3(EaseOutCubic(start.x, end.x, elapsed, duration), EaseOutCubic(start.y, end.y, elapsed, duration), EaseOutCubic(start.z, end.z, elapsed, duration));
    }

    public static Color EaseOutCubic(this Color start, Color end, float elapsed, float duration)
    {
        return new Color(EaseOutCubic(start.r, end.r, elapsed, duration), EaseOutCubic(start.g, end.g, elapsed, duration), EaseOutCubic(start.b, end.b, elapsed, duration), EaseOutCubic(start.a, end.a, elapsed, duration));
    }

    public static float EaseInOutCubic(float start, float end, float elapsed, float duration)
    {
        // t covers 0 to 2; the first half is a cubic ease-in to the midpoint.
        float t = elapsed / (duration / 2);
        if (t < 1)
        {
            return (end - start) / 2 * t * t * t + start;
        }
        // Shifted to -1..0, the second half eases out; at elapsed = duration t is 0, giving end.
        t -= 2;
        return (end - start) / 2 * (t * t * t + 2) + start;
    }

    public static Vector3 EaseInOutCubic(Vector3 start, Vector3 end, float elapsed, float duration)
    {
        return new Vector3(EaseInOutCubic(start.x, end.x, elapsed, duration), EaseInOutCubic(start.y, end.y, elapsed, duration), EaseInOutCubic(start.z, end.z, elapsed, duration));
    }

    public static float EaseOutBounce(float start, float end, float elapsed, float duration)
    {
        // 7.5625 is 2.75², so the first parabola reaches end at t = 1/2.75; later segments dip
        // back to 75%, 93.75% and 98.4375% of the way, and at t = 1 the last gives 7.5625 ×
        // (0.125/2.75)² + 0.984375 = 1.
        float c = end - start;
        float t = elapsed / duration;
        if (t < 1 / 2.75f)
        {
            return c * (7.5625f * t * t) + start;
        }
        if (t < 2 / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return c * (7.5625f * t * t + 0.75f) + start;
        }
        if (t < 2.5f / 2.75f)
        {
            t -= 2.25f / 2.75f;
            return c * (7.5625f * t * t + 0.9375f) + start;
        }
        t -= 2.625f / 2.75f;
        return c * (7.5625f * t * t + 0.984375f) + start;
    }

    public static Vector3 EaseOutBounce(Vector3 start, Vector3 end, float elapsed, float duration)
    {
        return new Vector3(EaseOutBounce(start.x, end.x, elapsed, duration), EaseOutBounce(start.y, end.y, elapsed, duration), EaseOutBounce(start.z, end.z, elapsed, duration));
    }
}
