/*
 * Swaps an Image's sprite to match the language reported by LobbySettingManager, using the THB set
 * instead of the default set when isThbDiff is on. It applies once on start and again on each
 * "language-changed" event, and unregisters when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ObvoFen
{
    [RequireComponent(typeof(Image))]
    public class UISpriteLocalize : MonoBehaviour
    {

        // Default sprite
        public Sprite def_en_sprite;
        public Sprite def_zh_sprite;
        public Sprite def_th_sprite;

        // THB exchange rate sprites
        public bool isThbDiff = false;
        public Sprite thb_en_sprite;
        public Sprite thb_zh_sprite;
        public Sprite thb_th_sprite;

        private Image target;

        private void Start()
        {
            LobbyEventManager.Instance.RegisterUnityEvent("language-changed", OnLanguageSettingChanged);
            target = GetComponent<Image>();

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
                    target.sprite = isThbDiff ? thb_en_sprite : def_en_sprite;
                    break;
                case "zh-cn":
                    target.sprite = isThbDiff ? thb_zh_sprite : def_zh_sprite;
                    break;
                case "th-th":
                    target.sprite = isThbDiff ? thb_th_sprite : def_th_sprite;
                    break;
                default:
                    // Unknown language codes fall back to the English sprite.
                    target.sprite = isThbDiff ? thb_en_sprite : def_en_sprite;
                    break;
            }
            // Resizes the Image to the new sprite's pixel size, so sprites of different sizes per
            // language are not stretched.
            target.SetNativeSize();
        }
    }
}
