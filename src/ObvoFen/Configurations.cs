/*
 * Holds build-wide constants (version, build number, environment, remote config file names,
 * PlayerPrefs key names) and the app's orientation switch. Setting SwitchToPortrait rewrites all
 * four Unity autorotation flags as one portrait pair against one landscape pair. It then calls the
 * UpdateOrientation hook, which LobbyCoreManager assigns in its Awake so the screen can be
 * re-locked to match. Reading SwitchToPortrait reports only the upright portrait flag.
 */
using System;
using UnityEngine;

namespace ObvoFen
{
    public class Configurations
    {
        public const string VERSION_STRING = "2.0.24";
        public const Int32 BUILD_NUMBER = 56;
        public const string appKey = "epthb";
        public const string APPLE_DEVELOPER_TEAM_ID = "TEAM_ID_PLACEHOLDER";
        public const Environment CurrentEnvironment = Environment.PROD;
        public const string ConfigPath = "https://tcdn.lobby.example/web/lobby/core/common/configs/";
        public const string ServerConfig = "server-config.json";
        public const string GameDataConfig = "arcade-game-data.json";
        public const string LobbyErrorConfig = "lobby-error.json";
        /// <summary>
        /// Prefix string compared with nothing here; kept alongside the Android value of
        /// ClientPlatform.
        /// </summary>
        public const string Platform_Prefix = "android";

        /* Player Pref Setting */
        public const string KEY_USERNAME = "epic-username";
        public const string KEY_PASSWORD = "epic-password";
        public const string KEY_REMEMBER = "epic-remember";
        public const string KEY_FULLSCREEN = "epic-fullscreen";
        public const string KEY_VIBRATION = "epic-vibration";
        public const string KEY_LANGUAGE = "epic-language";
        public const string KEY_BGM_MODE = "epic-bgm-mode";
        public const string KEY_SFX_MODE = "epic-sfx-mode";
        public const string KEY_TRANSFER_STRING = "epic-transfer-string";

        /// <summary>
        /// Read-only view of a static field that is set only in its initializer, so it is Android
        /// for the whole run.
        /// </summary>
        public static GameClientPlatform ClientPlatform => _clientPlatform;
        /// <summary>
        /// Null until LobbyCoreManager.Awake assigns it, which is why the setter below checks
        /// before calling.
        /// </summary>
        public static System.Action UpdateOrientation;

        private static GameClientPlatform _clientPlatform = GameClientPlatform.Android;

        /// <summary>
        /// Turning portrait on allows both portrait rotations and forbids both landscape ones, and
        /// false does the reverse, so exactly one pair is ever enabled by this setter.
        /// </summary>
        public static bool SwitchToPortrait
        {
            get => Screen.autorotateToPortrait;
            set
            {
                Screen.autorotateToPortrait = value;
                Screen.autorotateToPortraitUpsideDown = value;
                Screen.autorotateToLandscapeLeft = !value;
                Screen.autorotateToLandscapeRight = !value;
                // The hook runs after all four flags are written, so the handler sees the final
                // allowed set.
                if (UpdateOrientation != null)
                { 
                    UpdateOrientation();
                }
            }
        }

        /// <summary>
        /// An allowed orientation maps to its own screen orientation; any other gives LandscapeLeft.
        /// </summary>
        private static ScreenOrientation DeviceOrientationToScreenOrientation(DeviceOrientation deviceOrientation)
        {
            switch (deviceOrientation)
            {
                // Unknown, FaceUp and FaceDown readings reach this branch; C# does not care that
                // it comes first.
                default:
                    return ScreenOrientation.LandscapeLeft;
                case DeviceOrientation.Portrait:
                    {
                        if (Screen.autorotateToPortrait)
                        {
                            return ScreenOrientation.Portrait;
                        }
                        // Breaking out leads to the final return: a Portrait reading while
                        // autorotateToPortrait is false yields LandscapeLeft.
                        break;
                    }
                case DeviceOrientation.PortraitUpsideDown:
                    {
                        if (Screen.autorotateToPortraitUpsideDown)
                        {
                            return ScreenOrientation.PortraitUpsideDown;
                        }
                        break;
                    }
                case DeviceOrientation.LandscapeLeft:
                    {
                        if (Screen.autorotateToLandscapeLeft)
                        {
                            return ScreenOrientation.LandscapeLeft;
                        }
                        break;
                    }
                case DeviceOrientation.LandscapeRight:
                    {
                        if (Screen.autorotateToLandscapeRight)
                        {
                            return ScreenOrientation.LandscapeRight;
                        }
                        break;
                    }
            }
            return ScreenOrientation.LandscapeLeft;
        }
    }
}
