/*
 * Central scene singleton that, in Awake, collects the other lobby managers, gives the properties
 * manager a texture release action and installs the orientation hook used by
 * Configurations.SwitchToPortrait. Changes to AppState raise the "core-appstate-changed" event
 * when a listener is registered. Update records the last landscape side the device reported while
 * landscape is allowed. UpdateOrientation uses that record to lock Screen.orientation to a side
 * the current flags allow, and autorotation is turned back on 0.25 s later.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ObvoFen
{
    public class LobbyCoreManager : Singleton<LobbyCoreManager>
    {
        private LobbyServiceManager mLobbyServiceManager;
        private LobbySettingManager mLobbySettingManager;
        private LobbyLocalizationManager mLobbyLocalizationManager;
        private LobbyPopupManager mLobbyPopupManager;
        private LobbyP8GameManager mLobbyP8GameManager;
        private LobbyEventManager mLobbyEventManager;
        private LobbyPropertiesManager mLobbyPropertiesManager;    
        private LobbySceneManager mLobbySceneManager;
        private LobbyStreamContentManager mLobbyStreamContentManager;
        private AppState appState;
        private Action<UnityEngine.Object> DestroyAction;

        #region Property
        /// <summary>
        /// Assigning the value it already holds does nothing, so listeners hear only real changes.
        /// </summary>
        public AppState AppState
        {
            get { return appState; }
            set {
                if (appState != value)
                {
                    appState = value;
                    OnAppStateChanged();
                }
            }
        }

        #endregion

        protected override void Awake(){
            base.Awake();

            // Destroys the object with asset destruction allowed, then asks Unity to unload assets
            // no longer referenced.
            DestroyAction = (UnityEngine.Object obj) =>{
                UnityEngine.Object.DestroyImmediate(obj, true);
                Resources.UnloadUnusedAssets();
            };


            // Locks the screen to an allowed orientation at once, then restores free rotation
            // after 0.25 s; cancelling first means rapid toggles restart the timer instead of
            // queuing several.
            Configurations.UpdateOrientation = () => {
                UpdateOrientation();
                CancelInvoke("EnableAutoRotation");
                Invoke("EnableAutoRotation", 0.25f);
            };

            // The properties manager must be fetched before its ReleaseTexture is assigned on the
            // next line.
            mLobbyEventManager          = LobbyEventManager.Instance;
            mLobbyPropertiesManager     = LobbyPropertiesManager.Instance;
            mLobbyPropertiesManager.ReleaseTexture = DestroyAction;
            mLobbyServiceManager        = LobbyServiceManager.Instance;
            mLobbySettingManager        = LobbySettingManager.Instance;
            mLobbyLocalizationManager   = LobbyLocalizationManager.Instance;

            // These managers are read from this same GameObject, so any that are not attached
            // leave their field null.
            mLobbyP8GameManager     = GetComponent<LobbyP8GameManager>();
            mLobbyPopupManager      = GetComponent<LobbyPopupManager>();
            mLobbySceneManager      = GetComponent<LobbySceneManager>();
            mLobbyStreamContentManager = GetComponent<LobbyStreamContentManager>();
        }

        private void OnAppStateChanged()
        {
            // DispatchEvent indexes the dictionary directly and would throw for an unregistered
            // name, hence the check.
            if(LobbyEventManager.Instance.IsValidEvent("core-appstate-changed"))
            {
                LobbyEventManager.Instance.DispatchEvent("core-appstate-changed");
            }
        }

        /// <summary>
        /// Holds the enum default, DeviceOrientation.Unknown, until a landscape reading is
        /// recorded.
        /// </summary>
        private DeviceOrientation lastDeviceOrientation;
        void Update(){
            {
                // Only landscape readings are recorded, and only while a landscape rotation is
                // allowed; portrait, flat and unknown readings leave the last side unchanged.
                if (Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight)
                {
                    if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                    {
                        lastDeviceOrientation = DeviceOrientation.LandscapeLeft;
                    }
                    else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                    {
                        lastDeviceOrientation = DeviceOrientation.LandscapeRight;
                    }
                    return;
                }
            }
        }

        private void EnableAutoRotation()
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        /// <summary>
        /// Chooses a fixed orientation from the live device reading and the autorotation flags; the
        /// lock lasts until EnableAutoRotation runs.
        /// </summary>
        private void UpdateOrientation()
        {
            switch (Input.deviceOrientation)
            {
                case DeviceOrientation.Portrait:
                    {
                        if (Screen.autorotateToPortrait)
                        {
                            Screen.orientation = ScreenOrientation.Portrait;
                        }
                        else
                        {
                            // Portrait is held while portrait is forbidden, so the screen stays on
                            // the last recorded landscape side, or LandscapeLeft if none was
                            // recorded.
                            Screen.orientation = lastDeviceOrientation == DeviceOrientation.LandscapeLeft ? ScreenOrientation.LandscapeLeft :
                                                 lastDeviceOrientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight :
                                                 ScreenOrientation.LandscapeLeft;
                        }
                    }
                    break;
                case DeviceOrientation.PortraitUpsideDown:
                    {
                        if (Screen.autorotateToPortraitUpsideDown)
                        {
                            Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                        }
                        else
                        {
                            Screen.orientation = lastDeviceOrientation == DeviceOrientation.LandscapeLeft ? ScreenOrientation.LandscapeLeft :
                                                 lastDeviceOrientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight :
                                                 ScreenOrientation.LandscapeLeft;
                        }
                    }
                    break;
                case DeviceOrientation.LandscapeLeft:
                    {
                        if (Screen.autorotateToLandscapeLeft)
                        {
                            Screen.orientation = ScreenOrientation.LandscapeLeft;
                        }
                        else
                        {
                            // A landscape side that is forbidden falls back to Portrait;
                            // SwitchToPortrait(true) produces this, since it clears both landscape
                            // flags.
                            Screen.orientation = ScreenOrientation.Portrait;
                        }
                    }
                    break;
                case DeviceOrientation.LandscapeRight:
                    {
                        if (Screen.autorotateToLandscapeRight)
                        {
                            Screen.orientation = ScreenOrientation.LandscapeRight;
                        }
                        else
                        {
                            Screen.orientation = ScreenOrientation.Portrait;
                        }
                    }
                    break;
                default:
                    {
                        // Flat or unknown readings: with no portrait rotation allowed the screen
                        // takes the last landscape side, otherwise Portrait.
                        if (!Screen.autorotateToPortrait && !Screen.autorotateToPortraitUpsideDown)
                        {
                            // An Unknown record would also reach LandscapeLeft through the chained
                            // conditional, so both paths agree.
                            if (lastDeviceOrientation != DeviceOrientation.Unknown)
                            {
                                Screen.orientation = lastDeviceOrientation == DeviceOrientation.LandscapeLeft ? ScreenOrientation.LandscapeLeft :
                                                     lastDeviceOrientation == DeviceOrientation.LandscapeRight ? ScreenOrientation.LandscapeRight :
                                                     ScreenOrientation.LandscapeLeft;
                            }
                            else
                            {
                                Screen.orientation = ScreenOrientation.LandscapeLeft;
                            }
                        }
                        else
                        {
                            Screen.orientation = ScreenOrientation.Portrait;
                        }
                    }
                    break;
            }
        }
    }
}
