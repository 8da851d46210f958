/*
 * Sets a Text to the English, Chinese or Thai string for the current language, once on start and
 * again on each "language-changed" event. It unregisters when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObvoFen
{
    [RequireComponent(typeof(Text))]
    public class UITextLocalize : MonoBehaviour {

        [TextArea]
        public string en_string;

        [TextArea]
        public string zh_string;

        [TextArea]
        public string th_string;

        private Text target;

        private void Start()
        {
            LobbyEventManager.Instance.RegisterUnityEvent("language-changed", OnLanguageSettingChanged);
            target = GetComponent<Text>();

            // Applying once here covers the language chosen before this object existed, since the
            // event reports only later changes.
            OnLanguageSettingChanged();
        }

        private void OnDestroy()
        {
            LobbyEventManager.Instance.RemoveUnityEvent("language-changed", OnLanguageSettingChanged);
        }

        private void OnLanguageSettingChanged()
        {
            switch (LobbySettingManager.Instance.GetLanguageString()){
                case "en-us":
                    target.text = en_string;
                    break;
                case "zh-cn":
                    target.text = zh_string;
                    break;
                case "th-th":
                    target.text = th_string;
                    break;
                default:
                    // Any other language code shows the English string.
                    target.text = en_string;
                    break;
            }
        }
    }
}
