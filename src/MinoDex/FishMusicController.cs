using System.Collections;
using UnityEngine;
using MinoDex.Fish;

namespace MinoDex
{
    /// <summary>
    /// Background music of the table: at a map change the switch jingle plays, then the next
    /// track starts, both at GameImpl's music volume.
    /// </summary>
    public class FishMusicController : MonoBehaviour
    {
        [SerializeField]
        private AudioSource source;
        [SerializeField]
        private AudioClip switchClip;
        [SerializeField]
        private AudioClip[] tracks;

        private int trackIndex;

        public IEnumerator PlaySwitchMusic()
        {
            GameImpl gameImpl = FindObjectOfType<GameImpl>();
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
