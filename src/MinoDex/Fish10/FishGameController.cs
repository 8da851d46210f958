/*
 * Connects a FishDataManager to the scene's views. It finds the manager on Start and registers
 * with it, then sends the local player's own gun moves, shots, gun changes, bet changes and hits
 * to it, while most server updates go to the PoolView, the FrameView timer or the Fish_ErrorView
 * panel. InitGame and OnGameRoundUpdate load a game, set the background and timer, and start play.
 * From then on, Update advances the FrameView clock each frame and drives the pool's groups until
 * the game's maxGameTime is reached, then ends the game. The gameStart flag and curGame are shared
 * by these paths, so curGame must be set before a started game reaches Update.
 */
using System.Collections.Generic;
using UnityEngine;
using GSLibrary.Common.Connection;
using GSLibrary.Arcade.SlotBase;

namespace MinoDex.Fish10
{
    public class FishGameController : Fish_ArcadeGameController
    {
        [SerializeField]
        private PoolView pv;
        [SerializeField]
        private FrameView fv;
        [SerializeField]
        private Fish_ErrorView ev;

        /// <summary>
        /// Stays null when no FishDataManager exists in the scene, and every method that forwards
        /// to it needs one to have been found.
        /// </summary>
        private FishDataManager fishingDataManager;
        private bool gameStart;

        private int playerId;
        /// <summary>
        /// Set by InitGame only when roundId is above -1, and always by OnGameRoundUpdate; Update
        /// reads its maxGameTime.
        /// </summary>
        private Game curGame;

        public GameObject reconnectObj;

        private List<GunTypeChanged> pendingGunList = new List<GunTypeChanged>();

        // Use this for initialization
        void Start()
        {
            FishGameInfo.Init();
            fishingDataManager = FindObjectOfType(typeof(FishDataManager)) as FishDataManager;

            if (fishingDataManager != null)
            {
                // Registers only when this object is a scene root or a direct child of an object
                // named Game, so other placements are never registered.
                if (transform.parent == null || transform.parent.gameObject.name == "Game")
                {
                    fishingDataManager.Register(this);
                }
            }
        }

        public void Disconnect()
        {
            if (reconnectObj != null)
            {
                reconnectObj.SetActive(true);
            }
        }

        public void InitGame(Game game, List<TargetObject> fishList, List<SeatInfo> seatInfoList, int playerId)
        {
            if (reconnectObj != null)
            {
                reconnectObj.SetActive(false);
            }

            Fish_BackgroundBehavior bgB = FindObjectOfType<Fish_BackgroundBehavior>();
            // Remaining background time is counted from a fixed 300 rather than from maxGameTime,
            // and clamped at 0: a curGameTime of 120 gives 180, and 350 gives 0.
            float leftTime = 300 - (float)game.curGameTime;
            if (leftTime < 0)
            {
                leftTime = 0;
            }
            bgB.CheckBackground(game.mapId, leftTime);

            // Shooting is turned off while loading; within this class, only ReceiveRoundUpdate
            // with round 2 turns it back on.
            pv.PlayerShootStatus(false);

            List<GunInfo> gunList = new List<GunInfo>();
            gunList.Add(new GunInfo(1, "NormalGun", .2f, 1));
            gunList.Add(new GunInfo(4, "Drill", .15f, 2));
            gunList.Add(new GunInfo(13, "MachineGun", .15f, 3));
            gunList.Add(new GunInfo(4, "VipGun", .15f, 4));

            // The four gun entries go to the pool view in the order they were added, together with
            // the fish, seats, elapsed time and player id.
            pv.Init(this, fishList, gunList, seatInfoList, game.curGameTime, playerId);
            this.playerId = playerId;

            fv.Init(game);
            
            Debug.Log("Init Game Fish Number : " + fishList.Count);

            // A roundId of -1 loads the table without starting the clock, and any other value
            // starts it at once. StartGame runs before curGame is stored, which is harmless
            // because Update only runs after this method returns.
            if (game.roundId > -1)
            {   
                StartGame();
                curGame = game;
            }
        }

