/*
 * Drives one fish on screen. Awake sorts its sprites into body and shadow sets and hides its
 * effect objects. InitFish then binds the fish to its data, group, pool view and game area, and
 * the hit, stun, lock and death methods animate it in response to game events. Death ends in one
 * of two ways: weapon-granting targets are destroyed at once, while all others play a death
 * animation, count up a payout, fly a coin to the seat and are destroyed after 5 seconds. The
 * special-fish path takes two calls: StoreDeathInfo keeps the killer and death data, and
 * SpecialDie later replays them through Death.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MinoDex.Fish10;

namespace MinoDex.Fish5
{
    //用來記錄魚的行為(fish数据)
    public class FishBehavior : MonoBehaviour
    {
        /// <summary>
        /// Per-prefab type, separate from the server's target type; Death checks it against 16 to
        /// 20 to decide on the coin burst.
        /// </summary>
        [SerializeField]
        private int fishType;
        public int FishType { get { return fishType; } }

        /// <summary>
        /// Server data for this fish, set by InitFish; its specialType picks the effect object and
        /// decides whether the killer's gun gets a special-fish notice.
        /// </summary>
        public TargetObject.TargetInfo fish;
        /// <summary>
        /// Body sprites are tinted and faded; shadow sprites, tagged "Shadow", are only faded and
        /// stay black.
        /// </summary>
        private SpriteRenderer[] fishImage;
        private SpriteRenderer[] fishShadow;
        private Animator[] fishAnimator;

        /// <summary>
        /// Set only by InitFish, and needed by every death path, which calls into the group, pool
        /// view or game area.
        /// </summary>
        private GroupBehavior gb;
        private PoolView pv;
        private Vector3 startPosition;
        private Vector3 endPosition;
        private AnimationCurve hitCurve;

        private bool _isDeath;
        public bool isDeath { get { return _isDeath; } }

        private Fish_GameAreaBehavior gameArea;

        private bool isMySelf;

        public Animator moveAnimator;
        public GameObject marker;

        public GameObject stunEffect;

        public GameObject[] specialEffectObj;

        /// <summary>
        /// Killer and death data saved by StoreDeathInfo so that SpecialDie can replay Death later
        /// with the same arguments.
        /// </summary>
        private int _playerId;
        private TargetObject.TargetInfo _deathFish;

        /// <summary>
        /// Id of the running hit-flash tween, or -1 before the first hit; it is cancelled on each
        /// new hit and on death so the flash cannot recolour a dying fish.
        /// </summary>
        private int tweenId = -1;
        public bool getSpecialPath;

        public PathPatternMove ppm;

        /// <summary>
        /// Pending marker-hide call; 0 means none has been scheduled yet.
        /// </summary>
        private int lockTween = 0;
        private void Awake()
        {
            SpriteRenderer[] spriteRendererArray = this.GetComponentsInChildren<SpriteRenderer>();
            this.fishAnimator = this.GetComponentsInChildren<Animator>();
            // Keys give a flat 0.3 for the first 60% of the flash and then ease up to 1.
            // HitFishEffect uses this for the green and blue channels, so the fish turns red and
            // then returns to white.
            this.hitCurve = new AnimationCurve();
            this.hitCurve.AddKey(new Keyframe(0f, 0.3f, 0f, 0f));
            this.hitCurve.AddKey(new Keyframe(0.6f, 0.3f, 0f, 0f));
            this.hitCurve.AddKey(new Keyframe(1f, 1f, 0f, 0f));
            // Reserves room for up to 5000 simultaneous tweens, since every fish runs several of
            // its own.
            LeanTween.init(5000);
            List<SpriteRenderer> list = new List<SpriteRenderer>();
            List<SpriteRenderer> list2 = new List<SpriteRenderer>();
            // Anything tagged "Shadow" goes to the shadow list; every other sprite counts as the
            // fish body.
            foreach (SpriteRenderer spriteRenderer in spriteRendererArray)
            {
                if (spriteRenderer.tag == "Shadow")
                {
                    list2.Add(spriteRenderer);
                }
                else
                {
                    list.Add(spriteRenderer);
                }
            }
            this.fishImage = list.ToArray();
            this.fishShadow = list2.ToArray();
            this.fishImage = list.ToArray();
            this.fishShadow = list2.ToArray();
            // Every effect object starts hidden; InitFish turns on the one that matches the fish's
            // special type.
            for (int i = 0; i < specialEffectObj.Length; i++)
            {
                specialEffectObj[i].SetActive(false);
            }
            if (this.marker != null)
            {
                this.marker.SetActive(false);
            }
            if (this.stunEffect != null)
            {
                this.stunEffect.SetActive(false);
            }
        }

        public void InitFish(TargetObject.TargetInfo fishInfo, GroupBehavior gb, PoolView pv, Fish_GameAreaBehavior _gameArea)
        {
            this.fish = fishInfo;
            this.gb = gb;
            this.pv = pv;
            this.gameArea = _gameArea;

            // A fish that arrives with no life left is dropped from its group straight away, but
            // the effect setup below still runs.
            if (this.fish.lifePoint <= 0)
            {
                gb.RemoveFish(this);
            }
            // Special types index specialEffectObj from 10, so type 10 shows element 0.
            if (this.fish.specialType >= 10)
            {
                if (specialEffectObj.Length > 0)
                {
                    if (specialEffectObj[this.fish.specialType - 10] != null)
                    {
                        specialEffectObj[this.fish.specialType - 10].SetActive(true);
                    }
                }
            }
        }

        public void SpeedUpAnimation()
        {
            // Marked dead first, so isDeath checks and EnableLockIcon see it even if the method
            // returns early.
            _isDeath = true;
            if (base.gameObject == null) { return; }
            foreach (Animator animator in this.fishAnimator)
            {
                if (animator != null)
                {
                    animator.speed = 3;
                }
            }
            // Cancels any hit flash so it cannot overwrite the fading colour set below.
            LeanTween.cancel(tweenId);
            // Colliders are turned off so the fading fish can no longer be hit.
            foreach (Collider2D c in base.gameObject.GetComponentsInChildren<Collider2D>())
            {
                if (base.gameObject != null)
                {
                    c.enabled = false;
                }
            }
            // Fades body and shadow alpha from 1 to 0 over 0.5 seconds, then removes the fish from
            // its group; the tween is bound to this GameObject.
            LeanTween.value(base.gameObject, 1f, 0f, 0.5f).setOnUpdate(delegate (float value)
            {
                foreach (SpriteRenderer spriteRenderer in this.fishImage)
                {
                    spriteRenderer.color = new Color(1f, 1f, 1f, value);
                }
                foreach (SpriteRenderer spriteRenderer2 in this.fishShadow)
                {
                    spriteRenderer2.color = new Color(0f, 0f, 0f, value);
                }
            }).setOnComplete(delegate
            {
                this.gb.RemoveFish(this);
            });
        }

        public void StoreDeathInfo(int playerId, TargetObject.TargetInfo deathFish, bool isMySelf, int type)
        {
            // Takes the fish out of play at once but leaves it visible. SpecialDie must be called
            // afterwards to run the actual Death sequence with the values stored here.
            gameArea.RemoveType(deathFish.targetId);
            this.gb.RemoveFish(this);
            this._isDeath = true;
            this._playerId = playerId;
            this._deathFish = deathFish;
            this.isMySelf = isMySelf;
            // Seat ids are one higher than the gunList and userList indexes, so seat 1 maps to
            // index 0.
            int num = this.pv.playerDict[playerId].seatId - 1;
            // For special types from 6 up, the killer's gun is told about the fish, and all effect
            // objects are hidden before the one for type is shown.
            if (this.fish.specialType >= 6 && specialEffectObj.Length > 0)
            {
                this.pv.gunList[num].SendSpecialFish(this.fish.specialType);
                for (int i = 0; i < specialEffectObj.Length; i++)
                {
                    specialEffectObj[i].SetActive(false);
                }

            }
            specialEffectObj[type - 10].SetActive(true);

            // Reparenting with worldPositionStays true keeps the fish where it is on screen while
            // moving it under the pool view's fish holder.
            if (this.transform != null && this.pv.fishHolder != null)
            {
                this.transform.SetParent(this.pv.fishHolder.transform, true);
            }

        }


        public void SpecialDie()
        {
            // Clears every effect, the marker and the stun overlay before Death, which only turns
            // off the effect for the fish's own special type.
            for (int i = 0; i < specialEffectObj.Length; i++)
            {
                specialEffectObj[i].SetActive(false);
            }
            if (this.marker != null)
            {
                this.marker.SetActive(false);
            }
            if (this.stunEffect != null)
            {
                this.stunEffect.SetActive(false);
            }
            this.Death(this._playerId, this._deathFish, this.isMySelf);
        }
        public void OnEnable()
        {
            // gb is set only by InitFish, so this does nothing until the fish has been
            // initialised; the animator state name comes from the group.
            if (getSpecialPath && gb != null)
            {
                string name = gb.GetSpecialPathId();
                moveAnimator.Play(name);
            }
        }

        public void EnableStunEffect()
        {
            if (this.stunEffect != null)
            {
                this.stunEffect.SetActive(true);
            }
            // Speed 0 freezes every animator in the fish. DisableStunEffect sets speed 1, which
            // also replaces a speed of 3 set by SpeedUpAnimation.
            for (int i = 0; i < fishAnimator.Length; i++)
            {
                if (fishAnimator[i] != null)
                {
                    this.fishAnimator[i].speed = 0;
                }
            }
        }

        public void DisableStunEffect()
        {
            if (this.stunEffect != null)
            {
                this.stunEffect.SetActive(false);
            }
            for (int i = 0; i < fishAnimator.Length; i++)
            {
                if (fishAnimator[i] != null)
                {
                    this.fishAnimator[i].speed = 1;
                }
            }
        }

        public void Death(int playerId, TargetObject.TargetInfo deathFish, bool isMySelf)
        {
            // The game area forgets the target id before the visuals run, and isDeath is set so
            // that later lock icons stay hidden.
            this.gameArea.RemoveType(deathFish.targetId);
            this._isDeath = true;

            LeanTween.cancel(tweenId);
            if (base.gameObject == null) { return; }
            foreach (Collider2D c in base.gameObject.GetComponentsInChildren<Collider2D>())
            {
                c.enabled = false;
            }
            // Resets the hit-flash tint so the death animation starts from plain white.
            foreach (SpriteRenderer spriteRenderer in this.fishImage)
            {
                spriteRenderer.color = Color.white;
            }

            // A killer not found in playerDict ends the method here. Colliders are already off,
            // but there is no payout, coin, reward or removal from the group.
            if (!this.pv.playerDict.ContainsKey(playerId))
            {
                return;
            }

            int num = this.pv.playerDict[playerId].seatId - 1;
            // Only types from 10 up have an effect object at specialType - 10; the gun gets the
            // special-fish notice and that object is turned off.
            if (this.fish.specialType >= 10 && specialEffectObj.Length > 0)
            {
                this.pv.gunList[num].SendSpecialFish(this.fish.specialType);
                if (specialEffectObj.Length > 0)
                {
                    if (specialEffectObj[fish.specialType - 10] != null)
                    {
                        this.specialEffectObj[fish.specialType - 10].SetActive(false);
                    }
                }
            }

            // Target types 201, 202 and 203 give the killer's gun a drill, a laser gun, or a bomb
            // at this position (with specialParam[2] as its integer argument). The fish is then
            // destroyed at once, with no death animation or payout.
            if (deathFish.targetType == 201)
            {
                this.pv.gunList[num].EquipDrill();
                if (base.gameObject != null)
                {
                    Destroy(base.gameObject);
                }
            }
            else if (deathFish.targetType == 202)
            {
                this.pv.gunList[num].EquipLaserGun();
                if (base.gameObject != null)
                {
                    Destroy(base.gameObject);
                }
            }
            else if (deathFish.targetType == 203)
            {
                this.pv.gunList[num].PreBombExplose(this.transform.position, deathFish.specialParam[2].AsInt);
                if (base.gameObject != null)
                {
                    Destroy(base.gameObject);
                }
            }
            else
            {


                // Position and rotation are saved now because the rebind and reparenting below can
                // move the fish; they are written back afterwards.
                Vector3 pos = this.transform.position;
                Quaternion localRotation = this.transform.rotation;
                base.gameObject.name = base.gameObject.name + "_die";
                if (this.moveAnimator != null)
                {
                    // Rebind resets the animator, so the current state's hash and normalized time
                    // are read first and replayed. This keeps the path animation at the same
                    // point, for example 0.4 of the way through its clip.
                    var normalizedTime = moveAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
                    var hash = moveAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
                    this.moveAnimator.Rebind();
                    this.moveAnimator.Play(hash, 0, normalizedTime);
                }

                if (ppm != null)
                {
                    ppm.isDeath = true;
                }
                this.transform.SetParent(this.pv.fishHolder.transform, true);
                foreach (Animator animator in this.fishAnimator)
                {
                    animator.Play("death");
                }
                base.gameObject.transform.position = pos;
                base.gameObject.transform.rotation = localRotation;


                GameObject payoutText = GameObject.Instantiate(pv.ReturnPayoutText(playerId));
                payoutText.transform.position = base.gameObject.transform.position;
                payoutText.transform.localRotation = Quaternion.identity;
                payoutText.transform.localScale = Vector3.one;
                Text payoutNumText = payoutText.GetComponentInChildren<Text>();
                // Counts the shown payout up from 0 to the full amount over 1 second. For a payout
                // of 2000, t = 0.25 shows "500", and the completion handler writes the exact
                // total, for example "1,234,567".
                LeanTween.value(base.gameObject, 0, 1, 1f).setOnUpdate((float t) =>
                {
                    payoutNumText.text = ((double)(deathFish.payout * t)).ToString("###,###,###,##0");

                }).setOnComplete(() =>
                {
                    payoutNumText.text = ((double)(deathFish.payout)).ToString("###,###,###,##0");
                });






                // After 1 second the body and shadow fade over 0.5 seconds, so the fish is
                // invisible 1.5 seconds after death.
                LeanTween.delayedCall(base.gameObject, 1, () =>
                {
                    LeanTween.value(base.gameObject, 1f, 0f, 0.5f).setOnUpdate(delegate (float value)
                    {
                        foreach (SpriteRenderer spriteRenderer in this.fishImage)
                        {
                            spriteRenderer.color = new Color(1f, 1f, 1f, value);
                        }
                        foreach (SpriteRenderer spriteRenderer3 in this.fishShadow)
                        {
                            spriteRenderer3.color = new Color(0f, 0f, 0f, value);
                        }

                    });
                });

                // delayCoin
                GameObject coinPrefab = pv.coin[1];
                int type = 1; //0=mySelf ,1=other
                if (isMySelf)
                {
                    coinPrefab = pv.coin[0];
                    type = 0;
                }
                // The loop runs once with i = 0, so one coin spawns with no delay. It rises 1 unit
                // in 0.5 s, flies to the seat's coin position in 1 s, and is destroyed at 1.5 s,
                // the moment its flight ends.
                for (int i = 0; i < 1; i++)
                {
                    GameObject tempCoin = GameObject.Instantiate(coinPrefab);
                    tempCoin.transform.localPosition = pos;
                    // Parented to the fish, so the coin is also destroyed if the fish is destroyed
                    // first.
                    tempCoin.transform.parent = base.gameObject.transform;

                    float delayTime = i * 0.1f;
                    LeanTween.delayedCall(base.gameObject, delayTime, () =>
                    {
                        LeanTween.moveY(tempCoin, pos.y + 1, 0.5f).setOnComplete(() =>
                        {
                            LeanTween.move(tempCoin, this.pv.userList[num].coinPos.transform.position, 1);

                        });
                    });
                    GameObject.Destroy(tempCoin, delayTime + 1.5f);

                }

                // At 1.5 seconds, when the coin reaches the seat, the seat's coin effect plays
                // with the payout and the self-or-other type.
                LeanTween.delayedCall(base.gameObject, 1.5f, () =>
                {
                    this.pv.userList[num].PlayAddCoinEffect(deathFish.payout, type);
                });

                // The shake follows the server's target type, while the coin burst below follows
                // this prefab's own fishType; both checks use the range 16 to 20.
                if (deathFish.targetType == 16
                                    || deathFish.targetType == 17
                                    || deathFish.targetType == 18
                                    || deathFish.targetType == 19
                                    || deathFish.targetType == 20
                )
                {
                    this.pv.ShakeEffect();
                }
                if (fishType == 16
                    || fishType == 17
                    || fishType == 18
                    || fishType == 19
                    || fishType == 20)
                {
                    GameObject coinBurstPrefab = GameObject.Instantiate(this.pv.BurstCoin(num));
                    coinBurstPrefab.transform.localPosition = pos;
                    Destroy(coinBurstPrefab, 5);
                }
                // The fish leaves its group now but stays in the scene for 5 seconds, so the death
                // animation, payout text and tweens can finish.
                gb.RemoveFish(this);

                if (base.gameObject != null)
                {
                    Destroy(base.gameObject, 5f);
                }

                if (payoutText != null)
                {
                    Destroy(payoutText, 5f);
                }


            }

        }

        /// <summary>
        /// Restarts the red hit flash; each call cancels the previous one, so rapid hits start
        /// again at t = 0. At t = 0.3 (0.21 s) the colour is (1, 0.3, 0.3), and by 0.7 s it is
        /// white again.
        /// </summary>
        public void HitFishEffect()
        {
            LeanTween.cancel(tweenId);
            tweenId = LeanTween.value(base.gameObject, 0f, 1f, 0.7f).setOnUpdate(delegate (float t)
            {
                float num = this.hitCurve.Evaluate(t);
                foreach (SpriteRenderer spriteRenderer in this.fishImage)
                {
                    spriteRenderer.color = new Color(1f, num, num, 1f);
                }
            }).id;
        }

        /// <summary>
        /// Shows the lock marker for 0.35 seconds. Each new call cancels the pending hide, so calls
        /// arriving within 0.35 seconds of each other keep the marker shown without flicker.
        /// </summary>
        public void EnableLockIcon()
        {
            if (this.lockTween != 0)
            {
                LeanTween.cancel(this.lockTween);
            }

            // A dead fish gets no marker, but the hide call is still scheduled.
            if (!this._isDeath && this.marker != null)
            {
                this.marker.SetActive(true);
            }

            this.lockTween = LeanTween.delayedCall(base.gameObject, 0.35f, () =>
            {
                if (this.marker != null)
                {
                    this.marker.SetActive(false);
                }
            }).id;
        }

        /// <summary>
        /// Told when the fish leaves play (taken out of the game area or its group timed out). The
        /// group may still be looping over its fish, so only the lock marker is hidden here.
        /// </summary>
        public void NotifyFishRemoved()
        {
            if (this.marker != null)
            {
                this.marker.SetActive(false);
            }
        }
    }
}
