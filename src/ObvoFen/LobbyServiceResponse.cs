/*
 * Serializable shapes of lobby and wallet replies, plus NameInfo, which holds a name in English
 * and Thai. Every reply type carries an integer Status next to its payload.
 * GetWithdrawalBankResponse repeats BaseResponse's fields rather than inheriting them.
 */
using System.Collections.Generic;
using System;

namespace ObvoFen
{
    [Serializable]
    public class NameInfo
    {
        public string EN;
        public string TH;

        public NameInfo(string en, string th){
            EN = en;
            TH = th;
        }
    }

    [Serializable]
    public class BaseResponse
    {
        public int Status;
        public string Description;
    }

    [Serializable]
    public class GetWithdrawalBankResponse{
        public List<WithdrawalBankInfo> Bank;
        public int Status;
        public string Description;
    }

    [Serializable]
    public class WithdrawalBankInfo
    {
        public string Id;
        public string IdSMS;
        public NameInfo Name;
    }

    [Serializable]
    public class LobbyGameLoginResponse
    {
        public string GameTicket;
        public string GameUrl;
        public int Status;
        public string Ts;
    }

    [Serializable]
    public class LobbyLoginResponse
    {
        public string Token;
        public string Url;
        public int Status;
        public string Ts;
    }

    [Serializable]
    public class LobbyServiceStatusResponse
    {
        /// <summary>
        /// The maintenance flag arrives as text, not a bool.
        /// </summary>
        public string IsMaintenance;
        public int Status;
        /// <summary>
        /// Ts is an int here but a string in the login replies.
        /// </summary>
        public int Ts;
    }
}
