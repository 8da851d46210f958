/*
 * Player settings kept in PlayerPrefs and read back on every access, so all instances share the
 * same values. Booleans are stored as text and default to true, and each setter saves at once.
 * Sound changes raise a static event carrying both flags, and a language change raises the lobby's
 * "language-changed" event.
 */
using System;
using UnityEngine;

namespace ObvoFen{

    [Serializable]
    public class SoundSettings
    {
        public delegate void SoundSettingChanged(bool hasMusic, bool hasSfx);
        /// <summary>
        /// The event is static, so handlers hear changes from any SoundSettings instance and stay
        /// subscribed until removed.
        /// </summary>
        public static event SoundSettingChanged OnSoundSettingChanged;

        private void DispatchEvent(){
            if(OnSoundSettingChanged != null){
                OnSoundSettingChanged(HasBgm, HasSfx);
            }
        }

        public bool HasBgm{
            get{
                // bool.Parse reads the stored "True"/"False" text regardless of case. Any other
                // stored text throws FormatException.
                return bool.Parse(PlayerPrefs.GetString("epic-bgm-mode","true"));
            }
            set{
                PlayerPrefs.SetString("epic-bgm-mode",value.ToString());
                PlayerPrefs.Save();
                DispatchEvent();
            }
        }

        public bool HasSfx{
            get{
                return bool.Parse(PlayerPrefs.GetString("epic-sfx-mode","true"));
            }
            set{
                PlayerPrefs.SetString("epic-sfx-mode",value.ToString());
                PlayerPrefs.Save();
                DispatchEvent();
            }
        }

        public float BgmVolume{
            get
            {
                // Volume is only on or off: setting 0.3 stores true and reads back as 1.0, while 0
                // or below stores false.
                return HasBgm ? 1.0f : 0.0f;
            }
            set
            {
                HasBgm = value > 0;
            }
        }

        public float SfxVolume{
            get
            {
                return HasSfx ? 1.0f : 0.0f;
            }
            set
            {
                HasSfx = value > 0;
            }
        }
    }

    [Serializable]
    public class SystemSettings
    {
        public int Language{
            get{
                // Defaults to 2 when nothing is stored.
                return PlayerPrefs.GetInt("epic-language",2);
            }
            set{
                // An unchanged value skips both the save and the event, so listeners run only on a
                // real change.
                if(PlayerPrefs.GetInt("epic-language", 2) != value){
                    PlayerPrefs.SetInt("epic-language",value);
                    PlayerPrefs.Save();
                    LobbyEventManager.Instance.DispatchEvent("language-changed");
                }
            }
        }

        public bool IsFullScreen{
            get{
                return bool.Parse(PlayerPrefs.GetString("epic-fullscreen","true"));
            }
            set{
                PlayerPrefs.SetString("epic-fullscreen", value.ToString());
                PlayerPrefs.Save();
            }
        }

        public bool Vibration{
            get{
                return bool.Parse(PlayerPrefs.GetString("epic-vibration","true"));
            }
            set{
                PlayerPrefs.SetString("epic-vibration", value.ToString());
                PlayerPrefs.Save();
            }
        }
    }
}
