/*
 * Plays a randomly chosen background music clip at a time, each fading in over 3 seconds, from MP3
 * clips it downloads or reads from a local cache under persistentDataPath/bgm. bgmLink and bgms
 * must be filled before StartLoadAudio, which loads the names one after another and caches new
 * downloads. FixedUpdate starts a new clip only when nothing is playing and isAudioStopped is
 * true. That flag is cleared on each start and set again by a delayed AllowNextAudioPlay call,
 * timed as clip length plus the server's bgmDelay. Pausing stops playback and re-arms the delay on
 * resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System.IO;

namespace ObvoFen
{
    public class LobbyAudioManager : MonoBehaviour
    {
        /// <summary>
        /// Base URL; the clip name is appended directly, so it must already end with a path
        /// separator.
        /// </summary>
        [HideInInspector]
        public string bgmLink = string.Empty;
        [HideInInspector]
        public List<string> bgms = new List<string>();

        private AudioSource audioSource;
        /// <summary>
        /// Filled as each load completes, so playback can begin once the first clip arrives while
        /// later ones still load.
        /// </summary>
        private List<AudioClip> audioClips = new List<AudioClip>();
        private bool isDestroy = false;
        private Tweener fadeTween = null;
        /// <summary>
        /// Starts true so the first loaded clip plays at once; FixedUpdate reads it as permission
        /// to start the next clip.
        /// </summary>
        private bool isAudioStopped = true;

        // Start is called before the first frame update
        void Start()
        {
            audioSource = GetComponent<AudioSource>();
            if (!Directory.Exists(Path.Combine(Application.persistentDataPath, "bgm")))
            {
                Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "bgm"));
            }
        }

        private void FixedUpdate()
        {
            if (this.audioClips.Count <= 0)
                return;

            // audioSource destroyed.
            if (this.audioSource == null)
                return;

            // Volume tracks the user setting each step except during a fade, when the tween owns
            // it.
            if (this.fadeTween == null)
            {
                this.audioSource.volume = LobbySettingManager.Instance.GetBgmVolume();
            }

            // audioSource is playing now..
            if (this.audioSource.isPlaying)
            {
                return;
            }

            // A finished clip leaves isPlaying false, but the next one waits here until
            // AllowNextAudioPlay fires.
            if (!isAudioStopped)
            {
                return;
            }

            if (this.isDestroy)
                return;

            // Change Audio Clip.
            this.audioSource.clip = this.audioClips[Random.Range(0, this.audioClips.Count)];
            this.audioSource.loop = false;
            
            this.audioSource.volume = 0;
            this.audioSource.Play();
            this.isAudioStopped = false;
            this.fadeTween = this.audioSource.DOFade(LobbySettingManager.Instance.GetBgmVolume(),3)
                .OnComplete(() => { this.fadeTween = null; });

            CancelInvoke("AllowNextAudioPlay");
            // Example: a 120 s clip with bgmDelay 5 lets the next clip start about 125 s after
            // this one began. CancelInvoke keeps only one timer pending.
            Invoke("AllowNextAudioPlay", this.audioSource.clip.length + LobbyPropertiesManager.Instance.serverInfo.bgmDelay);
        }

        public void OnDestroy()
        {
            this.isDestroy = true;

            CancelInvoke("AllowNextAudioPlay");

            StopAllCoroutines();
        }

        private void OnApplicationPause(bool pause)
        {
            // Setting the flag false stops FixedUpdate from starting a clip while paused; the
            // resume branch restores it after bgmDelay.
            if (pause)
            {
                CancelInvoke("AllowNextAudioPlay");
                audioSource.Stop();
                isAudioStopped = false;
            }
            else
            {
                CancelInvoke("AllowNextAudioPlay");
                Invoke("AllowNextAudioPlay", LobbyPropertiesManager.Instance.serverInfo.bgmDelay);
            }
        }

        public void AllowNextAudioPlay()
        {
            isAudioStopped = true;
        }

        public void StartLoadAudio()
        {
            StartCoroutine("StartLoadAudioClip");
        }

        private bool CheckLocalFileExist(string bgmName)
        {
            return File.Exists(Path.Combine(Path.Combine(Application.persistentDataPath, "bgm/"), bgmName));
        }

        /// <summary>
        /// Each name waits for its load to finish before the next starts, so clips are added in
        /// list order barring failures.
        /// </summary>
        private IEnumerator StartLoadAudioClip()
        {
            for(int i = 0; i < this.bgms.Count; i++)
            {
                if (!CheckLocalFileExist(bgms[i])){
                    yield return StartCoroutine(GetAudioClip(this.bgmLink, this.bgms[i], 1));
                }
                else
                {
                    yield return StartCoroutine(GetAudioClip("file://" + Application.persistentDataPath + "/bgm/", this.bgms[i], 1));
                }
            }
        }

        IEnumerator GetAudioClip(string url, string clipName, int retryCount)
        {
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(url + clipName, AudioType.MPEG))
            {
                yield return www.SendWebRequest();

                while (!www.isDone)
                {
                    yield return null;
                }

                if (www.isNetworkError || www.isHttpError)
                {
                    // The retry is started but not awaited, so the loading loop continues to the
                    // next name; the error is logged even when a retry follows.
                    if (retryCount > 0)
                    {
                        StartCoroutine(GetAudioClip(url, clipName, retryCount - 1));
                    }
                    Debug.LogError(www.error);
                }
                else
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    clip.name = clipName;
                    audioClips.Add(clip);
                    // Only saved when absent, so a clip loaded from the cache is not rewritten.
                    if (!File.Exists(Path.Combine(Path.Combine(Application.persistentDataPath, "bgm/"), clipName)))
                    {
                        yield return StartCoroutine(SaveLocal(clipName, www.downloadHandler.data));
                    }
                }
            }
        }

        IEnumerator SaveLocal(string clipName, byte[] data)
        {
            // The write is synchronous; the yield only ends the coroutine a frame later.
            File.WriteAllBytes(Path.Combine(Path.Combine(Application.persistentDataPath, "bgm/"), clipName), data);
            yield return null;
        }
    }
}
