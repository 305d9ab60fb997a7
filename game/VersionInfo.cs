/// <summary>
/// A static flag that the game-start test expects HB_FullInit.Start to set.
/// </summary>
public static class VersionInfo
{
    public static bool defaultLanguageForcedOnLoad;
}
