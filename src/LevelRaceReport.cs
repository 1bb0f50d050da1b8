using UnityEngine;

/// <summary>
/// What one race of a level reports: taps, drag of the held touch, time, result and fevers.
/// </summary>
public class LevelRaceReport
{
    public int level;
    public int taps;
    public float touchDragDistance;
    public float avgDrag;
    public float releasedTime;
    public float levelStartTime;
    public float duration;
    public bool succeeded;
    public int feverNum;
    Vector3 lastTouchPosition = Input.mousePosition;

    public LevelRaceReport(int level)
    {
        this.level = level;
    }

    public void RegisterTap()
    {
        taps++;
        lastTouchPosition = Input.mousePosition;
    }

    /// <summary>
    /// Called each physics step while the touch is held: the drag since the last step adds to the
    /// distance and to a running average that weighs each step by 10%.
    /// </summary>
    public void RegisterTouchDrag()
    {
        float drag = (Input.mousePosition - lastTouchPosition).magnitude;
        lastTouchPosition = Input.mousePosition;
        touchDragDistance += drag;
        avgDrag = 0.9f * avgDrag + 0.1f * drag;
    }

    public void NotTouching()
    {
        releasedTime += Time.deltaTime;
    }

    public void LevelDone(bool succeeded)
    {
        this.succeeded = succeeded;
        duration = Time.time - levelStartTime;
    }
}
