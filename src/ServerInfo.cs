/// <summary>
/// Server settings: maintenance flag, asset, lobby, wallet, download and bundle base URLs, music
/// delay, latest version and app URL.
/// </summary>
public class ServerInfo
{
    public bool isMaintenance;
    public string assetUrl;
    public string assetTheme;
    public string lobbyServiceUrl;
    public string walletServiceUrl;
    public string downloadUrl;
    public string bundleUrl;
    public float bgmDelay;
    public string latestVersion;
    public string appUrl;
}
