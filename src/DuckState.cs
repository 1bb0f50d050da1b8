/// <summary>
/// A duck's state: alive, hit, dead or passed.
/// </summary>
public enum DuckState
{
    alive,
    isHit,
    dead,
    passed
}
