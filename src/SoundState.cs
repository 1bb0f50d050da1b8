/// <summary>
/// Sound setting: all on, music off, or all off.
/// </summary>
public enum SoundState
{
    on,
    musicOff,
    off
}
