namespace ObvoFen
{
    /// <summary>
    /// Receives the reply of a lobby service request; _resolveResult says whether the reply was
    /// taken.
    /// </summary>
    public interface IServiceDataResolver
    {
        void OnDataReceived(LobbyServiceAPI _serviceType, object _response, out bool _resolveResult);
    }
}
