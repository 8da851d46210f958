namespace OneSDK.StarterPack
{
    /// <summary>
    /// Platform sent as TargetPlatform in a game login.
    /// </summary>
    public enum TARGET_PLATFORM
    {
        BROWSER = 2
    }

    /// <summary>
    /// Environment code handed to a game: 0 PROD, 1 UAT.
    /// </summary>
    public enum GameEnviroment
    {
        PROD = 0,
        UAT = 1
    }

    /// <summary>
    /// The app a game was launched from.
    /// </summary>
    public enum AppType
    {
        THAI_AGENT,
        MALAYSIA_CASH
    }
}
