/*
 * Holds the result and road settings of one auto-played level and writes them as one CSV line,
 * with columns in the order csvHeader lists, level first. Difficulty uses three decimals and the
 * invariant culture, so its decimal point can't become a comma that splits the column.
 */
using System.Globalization;

/// <summary>
/// One auto-played level, printed as a CSV row when auto-play stops.
/// </summary>
public class AutoPlayReport
{
    public bool succeeded;
    public int placeInGoal;
    public int level;
    public int roadLength;
    public int requestedRoadLength;
    public int enemies;
    public int enemyHeadStart;
    public int feverSpots;
    public int bridges;
    public float difficulty;

    public static string csvHeader()
    {
        return "level,succeeded,placeInGoal,roadLength,requestedRoadLength,enemies,enemyHeadStart,feverSpots,bridges,difficulty\n";
    }

    public override string ToString()
    {
        return level + "," + succeeded + "," + placeInGoal + "," + roadLength + "," + requestedRoadLength + "," + enemies + ","
            + enemyHeadStart + "," + feverSpots + "," + bridges + "," + difficulty.ToString("0.000", CultureInfo.InvariantCulture);
    }
}
