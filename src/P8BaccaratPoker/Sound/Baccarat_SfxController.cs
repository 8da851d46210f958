/*
 * Plays the baccarat table's sound effects and voice lines, each on its own short-lived
 * AudioSource added to this GameObject. Every public play method picks a serialized clip and
 * starts a PlayOnce coroutine. For voice lines, the clip comes from a VoicePack's English array
 * when GameImpl.languageCode is 0 and from its Chinese array otherwise. PlayOnce looks up GameImpl
 * on every call, plays at its sfxVolume capped at 1, and destroys the source once the clip's
 * length has elapsed. The voiceCondition flag is shared across all running coroutines, so a
 * voice-flagged clip is dropped while another voice-flagged clip is still playing. The volume
 * methods pass straight through to GameImpl.SetSfxValume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MinoDex.Fish;

namespace P8BaccaratPoker.Sound
{

    public class Baccarat_SfxController : MonoBehaviour
    {
        bool sfxCondition = false;
        /// <summary>
        /// Set for as long as a PlayOnce started with voice = true is running. While it is set, any
        /// further voice-flagged call exits at once without playing anything. Calls without the
        /// voice flag never read or change it.
        /// </summary>
        bool voiceCondition = false;

        #region _BLOCK_SFX_LIST_

        [HeaderAttribute("Sfx")]
        [SerializeField] private AudioClip[] emoji;
        [SerializeField] private AudioClip betSize;
        [SerializeField] private AudioClip clearBtn;
        [SerializeField] private AudioClip infoBtn;
        [SerializeField] private AudioClip languageBtn;
        [SerializeField] private AudioClip lobbyBtn;
        [SerializeField] private AudioClip musicBtn;
        [SerializeField] private AudioClip sfxBtn;
        [SerializeField] private AudioClip playBtn;
        [SerializeField] private AudioClip rebetBtn;
        [SerializeField] private AudioClip confirmBtn;
        [SerializeField] private AudioClip backBtn;
        [SerializeField] private AudioClip menuBtn;
        [SerializeField] private AudioClip menuOption;
        [SerializeField] private AudioClip chatBtn;
        [SerializeField] private AudioClip settingBtn;
        [SerializeField] private AudioClip undoBtn;
        [SerializeField] private AudioClip changeViewBtn;
        [SerializeField] private AudioClip placeBet;
        [SerializeField] private AudioClip placeBetDenied;
        [SerializeField] private AudioClip emptyBtn;
        [SerializeField] private AudioClip thirdCard;
        [SerializeField] private AudioClip thirdCardSlide;
        [SerializeField] private AudioClip distCard;
        [SerializeField] private AudioClip cardFlip;
        [SerializeField] private AudioClip cardSlideLeft;
        [SerializeField] private AudioClip cardSlideRight;
        [SerializeField] private AudioClip cardClear;
        [SerializeField] private AudioClip popUpMsg;
        [SerializeField] private AudioClip closePopUp;
        [SerializeField] private AudioClip openMoreTable;
        [SerializeField] private AudioClip closeMoreTable;
        [SerializeField] private AudioClip scoreboardDown;
        [SerializeField] private AudioClip scoreboardUp;
        [SerializeField] private AudioClip sit;
        [SerializeField] private AudioClip standingPlayer;
        [SerializeField] private AudioClip timer;
        [SerializeField] private AudioClip win;
        [SerializeField] private AudioClip winLeader;
        [SerializeField] private AudioClip collectChipDealer;
        [SerializeField] private AudioClip collectChipPlayer;
        [SerializeField] private AudioClip openPlayerProfile;
        [SerializeField] private AudioClip roadMapChange;
        [SerializeField] private AudioClip roadMapOpen;
        [SerializeField] private AudioClip roadMapClose;

        [HeaderAttribute("VO")]
        [SerializeField] private VoicePack numberPacks;
        [SerializeField] private VoicePack bankerHas;
        [SerializeField] private VoicePack playerHas;
        [SerializeField] private VoicePack bankerPair;
        [SerializeField] private VoicePack playerPair;
        [SerializeField] private VoicePack cardForBanker;
        [SerializeField] private VoicePack cardForPlayer;
        [SerializeField] private VoicePack bankerHandWin;
        [SerializeField] private VoicePack playerHandWin;
        /// <summary>
        /// Tie picks a random element from the array for the current language, so that array must
        /// not be empty.
        /// </summary>
        [SerializeField] private VoicePack tie;
        /// <summary>
        /// YouWin picks a random element from the array for the current language, so that array
        /// must not be empty.
        /// </summary>
        [SerializeField] private VoicePack youWin;
        [SerializeField] private VoicePack noMoreBet;
        [SerializeField] private VoicePack welcome;
        [SerializeField] private VoicePack placeYourBet;
        [SerializeField] private VoicePack shuffle;

        #endregion

        #region _BLOCK_1_PLAY_SFX_

        /// <summary>
        /// When false, PlayEmoji stays silent. No other method in this class reads this flag.
        /// </summary>
        public bool landscape = true;
        /// <summary>
        /// Each call adds its own AudioSource, so overlapping sounds layer instead of cutting each
        /// other off. With voice = true, the call either claims voiceCondition or is skipped
        /// entirely if another voice line already holds it.
        /// </summary>
        public IEnumerator PlayOnce(AudioClip clip, bool voice = false)
        {
            // Non-voice calls pass this gate either way. Only the first voice-flagged call claims
            // the flag, and a second one hits the yield break below before it creates any source.
            if (!voiceCondition)
            {
                if (voice)
                    voiceCondition = true;
            }
            else
            {
                if (voice)
                    yield break;
            }

            AudioSource tempSource = gameObject.AddComponent<AudioSource>();
            // GameImpl is looked up and sfxVolume is read on every call, so a volume change takes
            // effect from the next sound that starts.
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            tempSource.pitch = 1;

            // Plays at sfxVolume, at most full volume: 0.6 plays at 0.6, 0 is silent.
            float volume = 1;
            if (gameImpl.sfxVolume < 1)
            {
                volume = gameImpl.sfxVolume;
            }
            tempSource.PlayOneShot(clip, volume);

            // The source is kept alive for the clip's full length, because destroying it earlier
            // would cut the sound off. WaitForSeconds counts scaled game time.
            yield return new WaitForSeconds(clip.length);

            Destroy(tempSource);


            // The voice gate is released only after the clip has finished, so the next voice line
            // can play only once this one is done.
            if (voice)
                voiceCondition = false;
        }

        /// <summary>
        /// Plays the clips one after another on a single source, waiting each clip's length before
        /// starting the next. For a playlist of 1.2 s and 0.8 s clips, the second clip starts at
        /// 1.2 s and the source is destroyed at 2.0 s. A voice-flagged playlist holds the gate for
        /// the whole sequence.
        /// </summary>
        public IEnumerator PlayOnce(List<AudioClip> clip, bool voice = false)
        {
            if (!voiceCondition)//not playing
            {
                if (voice)//condition to wait when clip playing
                    voiceCondition = true;

            }
            else
            {
                if (voice)
                    yield break;
            }
            AudioSource tempSource = gameObject.AddComponent<AudioSource>();

            tempSource.pitch = 1;

            float volume = 1;
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            if (gameImpl.sfxVolume < 1)
            {
                volume = gameImpl.sfxVolume;
            }
            // With an empty list the loop never runs, so the source is destroyed after it.
            for (int i = 0; i < clip.Count; i++)
            {
                tempSource.PlayOneShot(clip[i], volume);

                //if play final then delete
                if (i != clip.Count - 1)
                    yield return new WaitForSeconds(clip[i].length);
                else
                {
                    // The final wait comes before Destroy, so the last clip is not cut short.
                    yield return new WaitForSeconds(clip[i].length);

                    Destroy(tempSource);
                }

            }
            if (clip.Count == 0)
                Destroy(tempSource);
            if (voice)
                voiceCondition = false;
        }

        #endregion

        #region _BLOCK_2_SOUND_CONTROLLER_

        /// <summary>
        /// Sets the stored volume to 0. PlayOnce still creates sources afterwards, but it plays
        /// them at volume 0.
        /// </summary>
        public void PlayOff()
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            gameImpl.SetSfxValume(0);
        }

        /// <summary>
        /// Restores full volume, which is the highest level PlayOnce will use.
        /// </summary>
        public void PlayOn()
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            gameImpl.SetSfxValume(1);
        }

        /// <summary>
        /// True when sfxVolume is above 0, so sounds play.
        /// </summary>
        public bool SoundCondition()
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            if (gameImpl.sfxVolume > 0)
                return true;
            else
                return false;
        }

        public float GetSfxVolume()
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            return gameImpl.sfxVolume;
        }

        /// <summary>
        /// The value is stored unchanged. PlayOnce plays anything at or above 1 at full volume.
        /// </summary>
        public void SetSfxVolume(float volume)
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();

            gameImpl.SetSfxValume(volume);
        }

        #endregion

        #region _BLOCK_3_SET_SFX_PLAY_

        /// <summary>
        /// Type 0, or any type greater than emoji.Length, indexes outside the array and throws.
        /// </summary>
        public void PlayEmoji(int type)
        {
            if (landscape)
                StartCoroutine(PlayOnce(emoji[type - 1]));
        }


        #region _SFX_BTN_

        /// <summary>
        /// These button methods call PlayOnce without the voice flag, so voiceCondition never
        /// suppresses them and rapid presses overlap.
        /// </summary>
        public void PlayBetSize()
        {
            StartCoroutine(PlayOnce(betSize));
        }

        public void PlayConfirmBtn()
        {
            StartCoroutine(PlayOnce(confirmBtn));
        }

        public void PlayBackBtn()
        {
            StartCoroutine(PlayOnce(backBtn));
        }


        public void PlayMenuBtn()
        {
            StartCoroutine(PlayOnce(menuBtn));
        }

        public void PlayMenuOption()
        {
            StartCoroutine(PlayOnce(menuOption));
        }

        public void PlayChatBtn()
        {
            StartCoroutine(PlayOnce(chatBtn));
        }


        public void PlayClearBtn()
        {
            StartCoroutine(PlayOnce(clearBtn));
        }

        public void PlayInfoBtn()
        {
            StartCoroutine(PlayOnce(infoBtn));
        }


        public void PlayLanguageBtn()
        {
            StartCoroutine(PlayOnce(languageBtn));
        }


        public void PlayLobbyBtn()
        {
            StartCoroutine(PlayOnce(lobbyBtn));
        }


        public void PlayMusicBtn()
        {
            StartCoroutine(PlayOnce(musicBtn));
        }


        public void PlaySfxBtn()
        {
            StartCoroutine(PlayOnce(sfxBtn));
        }


        public void PlayBtn()
        {
            StartCoroutine(PlayOnce(playBtn));
        }

        public void PlayRebetBtn()
        {
            StartCoroutine(PlayOnce(rebetBtn));
        }

        public void PlaySettingBtn()
        {
            StartCoroutine(PlayOnce(settingBtn));
        }

        public void PlayUndoBtn()
        {
            StartCoroutine(PlayOnce(undoBtn));
        }


        public void PlayChangeViewBtn()
        {
            StartCoroutine(PlayOnce(changeViewBtn));
        }

        public void PlayPlaceBetBtn()
        {
            StartCoroutine(PlayOnce(placeBet));
        }

        public void PlayPlaceBetDeniedBtn()
        {
            StartCoroutine(PlayOnce(placeBetDenied));
        }

        public void PlayEmptyBtn()
        {
            StartCoroutine(PlayOnce(emptyBtn));
        }



        #endregion

        #region _SFX_CARD_

        /// <summary>
        /// Each card sound gets a separate source, so dealing several cards in quick succession
        /// layers the clips rather than restarting one.
        /// </summary>
        public void PlayDistCard()
        {
            StartCoroutine(PlayOnce(distCard));
        }

        public void PlayCardFlip()
        {
            StartCoroutine(PlayOnce(cardFlip));
        }

        public void PlayCardSlideLeft()
        {
            StartCoroutine(PlayOnce(cardSlideLeft));
        }

        public void PlayCardSlideRight()
        {
            StartCoroutine(PlayOnce(cardSlideRight));
        }

        public void PlayCardClear()
        {
            StartCoroutine(PlayOnce(cardClear));
        }

        public void PlayThirdCard()
        {
            StartCoroutine(PlayOnce(thirdCard));
        }

        public void PlayThirdCardSlide()
        {
            StartCoroutine(PlayOnce(thirdCardSlide));
        }

        #endregion

        #region _SFX_UI_

        public void PlayPopUp()
        {
            StartCoroutine(PlayOnce(popUpMsg));
        }

        public void PlayClosePopUp()
        {
            StartCoroutine(PlayOnce(closePopUp));
        }

        public void PlayOpenMoreTable()
        {
            StartCoroutine(PlayOnce(openMoreTable));
        }

        public void PlayCloseMoreTable()
        {
            StartCoroutine(PlayOnce(closeMoreTable));
        }

        public void PlayScoreboardDown()
        {
            StartCoroutine(PlayOnce(scoreboardDown));
        }

        public void PlayScoreboardUp()
        {
            StartCoroutine(PlayOnce(scoreboardUp));
        }

        public void PlaySit()
        {
            StartCoroutine(PlayOnce(sit));
        }

        public void PlayStandingPlayer()
        {
            StartCoroutine(PlayOnce(standingPlayer));
        }

        public void PlayTimer()
        {
            StartCoroutine(PlayOnce(timer));
        }

        /// <summary>
        /// Plays only the win effect. YouWin plays the same clip followed by a voice line.
        /// </summary>
        public void PlayWin()
        {
            StartCoroutine(PlayOnce(win));
        }

        public void PlayWinLeader()
        {
            StartCoroutine(PlayOnce(winLeader));
        }



        public void PlayCollectChipDealer()
        {
            StartCoroutine(PlayOnce(collectChipDealer));
        }

        public void PlayCollectChipPlayer()
        {
            StartCoroutine(PlayOnce(collectChipPlayer));
        }

        public void PlayOpenPlayerProfile()
        {
            StartCoroutine(PlayOnce(openPlayerProfile));
        }

        public void PlayRoadMapChange()
        {
            StartCoroutine(PlayOnce(roadMapChange));
        }

        public void PlayRoadMapOpen()
        {
            StartCoroutine(PlayOnce(roadMapOpen));
        }

        public void PlayRoadMapClose()
        {
            StartCoroutine(PlayOnce(roadMapClose));
        }

        #endregion

        #endregion



        #region _BLOCK_4_SET_VO_PLAY_

        /// <summary>
        /// Builds the "banker has" clip followed by the number clip for type, in the current
        /// language. It returns their combined length whether or not play is true, so a caller can
        /// wait for that duration without playing anything. For example, 1.1 s + 0.7 s returns 1.8.
        /// The playlist is not voice-flagged, so it is never gated.
        /// </summary>
        public float BankerHas(int type, bool play)
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            float clipLength = 0;

            if (languageCode == 0)
            {
                clipPlaylist.Add(bankerHas.englishClip[0]);
                clipPlaylist.Add(numberPacks.englishClip[type]);

                clipLength += bankerHas.englishClip[0].length;
                clipLength += numberPacks.englishClip[type].length;
            }
            else
            {
                clipPlaylist.Add(bankerHas.chineseClip[0]);
                clipPlaylist.Add(numberPacks.chineseClip[type]);

                clipLength += bankerHas.chineseClip[0].length;
                clipLength += numberPacks.chineseClip[type].length;
            }

            if (play)
                StartCoroutine(PlayOnce(clipPlaylist));

            return clipLength;
        }

        /// <summary>
        /// Mirrors BankerHas, using the playerHas pack. Keep the two methods in step when either is
        /// changed.
        /// </summary>
        public float PlayerHas(int type, bool play)
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            float clipLength = 0;

            if (languageCode == 0)
            {
                clipPlaylist.Add(playerHas.englishClip[0]);
                clipPlaylist.Add(numberPacks.englishClip[type]);

                clipLength += playerHas.englishClip[0].length;
                clipLength += numberPacks.englishClip[type].length;
            }
            else
            {
                clipPlaylist.Add(playerHas.chineseClip[0]);
                clipPlaylist.Add(numberPacks.chineseClip[type]);

                clipLength += playerHas.chineseClip[0].length;
                clipLength += numberPacks.chineseClip[type].length;
            }

            if (play)
                StartCoroutine(PlayOnce(clipPlaylist));

            return clipLength;
        }

        /// <summary>
        /// Plays element 0 of cardForBanker in the current language, without the voice flag, so it
        /// can overlap a gated line that is already playing.
        /// </summary>
        public void CardForBanker()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(cardForBanker.englishClip[0]));
            }
            else
            {
                StartCoroutine(PlayOnce(cardForBanker.chineseClip[0]));
            }
        }

        /// <summary>
        /// Same as CardForBanker, using the cardForPlayer pack.
        /// </summary>
        public void CardForPlayer()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(cardForPlayer.englishClip[0]));
            }
            else
            {
                StartCoroutine(PlayOnce(cardForPlayer.chineseClip[0]));
            }
        }

        /// <summary>
        /// Plays element 0 of bankerHandWin for the current language.
        /// </summary>
        public void BankerWin()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(bankerHandWin.englishClip[0]));
            }
            else
            {
                StartCoroutine(PlayOnce(bankerHandWin.chineseClip[0]));
            }
        }

        /// <summary>
        /// Plays element 0 of playerHandWin for the current language.
        /// </summary>
        public void PlayerWin()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(playerHandWin.englishClip[0]));
            }
            else
            {
                StartCoroutine(PlayOnce(playerHandWin.chineseClip[0]));
            }
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so any element can be chosen.
        /// With three clips, the index is 0, 1 or 2. An empty array gives Range(0, 0) = 0, and
        /// indexing element 0 then throws.
        /// </summary>
        public void Tie()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(tie.englishClip[UnityEngine.Random.Range(0, tie.englishClip.Length)]));
            }
            else
            {
                StartCoroutine(PlayOnce(tie.chineseClip[UnityEngine.Random.Range(0, tie.chineseClip.Length)]));
            }
        }

        /// <summary>
        /// Queues the player pair line before the banker pair line when both are true. With both
        /// false the list is empty, so the source is destroyed straight away and nothing is heard.
        /// </summary>
        public void Pair(bool player, bool banker)
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                if (player)
                    clipPlaylist.Add(playerPair.englishClip[0]);
                if (banker)
                    clipPlaylist.Add(bankerPair.englishClip[0]);

            }
            else
            {
                if (player)
                    clipPlaylist.Add(playerPair.chineseClip[0]);
                if (banker)
                    clipPlaylist.Add(bankerPair.chineseClip[0]);
            }

            StartCoroutine(PlayOnce(clipPlaylist));
        }

        /// <summary>
        /// Voice-flagged: it is dropped if NoMoreBet, Welcome or another voice-flagged line is
        /// still playing when it is called.
        /// </summary>
        public void PlaceYourBet()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(placeYourBet.englishClip[0], true));
            }
            else
            {
                StartCoroutine(PlayOnce(placeYourBet.chineseClip[0], true));
            }
        }

        /// <summary>
        /// Voice-flagged like PlaceYourBet, so an overlapping call is skipped rather than queued.
        /// </summary>
        public void NoMoreBet()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(noMoreBet.englishClip[0], true));
            }
            else
            {
                StartCoroutine(PlayOnce(noMoreBet.chineseClip[0], true));
            }
        }

        /// <summary>
        /// Voice-flagged, so it only plays if no other voice-flagged clip is running at that
        /// moment.
        /// </summary>
        public void Welcome()
        {
            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                StartCoroutine(PlayOnce(welcome.englishClip[0], true));
            }
            else
            {
                StartCoroutine(PlayOnce(welcome.chineseClip[0], true));
            }
        }

        /// <summary>
        /// Plays the win effect first, then a randomly chosen "you win" line once the effect's
        /// length has passed. The sequence is not voice-flagged.
        /// </summary>
        public void YouWin()
        {
            List<AudioClip> clipPlaylist = new List<AudioClip>();
            clipPlaylist.Add(win);

            GameImpl gameImpl = GameObject.FindObjectOfType<GameImpl>();
            int languageCode = gameImpl.languageCode;

            if (languageCode == 0)
            {
                clipPlaylist.Add(youWin.englishClip[UnityEngine.Random.Range(0, youWin.englishClip.Length)]);
            }
            else
            {
                clipPlaylist.Add(youWin.chineseClip[UnityEngine.Random.Range(0, youWin.chineseClip.Length)]);
            }

            StartCoroutine(PlayOnce(clipPlaylist));
        }

        #endregion
    }

    /// <summary>
    /// Holds parallel English and Chinese clip arrays. Callers use englishClip when languageCode is
    /// 0 and chineseClip for any other code, so both arrays need matching entries at the indices
    /// their callers read.
    /// </summary>
    [Serializable]
    public class VoicePack : PropertyAttribute
    {
        public AudioClip[] englishClip;
        public AudioClip[] chineseClip;
    }


}
