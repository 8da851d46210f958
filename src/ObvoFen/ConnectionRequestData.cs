/*
 * Names the lobby service endpoints and bundles what one service call needs: endpoint, key,
 * message body, HTTP request, reply resolver, and switches for error handling and logging.
 */
using BestHTTP;
using System;

public enum LobbyServiceAPI{
    LobbyServiceStatus,
    LobbyLogin,
    LobbyGameLogin,
    GetWithdrawalBank,
    Register
}

namespace ObvoFen
{
    [Serializable]
    public class ConnectionRequestData{
        public LobbyServiceAPI serviceApiType;
        public string serviceApiKey;
        public string requestMsg = string.Empty;
        public HTTPRequest request;
        public IServiceDataResolver resolver;
        public bool hasConnectionErrorHandling = true;
        public ServiceResponseDataType responseDataType;
        public bool hasEnableLogging;
    }
}
