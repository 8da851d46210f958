namespace OneSDK.StarterPack
{
    /// <summary>
    /// The lobby's side of the contract: a game finds it on the object tagged "GameMetadata".
    /// </summary>
    public interface IGameHelper
    {
        void Init(string gameId, IGame game);
        void BackToAppStart();
        void BackToLobby();
        void ChangeLanguage(int languageCode);
        int EnvironmentCode();
        bool GetFullScreen();
        string GetGameIdFromLobby();
        int GetLanguageCode();
        float GetMusicVolume();
        float GetSfxVolume();
        void ReloadScene();
        void ReportError(int code, string message, string gameId);
        void RequestGameTicket();
        void SetFullScreen(bool isFull);
        void SetMusicVolume(float musicValue);
        void SetSfxVolume(float sfxValue);
    }
}
