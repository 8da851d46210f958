namespace ObvoFen
{
    /// <summary>
    /// Kinds of content a streamable asset can ask for; used as a set of flags.
    /// </summary>
    [System.Flags]
    public enum RequestType
    {
        scene = 1
    }

    public enum RequestAssetType
    {
        undefined,
        texture,
        prefab,
        scene
    }

    /// <summary>
    /// Numbers follow the Category values of arcade-game-data.json (see P8GameInfo.SetCategory).
    /// </summary>
    public enum GameCategory
    {
        ARCADE = 0,
        TABLE = 1,
        LIVE_CASINO = 2,
        NONE = 3
    }

    public enum PopupType
    {
        ERROR,
        NORMAL,
        WARNING
    }

    public enum AppState
    {
        None,
        Init,
        Login,
        Lobby,
        WebGame,
        UnityGame
    }

    public enum LoadingType
    {
        SCENE,
        ASSET
    }

    /// <summary>
    /// Client type sent to the lobby service; 2 is the web client.
    /// </summary>
    public enum ClientTypes
    {
        Web = 2
    }

    public enum Environment
    {
        PROD
    }

    public enum GameClientPlatform
    {
        Android
    }

    /// <summary>
    /// How a service reply is handed to its resolver.
    /// </summary>
    public enum ServiceResponseDataType
    {
        Type_String
    }
}
