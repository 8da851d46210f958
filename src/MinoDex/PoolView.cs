/*
 * Seats, fish groups and effects are built in Init from the server's state and then kept in step
 * by the controller's calls. Seats are keyed by player id in playerDict, and their seatId picks
 * the user and gun views. Fish are tracked by target id in fishDict, which the groups' fish fill
 * through AddFish and which empties as fish leave or die. The own gun's actions go out through
 * delegates that the game-specific Init overloads bind to their controller, and a kill's effects
 * run through GunView callbacks into Explode and Stun.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MinoDex.Fish5;
using MinoDex.Fish10;

namespace MinoDex
{
    /// <summary>
    /// The table as both fish games show it: fish groups made from prefabs and moved by the round
    /// clock, the seats' gun and user views (index seatId - 1), the own gun's shots through the
    /// controller, and the effects of a kill.
    /// </summary>
    public class PoolView : MonoBehaviour
    {
        public GameObject fishHolder;
        public RouteCollection rc = new RouteCollection();
        /// <summary>
        /// Keyed by player id. The stored SeatInfo's 1-based seatId gives the index into gunList
        /// and userList, so seatId 3 uses index 2.
        /// </summary>
        public Dictionary<int, SeatInfo> playerDict = new Dictionary<int, SeatInfo>();
        public List<GunView> gunList = new List<GunView>();
        public List<UserView> userList = new List<UserView>();
        // 0 for the own kills, 1 for others'.
        public GameObject[] coin;
        public GameObject[] payoutText;
        public GameObject coinBurst;

        // A group prefab holds a GroupBehavior and a first child that the fish are put under.
        public GameObject groupPrefab;
        // Fish prefabs hold a FishBehavior; a target takes the one of its type, else the first.
        public GameObject[] fishPrefabs;
        public Fish_GameAreaBehavior gameArea;
        // Shown while shooting is off.
        public GameObject waitObj;

        /// <summary>
        /// Live groups; RemoveGroup and CleanPool are the places that take them out and destroy
        /// them.
        /// </summary>
        private List<GroupBehavior> groups = new List<GroupBehavior>();
        /// <summary>
        /// Target id to the fish showing it; a missing id means the fish has died or left the area,
        /// and its death messages are skipped.
        /// </summary>
        private Dictionary<int, FishBehavior> fishDict = new Dictionary<int, FishBehavior>();
        private List<GunInfo> guns = new List<GunInfo>();
        private int playerId;
        /// <summary>
        /// True when the own seat is above 2. Each group receives this value when it spawns, so it
        /// must be set before SpawnGroups runs.
        /// </summary>
        private bool rotateC;
        // The controller's calls for the own gun; Fish5 also has the slash shot and the stun clock.
        private System.Action<GunMove> moveGun;
        private System.Action<GunShoot> shootGun;
        private System.Action<GunShoot> slashGun;
        private System.Action<int[], int, long> sendHits;
        private System.Action stunClock;
        /// <summary>
        /// The LeanTween id of the pending unfreeze, kept so a new stun can cancel it.
        /// </summary>
        private int stunTween;

        /// <summary>
        /// Only ShootNearest checks this; the server-driven views ignore it.
        /// </summary>
        public bool canShoot { get; private set; }

        /// <summary>
        /// Binds all five own-gun calls. The slash call goes through a lambda so it fits
        /// Action&lt;GunShoot&gt;.
        /// </summary>
        public void Init(Fish5.FishGameController controller, List<TargetObject> fishList, List<GunInfo> gunList, List<SeatInfo> seatInfoList, double curGameTime, int playerId)
        {
            moveGun = controller.UpdateOwnGunMove;
            shootGun = controller.UpdateOwnGunShoot;
            slashGun = shot => controller.UpdateSlashGunShoot(shot);
            sendHits = controller.UpdateHitedFishes;
            stunClock = controller.EnableStunEffect;
            Init(fishList, gunList, seatInfoList, curGameTime, playerId);
        }

        /// <summary>
        /// Binds only move, shoot and hits. slashGun and stunClock stay null, and Stun checks
        /// stunClock for null before calling it.
        /// </summary>
        public void Init(Fish10.FishGameController controller, List<TargetObject> fishList, List<GunInfo> gunList, List<SeatInfo> seatInfoList, double curGameTime, int playerId)
        {
            moveGun = controller.UpdateOwnGunMove;
            shootGun = controller.UpdateOwnGunShoot;
            sendHits = controller.UpdateHitedFishes;
            Init(fishList, gunList, seatInfoList, curGameTime, playerId);
        }

        /// <summary>
        /// Clears old groups and hides every seat, then shows the seats sent. rotateC is set while
        /// scanning them, before the groups spawn. Each index in userList must also exist in
        /// gunList.
        /// </summary>
        private void Init(List<TargetObject> fishList, List<GunInfo> gunInfoList, List<SeatInfo> seatInfoList, double curGameTime, int playerId)
        {
            CleanPool();
            guns = gunInfoList;
            this.playerId = playerId;
            playerDict.Clear();
            for (int i = 0; i < userList.Count; i++)
            {
                userList[i].gameObject.SetActive(false);
                gunList[i].gameObject.SetActive(false);
            }
            foreach (SeatInfo seat in seatInfoList)
            {
                if (seat.playerId == playerId)
                {
                    rotateC = seat.seatId > 2;
                }
                ShowSeat(seat);
            }
            SpawnGroups(fishList, curGameTime);
        }

        /// <summary>
        /// The gun gets this pool so its special-fish and bomb callbacks can reach Stun and
        /// Explode.
        /// </summary>
        private void ShowSeat(SeatInfo seat)
        {
            playerDict[seat.playerId] = seat;
            userList[seat.seatId - 1].Show(seat);
            GunView gun = gunList[seat.seatId - 1];
            gun.pool = this;
            gun.gameObject.SetActive(true);
            gun.SetBet(seat.betAmount);
            gun.SetWeapon(GunName(seat.gunType));
        }

        /// <summary>
        /// The seat's gunType is matched against GunInfo.level, not GunInfo.id; with no match the
        /// weapon text is empty.
        /// </summary>
        private string GunName(int gunType)
        {
            GunInfo info = guns.Find(g => g.level == gunType);
            return info != null ? info.name : string.Empty;
        }

        /// <summary>
        /// Null for a player without a seat here; the callers check playerDict before using it.
        /// </summary>
        private GunView GunOf(int playerId)
        {
            return playerDict.ContainsKey(playerId) ? gunList[playerDict[playerId].seatId - 1] : null;
        }

        /// <summary>
        /// Fish sit in a zig-zag line inside the group: index 0 at (0, 0), 1 at (-1, 0.5), 2 at
        /// (-2, 0). The group is listed before SpawnGroup runs, and every group is placed at
        /// curGameTime.
        /// </summary>
        private void SpawnGroups(List<TargetObject> fishList, double curGameTime)
        {
            foreach (TargetObject group in fishList)
            {
                GameObject groupObj = Instantiate(groupPrefab);
                groupObj.SetActive(true);
                Transform body = groupObj.transform.GetChild(0);
                for (int i = 0; i < group.targetInfo.Length; i++)
                {
                    GameObject fishObj = Instantiate(FishPrefab(group.targetInfo[i].targetType), body);
                    fishObj.transform.localPosition = new Vector3(-i, (i % 2) * 0.5f, 0);
                    fishObj.SetActive(true);
                }
                GroupBehavior gb = groupObj.GetComponent<GroupBehavior>();
                groups.Add(gb);
                gb.SpawnGroup(this, gameArea, group, curGameTime, rotateC);
            }
        }

        /// <summary>
        /// Returns the first prefab whose FishType matches the target type. Every prefab must hold
        /// a FishBehavior, and the array must not be empty.
        /// </summary>
        private GameObject FishPrefab(int targetType)
        {
            foreach (GameObject prefab in fishPrefabs)
            {
                if (prefab.GetComponent<FishBehavior>().FishType == targetType)
                {
                    return prefab;
                }
            }
            return fishPrefabs[0];
        }

        public void PlayerShootStatus(bool b)
        {
            canShoot = b;
            if (waitObj != null)
            {
                waitObj.SetActive(!b);
            }
        }

        /// <summary>
        /// Moves every group to the clock; a group past its time is told and taken away.
        /// </summary>
        public void UpdateAllGroup(double curTime)
        {
            // The loop walks a copy because RemoveGroup takes groups out of the list during it. A
            // group is told of its timeout before it is destroyed.
            foreach (GroupBehavior gb in groups.ToArray())
            {
                if (gb.SwimGroup(curTime))
                {
                    gb.NotifyGroupTimeOut();
                    RemoveGroup(gb);
                }
            }
        }

        /// <summary>
        /// statusSustainTime is not used; only the clock moves the groups.
        /// </summary>
        public void UpdateAllGroup(double curTime, double statusSustainTime)
        {
            UpdateAllGroup(curTime);
        }

        public void EndGameGroup()
        {
            foreach (GroupBehavior gb in groups.ToArray())
            {
                gb.SpeedUpGroupPosition();
            }
        }

        /// <summary>
        /// A new round's fish are added beside any groups still swimming; nothing is cleared first.
        /// </summary>
        public void RoundUpdate(List<TargetObject> fishList, Game curGame)
        {
            SpawnGroups(fishList, curGame.curGameTime);
        }

        public void ReceiveNextBatchFish(List<TargetObject> fishList, Game curGame)
        {
            SpawnGroups(fishList, curGame.curGameTime);
        }

        public void CleanPool()
        {
            foreach (GroupBehavior gb in groups)
            {
                if (gb != null)
                {
                    Destroy(gb.gameObject);
                }
            }
            groups.Clear();
            // Only the index is cleared; the fish were destroyed with their groups.
            fishDict.Clear();
        }

        public void ResetDict()
        {
            // Empties the index while the groups stay, so later deaths for those fish are skipped.
            fishDict.Clear();
        }

        public void AddFish(int targetId, FishBehavior fb)
        {
            // A repeated target id replaces the earlier fish.
            fishDict[targetId] = fb;
        }

        /// <summary>
        /// Safe to call twice for one group (a fish can be removed from it twice).
        /// </summary>
        public void RemoveGroup(GroupBehavior gb)
        {
            if (groups.Remove(gb))
            {
                Destroy(gb.gameObject);
            }
        }

        public void NotifyFishExitGameArea(FishBehavior fb)
        {
            // Only the index entry goes; the fish stays in its group, and a later death message
            // for it is skipped.
            if (fb.fish != null)
            {
                fishDict.Remove(fb.fish.targetId);
            }
        }

        public void SitInSuccess(SeatInfo info, int seatNum)
        {
            // The seat number sent with the sit-in sets rotateC, which only groups spawned after
            // this use.
            rotateC = seatNum > 2;
            ShowSeat(info);
        }

        public void OnReceiveTablePlayerLeave(int playerId, int seatId, int status)
        {
            // The player comes out of the map, and their seat's views are hidden by seatId, so
            // later updates for this player are ignored.
            playerDict.Remove(playerId);
            userList[seatId - 1].gameObject.SetActive(false);
            gunList[seatId - 1].gameObject.SetActive(false);
        }

        public void UpdateBetAmount(int playerId, int betAmount)
        {
            if (playerDict.ContainsKey(playerId))
            {
                // The stored seat is updated too, so a later GunName or hit lookup reads the new
                // values.
                playerDict[playerId].betAmount = betAmount;
                GunOf(playerId).SetBet(betAmount);
            }
        }

        public void UpdatePlayerCredit(int playerId, double credit)
        {
            if (playerDict.ContainsKey(playerId))
            {
                // Only seated players' credit is stored and shown; credit for an unknown player is
                // ignored.
                playerDict[playerId].credit = credit;
                userList[playerDict[playerId].seatId - 1].SetCredit(credit);
            }
        }

        public void UpdateAllGunMove(GunMove gunMove)
        {
            if (playerDict.ContainsKey(gunMove.playerId))
            {
                GunOf(gunMove.playerId).Move(gunMove.angle);
            }
        }

        public void UpdateAllGunShoot(GunShoot gunShoot)
        {
            if (playerDict.ContainsKey(gunShoot.playerId))
            {
                GunOf(gunShoot.playerId).Shoot(gunShoot);
            }
        }

        public void ReceiveOwnGunShoot(GunShoot gunShoot)
        {
            // The server's echo of the own shot turns the gun the same way as other players'
            // shots. GunView.Shoot then drops a drill or laser.
            UpdateAllGunShoot(gunShoot);
        }

        public void UpdateAllGunType(GunTypeChanged gunChanged)
        {
            if (playerDict.ContainsKey(gunChanged.playerId))
            {
                // The stored gunType is what ShootNearest sends as the weapon when no special is
                // equipped.
                playerDict[gunChanged.playerId].gunType = gunChanged.gunType;
                GunOf(gunChanged.playerId).SetWeapon(GunName(gunChanged.gunType));
            }
        }

        /// <summary>
        /// Each killed fish that is still in play dies for its killer; then the killer's credit
        /// shows the server's total.
        /// </summary>
        public void OnFishStatusUpdate(int playerId, int weaponId, double credit, TargetObject.TargetInfo[] deathInfo)
        {
            foreach (TargetObject.TargetInfo info in deathInfo)
            {
                FishBehavior fb;
                // A fish already dead, gone or destroyed is skipped, so a repeated death message
                // plays no second death. The entry is removed before Death runs, and the last
                // argument marks the own kills.
                if (fishDict.TryGetValue(info.targetId, out fb) && fb != null && !fb.isDeath)
                {
                    fishDict.Remove(info.targetId);
                    fb.Death(playerId, info, playerId == this.playerId);
                }
            }
            UpdatePlayerCredit(playerId, credit);
        }

        public GameObject ReturnPayoutText(int playerId)
        {
            // Index 0 for the own seat, 1 for everyone else.
            return payoutText[playerId == this.playerId ? 0 : 1];
        }

        public GameObject BurstCoin(int seatIndex)
        {
            // The seat index is not used; every seat gets the same burst object.
            return coinBurst;
        }

        /// <summary>
        /// The own gun's shot at the fish in the game area nearest to it: the gun turns to the fish
        /// and locks it, the shot goes out (Fish5's slash shot as a slash) and, as it hits, the fish
        /// flashes and the hit goes out with the gun's weapon: a drill or laser, else its gun type.
        /// </summary>
        public void ShootNearest(bool slash)
        {
            // Without a seat, or while shooting is off, nothing happens.
            GunView gun = GunOf(playerId);
            if (!canShoot || gun == null)
            {
                return;
            }
            FishBehavior target = null;
            foreach (FishBehavior fb in gameArea.GetFishBehavior.Values)
            {
                // The nearest fish by x/y distance to the gun wins; when two tie, the first one
                // found stays.
                if (fb != null && (target == null || Distance(fb, gun.transform.position) < Distance(target, gun.transform.position)))
                {
                    target = fb;
                }
            }
            if (target == null)
            {
                return;
            }
            Vector2 aim = target.transform.position - gun.transform.position;
            // Vector2.Angle gives 0 to 180 without a side, so the sign is set by x. A target up
            // and to the right at (1, 1) gives -45, and one up and to the left at (-1, 1) gives
            // 45, which matches Euler z rotation.
            float angle = (aim.x > 0 ? -1 : 1) * Vector2.Angle(Vector2.up, aim);
            target.EnableLockIcon();
            gun.Move(angle);
            // The turn is reported before the shot; the data manager fills in the player id.
            moveGun(new GunMove { angle = angle });
            // The id stays 0 here, so the shot call is expected to assign one into this object.
            // The hit below reads shot.shootId after that call.
            GunShoot shot = new GunShoot { angle = angle };
            (slash ? slashGun : shootGun)(shot);
            target.HitFishEffect();
            // A drill or laser is still equipped here because GunView.Shoot clears it only when
            // the server echoes the shot. Otherwise the seat's gun type is sent.
            sendHits(new[] { target.fish.targetId }, gun.special != 0 ? gun.special : playerDict[playerId].gunType, shot.shootId);
        }

        private static float Distance(Component fish, Vector3 position)
        {
            // z is dropped, so only the on-screen plane counts.
            return ((Vector2)(fish.transform.position - position)).magnitude;
        }

        /// <summary>
        /// A bomb won by the own gun hits every fish in the game area within its radius.
        /// </summary>
        public void Explode(GunView gun, Vector3 position, int radius)
        {
            // The area's dictionary keys go out as the hit ids, and radius is in world units.
            List<int> hit = new List<int>();
            foreach (KeyValuePair<int, FishBehavior> pair in gameArea.GetFishBehavior)
            {
                if (pair.Value != null && Distance(pair.Value, position) <= radius)
                {
                    hit.Add(pair.Key);
                }
            }
            // Only the own gun's bomb sends hits, with weapon type 203 and shot id 0. For other
            // seats the list is built and dropped.
            if (gun == GunOf(playerId) && hit.Count > 0)
            {
                sendHits(hit.ToArray(), 203, 0);
            }
        }

        /// <summary>
        /// A stun fish's death freezes the fish in play for 10 s; Fish5's clock also holds its groups.
        /// Another stun starts the 10 s again.
        /// </summary>
        public void Stun()
        {
            // Only Fish5 binds this clock.
            if (stunClock != null)
            {
                stunClock();
            }
            foreach (FishBehavior fb in fishDict.Values)
            {
                if (fb != null)
                {
                    fb.EnableStunEffect();
                }
            }
            // Cancelling the pending unfreeze makes a second stun start a full 10 s again. When
            // the timer ends, it unfreezes the fish indexed at that moment, which can include fish
            // added after the stun.
            LeanTween.cancel(stunTween);
            stunTween = LeanTween.delayedCall(gameObject, 10f, () =>
            {
                foreach (FishBehavior fb in fishDict.Values)
                {
                    if (fb != null)
                    {
                        fb.DisableStunEffect();
                    }
                }
            }).id;
        }

        public void ShakeEffect()
        {
            StartCoroutine(Shake(0.5f));
        }

        private IEnumerator Shake(float time)
        {
            // Each frame the holder moves up to 0.2 from the position taken at the start. It
            // returns there when the time is up.
            Vector3 home = fishHolder.transform.localPosition;
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                fishHolder.transform.localPosition = home + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0);
                yield return null;
            }
            fishHolder.transform.localPosition = home;
        }
    }
}
