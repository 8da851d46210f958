/*
 * Request bodies sent to the lobby: account login with an app key, game login with a token and
 * language, and registration with bank details and names given in NameInfo form.
 */
using UnityEngine;

namespace ObvoFen
{
    public class LobbyGameLoginRequest
    {
        public string Token;
        public string Game;
        public string Language;
        public string TargetPlatform;
    }

    public class LobbyLoginRequest
    {
        public string LoginId;
        public string Password;
        public int ClientType;
        public string AppKey;
    }

    public class LobbyRegisterRequest
    {
        public string LoginId;
        public string Password;
        public string BankId;
        public string BankAccNo;
        public NameInfo FirstName;
        public NameInfo LastName;
        public bool IsBonus;
    }
}
