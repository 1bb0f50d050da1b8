/// <summary>
/// Vibration setting; Scenes supplies one vibrate sprite for each value.
/// </summary>
public enum VibrateState
{
    on,
    off
}
