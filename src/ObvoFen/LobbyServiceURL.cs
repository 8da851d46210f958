/*
 * A lazily created singleton that turns a service enum into a request URL. Most endpoints are
 * built from base URLs in the server info held by LobbyPropertiesManager, so that info must be
 * loaded before GetUrl is called. Game login uses ReconnectUrl instead, and it returns the empty
 * string unless that URL was set first.
 */
using UnityEngine;

namespace ObvoFen
{
    public class LobbyServiceURL {
        private static LobbyServiceURL mInstance;
        private string reconnectUrl = string.Empty;

        private LobbyServiceURL () { }

        public static LobbyServiceURL Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new LobbyServiceURL ();
                }
                return mInstance;
            }
        }

        public string ReconnectUrl{
            set{
                reconnectUrl = value;
            }
            get{
                return reconnectUrl;
            }
        }

        public string GetUrl(LobbyServiceAPI serviceType)
        {
            switch(serviceType){
                case LobbyServiceAPI.LobbyServiceStatus:
                // Concatenated as is, so lobbyServiceUrl needs its trailing slash; the client type
                // becomes a query value.
                return LobbyPropertiesManager.Instance.serverInfo.lobbyServiceUrl + "MobileLobby/ServiceStatus?clientType=" + 
                    LobbyPropertiesManager.Instance.clientType + "&appKey=YOUR_APP_KEY";

                case LobbyServiceAPI.LobbyLogin:
                return LobbyPropertiesManager.Instance.serverInfo.lobbyServiceUrl + "MobileLobby/Login";

                case LobbyServiceAPI.LobbyGameLogin:
                return reconnectUrl;

                case LobbyServiceAPI.GetWithdrawalBank:
                // The wallet endpoints share walletServiceUrl, which also needs its trailing
                // separator.
                return LobbyPropertiesManager.Instance.serverInfo.walletServiceUrl + "GetWithdrawalBank";

                case LobbyServiceAPI.Register:
                return LobbyPropertiesManager.Instance.serverInfo.walletServiceUrl + "Register";

                default: 
                    break;
            }
            // Values outside the listed cases return null.
            return null;
        }
    }
}
