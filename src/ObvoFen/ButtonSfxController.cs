/*
 * Plays the click clip on this object's AudioSource each time the lobby raises "button-clicked",
 * first stopping any sound still playing. It unregisters when destroyed.
 */
using UnityEngine;

namespace ObvoFen
{
    public class ButtonSfxController : MonoBehaviour {

        public AudioClip sfxButtonClick;
        private AudioSource audioSource;

        private void Start()
        {
            LobbyEventManager.Instance.RegisterUnityEvent("button-clicked", OnButtonClicked);
            audioSource = GetComponent<AudioSource>();
        }

        private void OnDestroy()
        {
            LobbyEventManager.Instance.RemoveUnityEvent("button-clicked", OnButtonClicked);
        }

        public void OnButtonClicked()
        {
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            audioSource.PlayOneShot(sfxButtonClick);
        }
    }
}