        void Update()
        {
            if (gameStart)
            {
                fv.SetCurTime(Time.deltaTime);

                // The elapsed time is truncated before the compare: with maxGameTime 300, 299.7
                // keeps the fish swimming and 300.1 ends the game. gameStart is cleared first so
                // EndGame runs once.
                if ((int)fv.curTime < curGame.maxGameTime)
                {
                    pv.UpdateAllGroup(fv.curTime);
                }
                else
                {
                    gameStart = false;

                    EndGame();
                }
            }
        }

        /// <summary>
        /// Both this flag and the FrameView's own flag must be on for time to advance.
        /// </summary>
        public void StartGame()
        {
            gameStart = true;
            fv.StartGame();
        }

        /// <summary>
        /// Does not clear gameStart; the callers that end early, Update and UpdateRoundInfo, clear
        /// it themselves.
        /// </summary>
        public void EndGame()
        {
            fv.EndGame();
            pv.EndGameGroup();
        }

        public int PlayerChangeBetAmount(int changeValue)
        {
            return fishingDataManager.ChangeBetAmount(changeValue);
        }

        public void PlayerChangeWeapon()
        {
            fishingDataManager.UpdateGunType(null);
        }

        public void UpdateOwnGunMove(GunMove gunMove)
        {
            fishingDataManager.UpdateGunMove(gunMove);
        }

        public void UpdateOwnGunShoot(GunShoot gunShoot)
        {
            fishingDataManager.UpdateGunShoot(gunShoot);
        }

        public void UpdateOwnGunType(GunTypeChanged gunChanged)
        {
            fishingDataManager.UpdateGunType(gunChanged);
        }

        public void UpdateBetAmount(int playerId, int betAmount)
        {
            pv.UpdateBetAmount(playerId, betAmount);
        }

        public void UpdateHitedFishes(int[] fishes, int weaponType, long shootId)
        {
            fishingDataManager.UpdateFishGetHit(fishes, weaponType, shootId);
        }

        public void UpdateAllGunMove(GunMove gunMove)
        {
            pv.UpdateAllGunMove(gunMove);
        }

        public void UpdatePlayerCredit(int playerId, double credit)
        {
            pv.UpdatePlayerCredit(playerId, credit);
        }

        /// <summary>
        /// The local player's own shots are dropped here because UpdateOwnShoot passes them to the
        /// same pool view method, so this path carries only other players' shots.
        /// </summary>
        public void UpdateAllGunShoot(GunShoot gunShoot)
        {
            if (playerId == gunShoot.playerId)
            {
                return;
            }
            pv.UpdateAllGunShoot(gunShoot);
        }

        public void UpdateOwnShoot(GunShoot gunShoot)
        {
            pv.UpdateAllGunShoot(gunShoot);
        }

        public void UpdateAllGunType(GunTypeChanged gunChanged)
        {
            // A gunType of -1 is dropped; any other change, for this player or another, goes to
            // the pool view the same way.
            if (gunChanged.gunType == -1)
            {
                return;
            }

            if (gunChanged.playerId != playerId)
            {
                pv.UpdateAllGunType(gunChanged);
            }
            else
            {
                pv.UpdateAllGunType(gunChanged);
            }
        }

        public void UpdateFishDeath(int playerId, int weaponId, double credit, TargetObject.TargetInfo[] deathInfo)
        {
            pv.OnFishStatusUpdate(playerId, weaponId, credit, deathInfo);
        }

        public void ReceiveOwnGunShoot(GunShoot gunShoot)
        {
            pv.ReceiveOwnGunShoot(gunShoot);
        }

        public void ReceiveRoundUpdate(int roundNum)
        {
            // Only round 2 does anything: it swaps the background, empties the game area's fish
            // tables, resets the pool's dictionaries and turns shooting back on.
            if (roundNum == 2)
            {
                Fish_BackgroundBehavior bgB = FindObjectOfType<Fish_BackgroundBehavior>();
                bgB.ChangeBackground();

                Fish_GameAreaBehavior gaB = FindObjectOfType<Fish_GameAreaBehavior>();
                gaB.ResetType();

                pv.ResetDict();

                pv.PlayerShootStatus(true);
            }

        }

