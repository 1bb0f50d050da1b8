using UnityEngine;

public static class RSMath
{
    /// <summary>
    /// Heading of the vector around Y: forward is 0, right is 90, in degrees unless inDegrees is false.
    /// </summary>
    public static float GetAngleY(Vector3 v, bool inDegrees)
    {
        float angle = Mathf.Atan2(v.x, v.z);
        return inDegrees ? angle * Mathf.Rad2Deg : angle;
    }

    /// <summary>
    /// The same angle in (-180, 180]; e.g. 270 becomes -90.
    /// </summary>
    public static float FixAngle(float angle)
    {
        angle %= 360;
        if (angle > 180)
        {
            angle -= 360;
        }
        if (angle <= -180)
        {
            angle += 360;
        }
        return angle;
    }

    /// <summary>
    /// Angle of (x, y) in degrees, counter-clockwise from the x axis.
    /// </summary>
    public static float GetAngle(float x, float y)
    {
        return Mathf.Atan2(y, x) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Share of the way from from to to; e.g. 0.3 between 0.1 and 0.5 gives 0.5.
    /// </summary>
    public static float ProgressInInterval(float value, float from, float to)
    {
        return (value - from) / (to - from);
    }
}
