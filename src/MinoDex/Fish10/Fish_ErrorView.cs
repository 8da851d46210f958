using GSLibrary.Arcade.SlotBase;
using UnityEngine;
using UnityEngine.UI;
using MinoDex.Fish;

namespace MinoDex.Fish10
{
    /// <summary>
    /// Error panel shown over the table; closing it reloads the scene rather than just hiding the
    /// panel (after ShowExit it goes back to the lobby).
    /// </summary>
    public class Fish_ErrorView : MonoBehaviour
    {
        [SerializeField]
        private GameObject exitButton;
        [SerializeField]
        private GameObject errorMessage;

        private void Awake()
        {
            exitButton.GetComponent<Button>().onClick.AddListener(Close);
        }

        /// <summary>
        /// A null message keeps whatever text the panel already shows, so a default message can be
        /// set in the scene.
        /// </summary>
        public void Show(string message = null)
        {
            gameObject.SetActive(true);

            if (message != null)
            {
                errorMessage.GetComponent<Text>().text = message;
            }
        }

        public void Close()
        {
            GameImpl gameImpl = FindObjectOfType<GameImpl>();
            gameImpl.RequestReloadScene();
        }

        public void ShowDisconnect()
        {
            ShowExit("Connection to the game server was lost.");
        }

        /// <summary>
        /// Like Show, but the close button then goes back to the lobby instead of reloading. Show
        /// runs first so that Awake has hooked Close before it is replaced.
        /// </summary>
        public void ShowExit(string message)
        {
            Show(message);
            Button button = exitButton.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(BackToLobby);
        }

        private void BackToLobby()
        {
            GameImpl gameImpl = FindObjectOfType<GameImpl>();
            gameImpl.BackToOneS();
        }
    }
}
