/*
 * An IGameHelper whose members do nothing: each action method has an empty body, and each query
 * returns zero, false or an empty string.
 */
using System;
using UnityEngine;

namespace OneSDK.StarterPack
{
    public class SampleGameHelper : IGameHelper
    {
        public string password;
        public string playerId;

        private void Start()
        {
        }

        public void BackToAppStart()
        {
        }

        public void BackToLobby()
        {
        }

        public void ChangeLanguage(int languageCode)
        {
        }

        /// <summary>
        /// Always 0, whatever the setup.
        /// </summary>
        public int EnvironmentCode()
        {
            return 0;
        }

        public bool GetFullScreen()
        {
            // Always false, and SetFullScreen stores nothing, so full screen always reads as off.
            return false;
        }

        public string GetGameIdFromLobby()
        {
            return String.Empty;
        }

        public string GetGameServiceUrl()
        {
            return String.Empty;
        }

        public int GetLanguageCode()
        {
            return 0;
        }

        /// <summary>
        /// Both volumes read as 0 while the volume setters ignore their input, so a set value is
        /// never reflected in a later get.
        /// </summary>
        public float GetMusicVolume()
        {
            return 0.0f;
        }

        public float GetSfxVolume()
        {
            return 0.0f;
        }

        /// <summary>
        /// Init keeps neither the game id nor the game.
        /// </summary>
        public void Init(string gameId, IGame game)
        {
        }

        public void ReloadScene()
        { 
        }

        public void ReportError(int code, string message, string gameId)
        { 
        }

        public void RequestGameTicket()
        {
        }

        public void SetFullScreen(bool isFull)
        {
        }

        public void SetMusicVolume(float musicValue)
        {
        }

        public void SetSfxVolume(float sfxValue)
        {
        }
    }
}
