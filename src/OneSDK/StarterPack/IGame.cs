namespace OneSDK.StarterPack
{
    /// <summary>
    /// A game that a lobby launches: the lobby calls it through this contract.
    /// </summary>
    public interface IGame
    {
        void OnInitialize(int code, string gameTicket, float musicVolume, float sfxVolume, int language, int enviroment);
        void OnNewTicketArrived(int code, string ticket);
        void OnCleanup();
        void OnError(int code, string message);
    }
}
