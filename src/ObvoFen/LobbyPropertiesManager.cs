/*
 * Keeps lobby-wide state in one lazily created object: login data, server info, game list, error
 * table and background textures. It builds the redirect URL by setting and removing query
 * parameters found through regex matches. It looks up localized error text by status code and,
 * when the object is first created, loads remembered login credentials from PlayerPrefs. The
 * texture properties hand the previous texture to the ReleaseTexture callback before they replace
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;

namespace ObvoFen
{
    #region PropertiesInfoClass

    /// <summary>
    /// Error title and message, each in three languages, as built by GetErrorDetail from the error
    /// table.
    /// </summary>
    public class ErrorDetails
    {
        public LocalizeErrorDetail title = null;
        public LocalizeErrorDetail message = null;
        public ErrorDetails(LocalizeErrorDetail _title, LocalizeErrorDetail _message)
        {
            this.title = _title;
            this.message = _message;
        }
    }

    public class LocalizeErrorDetail
    {
        public string en;
        public string zh;
        public string th;

        public LocalizeErrorDetail(string _en, string _zh, string _th)
        {
            this.en = _en;
            this.zh = _zh;
            this.th = _th;
        }
    }

    #endregion PropertiesInfoClass

    #region Properties Class

    public class LobbyPropertiesManager
    {
        public PlayerLoginInfo playerLoginInfo = null;

        public DateTime epochStart = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Local);
        public int Timestamp
        {
            get
            {
                // Whole seconds since epochStart in local time, truncated by the int cast; for
                // example, one day after epochStart gives 86400.
                return (int)(DateTime.Now - epochStart).TotalSeconds;
            }
        }

        public ServerInfo serverInfo = null;
        public LobbyLoginResponse lobbyLoginResponse = null;
        public List<WithdrawalBankInfo> withdrawalBanks = null;
        public JSONNode errorList = null;
        public ArcadeGameList arcadeGameData = null;

        private string redirectUrl = null;
        public string RedirectURL
        {
            get
            {
                // redirectUrl must hold a string before this is read. Example: a stored
                // base?code=x&a=1 becomes base?a=1&cid=..&lang=..&bgm=..&sfx=.., because the four
                // values are added or replaced first and then param7, o and code are removed, with
                // the first parameter's ? passing to the one after it.
                string queryUrl = AppendQueryStringUrl(redirectUrl, "cid", clientType.ToString());
                queryUrl = AppendQueryStringUrl(queryUrl, "lang", LobbySettingManager.Instance.GetLanguageString());
                queryUrl = AppendQueryStringUrl(queryUrl, "bgm", LobbySettingManager.Instance.GetBgmVolume().ToString());
                queryUrl = AppendQueryStringUrl(queryUrl, "sfx", LobbySettingManager.Instance.GetSfxVolume().ToString());
                queryUrl = RemoveQueryStringUrl(queryUrl, "param7");
                queryUrl = RemoveQueryStringUrl(queryUrl, "o");
                queryUrl = RemoveQueryStringUrl(queryUrl, "code");
                return queryUrl;
            }
            set
            {
                redirectUrl = value;
            }
        }
        // Resolve Client Type
        public Environment environment;
        /// <summary>
        /// ResolveClientType sets this to Web again in the constructor, and RedirectURL sends it as
        /// the cid value.
        /// </summary>
        public int clientType = (int)ClientTypes.Web;

        private Texture2D defaultBG;
        public Texture2D DefaultBG
        {
            get
            {
                return defaultBG;
            }
            set
            {
                // The previous texture is passed to the callback before the field changes, even
                // when that texture is null.
                if (ReleaseTexture != null)
                {
                    ReleaseTexture(defaultBG);
                }
                defaultBG = value;
            }
        }

        public Texture2D loginBG;
        public Texture2D LoginBG
        {
            get
            {
                return loginBG;
            }
            set
            {
                if (ReleaseTexture != null)
                {
                    ReleaseTexture(loginBG);
                }
                loginBG = value;
            }
        }

        public Texture2D gameBG;
        public Texture2D GameBG
        {
            get
            {
                return gameBG;
            }
            set
            {
                if (ReleaseTexture != null)
                {
                    ReleaseTexture(gameBG);
                }
                gameBG = value;
            }
        }

        /// <summary>
        /// Receives each background texture that is replaced; while it is null, replacing a texture
        /// releases nothing.
        /// </summary>
        public Action<UnityEngine.Object> ReleaseTexture;

        #region WebArcade

        public bool isBackFromFishGame = false;
        public bool isLogin = false;

        private bool isWebArcade = false;
        public bool IsWebArcade
        {
            get
            {
                return isWebArcade;
            }
            set
            {
                isWebArcade = value;
            }
        }

        private bool isPortrait = false;
        public bool IsPortrait
        {
            get
            {
                return isPortrait;
            }
            set
            {
                // Writes the same value to Configurations.SwitchToPortrait, so the two stay equal.
                Configurations.SwitchToPortrait = isPortrait = value;
            }

        }

        #endregion WebArcade

        protected static LobbyPropertiesManager mInstance;
        public static LobbyPropertiesManager Instance
        {
            get
            {
                // Created on the first read of Instance; every later read returns the same object.
                if (mInstance == null)
                {
                    mInstance = new LobbyPropertiesManager();
                }
                return mInstance;
            }
        }

        public LobbyPropertiesManager()
        {
            this.lobbyLoginResponse = new LobbyLoginResponse();
            this.serverInfo = new ServerInfo();

            // The client type is resolved before the remembered login, and playerLoginInfo stays
            // null unless the remember flag is set.
            ResolveClientType();
            CheckAutoLogin();
        }

        private void ResolveClientType()
        {
            this.clientType = (int)ClientTypes.Web;
        }

        private void CheckAutoLogin()
        {
            if (isAutoLogin)
            {
                // A missing key gives an empty string for that field.
                playerLoginInfo = new PlayerLoginInfo(PlayerPrefs.HasKey("epic-username") ? PlayerPrefs.GetString("epic-username") : string.Empty, PlayerPrefs.HasKey("epic-password") ? PlayerPrefs.GetString("epic-password") : string.Empty);
            }
        }

        public void ResetPlayPrefs()
        {
            PlayerPrefs.SetString("epic-username", string.Empty);
            PlayerPrefs.SetString("epic-password", string.Empty);
            // Storing zero here makes isAutoLogin false the next time the object is created.
            PlayerPrefs.SetInt("epic-remember", 0);
            PlayerPrefs.Save();
        }

        public bool isAutoLogin
        {
            get
            {
                // A missing key counts as 0, and any nonzero stored value means the login is
                // remembered.
                return (PlayerPrefs.HasKey("epic-remember") ? PlayerPrefs.GetInt("epic-remember") : 0) == 0 ? false : true;
            }
        }

        public ErrorDetails GetErrorDetail(int code)
        {
            // errorList must be loaded before any call. Entries are looked up as error, then code
            // text, then title or description, then language; a code with no entry returns null,
            // and the login handler then uses the 500 entry instead.
            if (errorList["error"][code.ToString()] != null)
            {
                return new ErrorDetails(
                    new LocalizeErrorDetail(
                        (string)errorList["error"][code.ToString()]["title"]["en-us"],
                        (string)errorList["error"][code.ToString()]["title"]["zh-cn"],
                        (string)errorList["error"][code.ToString()]["title"]["th-th"]
                    ),
                    new LocalizeErrorDetail(
                        (string)errorList["error"][code.ToString()]["description"]["en-us"],
                        (string)errorList["error"][code.ToString()]["description"]["zh-cn"],
                        (string)errorList["error"][code.ToString()]["description"]["th-th"]
                    )
                );
            }
            return null;
        }

        string GetQueryString(string url, string param)
        {
            string _queryString = null;
            // The matched text includes the leading ? or &; with no match, Value is an empty
            // string.
            Regex _rx = new Regex("[\\?&]" + param + "=([^&#]*)");
            Match _m = _rx.Match(url);
            _queryString = _m.Value;
            return _queryString;
        }

        string AppendQueryStringUrl(string url, string param, string value)
        {
            string _queryString = null;
            Regex _rx = new Regex("[\\?&]" + param + "=([^&#]*)");
            Match _m = _rx.Match(url);
            _queryString = _m.Value;

            string _paramConnector = string.Empty;
            string _updatedUrl = string.Empty;

            if (string.IsNullOrEmpty(_queryString) == true)
            {
                // An absent parameter is appended with ? when the URL has no query yet, otherwise
                // with &; for example, adding lang=en to a?x=1 gives a?x=1&lang=en.
                bool _containsParams = url.Contains("?");
                _paramConnector = _containsParams == true ? "&" : "?";
                _updatedUrl = url + _paramConnector + param + "=" + value;
            }
            else
            {
                // A present parameter keeps its own leading ? or & and only its value changes:
                // setting lang to zh in a?lang=en&x=1 gives a?lang=zh&x=1.
                _paramConnector = _queryString.Substring(0, 1);
                _updatedUrl = url.Replace(_queryString, _paramConnector + param + "=" + value);
            }

            return _updatedUrl;
        }

        string RemoveQueryStringUrl(string url, string param)
        {
            string _queryString = null;
            Regex _rx = new Regex("[\\?&]" + param + "=([^&#]*)");
            Match _m = _rx.Match(url);
            _queryString = _m.Value;

            string _updatedUrl = string.Empty;

            // Examples: removing code from a?code=x&b=1 gives a?b=1, from a?b=1&code=x gives
            // a?b=1, and from a?code=x gives a.
            if (string.IsNullOrEmpty(_queryString) == false)
            {
                // A first parameter hands its "?" on to the one after it.
                _updatedUrl = _queryString.StartsWith("?") && url.Contains(_queryString + "&") ? url.Replace(_queryString + "&", "?") : url.Replace(_queryString, string.Empty);
            }
            else
            {
                _updatedUrl = url;
            }

            return _updatedUrl;
        }
    }

    #endregion Properties Class
}
