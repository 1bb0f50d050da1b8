/// <summary>
/// The four world kinds; Scenes builds one UniverseTheme for each.
/// </summary>
public enum UniverseType
{
    beach,
    forest,
    desert,
    meadow
}