        public void ReceiveSpecialWeapon(long shootId, int weaponType, bool isOwnSw)
        {
        }

        public void ReceiveSitInFail(int status)
        {
            // Status values other than 1 and 2 show nothing.
            if (status == 1)
            {
                ev.Show("An error occurred while joining table. Please try again.");
            }
            else if (status == 2)
            {
                ev.Show("Sit In Fail - Table Full");
            }
        }

        #region implemented abstract members of ArcadeGameController

        public override void OnReceiveSystemConnected(long id, string username, double credit, string dateTime,
            int avatarId, int baseCurrType, double baseCurrRate, int playerCurrType, double playerCurrRate,
            string countryCode)
        {
        }

        public override void OnConnectionClosed(GSConnectionErrorType type, GSGameState gameState)
        {
        }

        public override void OnPlayerCreditUpdate(double credit)
        {
        }

        public override void OnReceiveTablePlayerLeave(int seatId, int playerId, int status)
        {
            // The pool view takes playerId before seatId, the reverse of this override's parameter
            // order.
            pv.OnReceiveTablePlayerLeave(playerId, seatId, status);
        }

        public override void OnUpdateServerRespondTime(double range)
        {
        }

        public override void OnReceiveSystemMaintenance(int type, string message, string fromDate, string toDate)
        {
        }

        public override void OnReceiveJoinTableReject(string errorMsg)
        {
			ev.Show ("An error occurred while joining the table. Please try again.");
        }

        public override void OnReceiveTableSitError(string message)
        {
			ev.Show ("An error occurred while sitting the table. Please try again.");
        }

        public override void OnRecieveTableKick()
        {
            ev.Show("You have been kicked out from the table.");
        }

        public override void OnGameRoundUpdate(List<TargetObject> fishList, Game curGame)
        {
            this.curGame = curGame;
            pv.RoundUpdate(fishList, curGame);

            Fish_BackgroundBehavior bgB = FindObjectOfType<Fish_BackgroundBehavior>();
            // Unlike InitGame, this call passes no remaining time, and the clock always starts.
            bgB.CheckBackground(curGame.mapId);

            pv.PlayerShootStatus(false);


            fv.Init(curGame);
            StartGame();
        }

        public override void OnReceivePlayerSitIn(SeatInfo playerInfo, int thisPlayerSeatNum)
        {
            pv.SitInSuccess(playerInfo, thisPlayerSeatNum);
        }

        public override void UpdateRoundInfo(RoundUpdate roundUpdate)
        {
            // Round 2 phase 1 starts the clock, round 2 phase 2 stops it and ends the game, and
            // round 1 phase 1 empties the pool; any other pair is ignored. Starting here relies on
            // curGame having been set by an earlier InitGame or OnGameRoundUpdate.
            if (roundUpdate.roundNumber == 2 && roundUpdate.roundPhase == 1)
            {
                StartGame();
            }
            else if (roundUpdate.roundNumber == 2 && roundUpdate.roundPhase == 2)
            {
                gameStart = false;
                EndGame();
            }
            else if (roundUpdate.roundNumber == 1 && roundUpdate.roundPhase == 1)
            {
                pv.CleanPool();
            }
        }
        #endregion

        public void ReceiveNextBatchFish(List<TargetObject> fishList, Game curGame)
        {
            pv.ReceiveNextBatchFish(fishList, curGame);
        }

        public void ReceiveSwObj(TargetObject swObj)
        {
        }

        public void CheckNextGun()
        {
            // Applies the oldest queued gun change first, one change per call.
            if (pendingGunList.Count > 0)
            {
                pv.UpdateAllGunType(pendingGunList[0]);
                pendingGunList.RemoveAt(0);
            }
        }

        public void CleanUp()
        {
            fishingDataManager.CleanUp();
        }

        public void CheckPlayerCredit(double credit)
        {
            // Any credit below 10 shows the buy-in message; exactly 10 passes.
            if (credit < 10)
            {
                ev.Show("Credit is Less that Minimun Buy In.");
            }
        }

    }

}
