/*
 * Shows a popup by instantiating the prefab under the parent transform, placing it at the local
 * origin and passing the texts and the optional button action to its PopupPanelController.
 */
using UnityEngine;

namespace ObvoFen
{
    public class LobbyPopupManager : Singleton<LobbyPopupManager>
    {
        public GameObject popupPrefab;
        public Transform parent;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Each call creates a new panel, so popups raised in quick succession stack up.
        /// </summary>
        public void TriggerPopupPanel(PopupType popupType, string txtTitle, string txtCode, string txtMessage, string txtButton_1 = "", System.Action actionButton_1 = null)
        {
            GameObject popupPanel = Instantiate(popupPrefab, parent);
            popupPanel.transform.localPosition = new Vector2(0,0);
            popupPanel.GetComponent<PopupPanelController>().SetupPanel(popupType,  txtTitle, txtCode, txtMessage, txtButton_1, actionButton_1);
        }
    }
}
