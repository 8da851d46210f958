using System.Collections;
using UnityEngine;
using MinoDex.Fish;

namespace MinoDex
{
    /// <summary>
    /// Background music of the table: at a map change the switch jingle plays, then the next
    /// track starts, both at the music volume of its scene's GameImpl (gameImpl, set in the inspector).
    /// </summary>
    public class FishMusicController : MonoBehaviour
    {
        [SerializeField]
        private AudioSource source;
        [SerializeField]
        private AudioClip switchClip;
        [SerializeField]
        private AudioClip[] tracks;

        // The GameImpl of this scene; one kept from an earlier table (DontDestroyOnLoad) is not this game's.
        public GameImpl gameImpl;

        private int trackIndex;

        public IEnumerator PlaySwitchMusic()
        {
            source.volume = gameImpl != null ? gameImpl.musicVolume : 1;
            source.Stop();
            if (switchClip != null)
            {
                source.PlayOneShot(switchClip);
                yield return new WaitForSeconds(switchClip.length);
            }
            if (tracks.Length > 0)
            {
                trackIndex = (trackIndex + 1) % tracks.Length;
                source.clip = tracks[trackIndex];
                source.Play();
            }
        }
    }
}
