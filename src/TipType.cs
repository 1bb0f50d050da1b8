/// <summary>
/// Indexes TipManager's texts and sprites; swipe and none have no text.
/// </summary>
public enum TipType
{
    nosteer,
    slowdown,
    fever,
    boss,
    jump,
    swipe,
    none
}
