/*
 * Connects the server-side game flow to the scene. Network callbacks and player actions arrive
 * here and are passed on: outgoing actions go to the data manager and scene updates go to the pool
 * view. Start registers the controller with the data manager, and InitGame and OnGameRoundUpdate
 * set up the background, guns, seats and clock. Update then drives the round clock and the fish
 * groups each frame until the round time runs out. A stun pauses group updates for 10 seconds
 * while the clock keeps running.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using GSLibrary.Common.Connection;
using GSLibrary.FishingSocket;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using WebSocketSharp;
using MinoDex.Fish10;

namespace MinoDex.Fish5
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
        /// Found in the scene by Start; every outgoing player action goes through it, so those
        /// methods depend on Start having found one.
        /// </summary>
        private FishDataManager fishingDataManager;

        private bool gameStart;
        private int playerId;

        /// <summary>
        /// Set only when a round is running, by InitGame with roundId above -1 or by
        /// OnGameRoundUpdate. Update reads it only while gameStart is true, which is set at those
        /// same points.
        /// </summary>
        private Game curGame;

        public GameObject reconnectObj;
        public GameObject changeMapMessage;
        /// <summary>
        /// Gun changes held for CheckNextGun, which applies them oldest first.
        /// </summary>
        private List<GunTypeChanged> pendingGunList = new List<GunTypeChanged>();
        /// <summary>
        /// While set, Update stops updating groups and checking for the round end until stunTime
        /// counts down to 0.
        /// </summary>
        private bool isStun;
        private float stunTime = 10;

        private void Start()
        {
            FishGameInfo.Init();
            this.fishingDataManager = (FishDataManager)FindObjectOfType(typeof(FishDataManager));
            if (this.fishingDataManager != null)
            {
                // Registers only when the controller sits at the scene root or directly under an
                // object named "Game".
                if (transform.parent == null || transform.parent.gameObject.name == "Game")
                {
                    this.fishingDataManager.Register(this);
                }

            }
        }

        public void DisconnectBackLobby()
        {

            if (ev != null)
            {
                ev.ShowDisconnect();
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

            Fish_BackgroundBehavior bg = (Fish_BackgroundBehavior)FindObjectOfType(typeof(Fish_BackgroundBehavior));
            // Remaining round time out of 300 seconds, clamped at 0: curGameTime 120 gives 180,
            // and 350 gives 0.
            float deltaTime = (300 - (float)game.curGameTime);
            if (deltaTime < 0)
            {
                deltaTime = 0;
            }

            bg.CheckBackground(game.mapId, deltaTime);
            this.pv.PlayerShootStatus(false);
            // Fixed list of four gun entries, ids 1 to 4, passed to the pool view with the fish,
            // seats, current game time and player id.
            List<GunInfo> gunTypeList = new List<GunInfo>();
            gunTypeList.Add(new GunInfo(1, "NormalGun", 0.25f, 1));
            gunTypeList.Add(new GunInfo(2, "SpecialGun", 0.1f, 2));
            gunTypeList.Add(new GunInfo(3, "VipGun", 0.1f, 3));
            gunTypeList.Add(new GunInfo(4, "VipGun", 0.1f, 4));
            this.pv.Init(this, fishList, gunTypeList, seatInfoList, game.curGameTime, playerId);


            this.playerId = playerId;
            this.fv.Init(game);
            Debug.Log("Init Game Fish Number : " + fishList.Count);

            // A roundId of -1 leaves the clock and Update idle until OnGameRoundUpdate or
            // UpdateRoundInfo starts the game.
            if (game.roundId > -1)
            {
                this.StartGame();
                curGame = game;

            }
        }

        private void Update()
        {
            if (this.gameStart)
            {

                // The clock advances every frame of a running game, whether or not a stun is
                // active.
                fv.SetCurTime(Time.deltaTime);
                if (!isStun)
                {
                    // Within the last 5 seconds, for example at 295.2 of 300, the change-map
                    // message is shown and the pool view's shoot status is set to true; before
                    // that the message is hidden.
                    if (curGame.maxGameTime - fv.curTime <= 5)
                    {
                        changeMapMessage.SetActive(true);
                        this.pv.PlayerShootStatus(true);
                    }
                    else
                    {
                        changeMapMessage.SetActive(false);
                    }

                    // The comparison truncates curTime, so 299.9 of 300 still updates groups and
                    // 300.0 ends the round. gameStart is cleared first so that EndGame runs only
                    // once.
                    if ((int)fv.curTime < curGame.maxGameTime)
                    {
                        this.pv.UpdateAllGroup(fv.curTime, curGame.statusSustainTime);
                    }
                    else
                    {
                        this.gameStart = false;
                        this.EndGame();
                    }
                }
                else
                {
                    // The stun counts down real frame time; once it runs out, the normal branch
                    // resumes on the next frame.
                    stunTime -= Time.deltaTime;
                    if (stunTime <= 0)
                    {
                        isStun = false;
                    }
                }
            }
        }

        public void EnableStunEffect()
        {
            // Each call restarts the full 10 seconds rather than adding to the time left.
            this.isStun = true;
            this.stunTime = 10;
        }


        public void StartGame()
        {
            this.gameStart = true;
            this.fv.StartGame();

        }

        public void EndGame()
        {
            this.fv.EndGame();
            this.pv.EndGameGroup();
        }



        public void PlayerChangeBetAmount(int changeValue)
        {
            this.fishingDataManager.ChangeBetAmount(changeValue);
        }

        public void PlayerChangeWeapon()
        {
            this.fishingDataManager.UpdateGunType(null);
        }

        public void UpdateOwnGunMove(GunMove gunMove)
        {
            this.fishingDataManager.UpdateGunMove(gunMove);
        }

        public void UpdateOwnGunShoot(GunShoot gunShoot)
        {
            this.fishingDataManager.UpdateGunShoot(gunShoot);
        }

        public long UpdateSlashGunShoot(GunShoot gunShoot)
        {
            return this.fishingDataManager.UpdateSlashGun(gunShoot);
        }

        public void UpdateOwnGunType(GunTypeChanged gunChanged)
        {
            this.fishingDataManager.UpdateGunType(gunChanged);
        }

        public void UpdateBetAmount(int playerId, int betAmount)
        {
            this.pv.UpdateBetAmount(playerId, betAmount);
        }

        public void UpdateHitedFishes(int[] fishes, int weaponType, long shootId)
        {
            this.fishingDataManager.UpdateFishGetHit(fishes, weaponType, shootId);

        }

        public void UpdateAllGunMove(GunMove gunMove)
        {
            this.pv.UpdateAllGunMove(gunMove);
        }

        public void UpdatePlayerCredit(int playerId, double credit)
        {
            this.pv.UpdatePlayerCredit(playerId, credit);
        }

        public void UpdateAllGunShoot(GunShoot gunShoot)
        {

            // Shots from this client's own player are dropped, so only other players' shots reach
            // the pool view here.
            if (playerId == gunShoot.playerId)
            {
                return;
            }
            else
            {
                this.pv.UpdateAllGunShoot(gunShoot);
            }
        }

        public void UpdateOwnShoot(GunShoot gunShoot)
        {
            this.pv.UpdateAllGunShoot(gunShoot); //only receive slash shoot
        }

        public void UpdateAllGunType(GunTypeChanged gunChanged)
        {
            // A gun type of -1 is ignored; every other change is forwarded, whichever player made
            // it.
            if (gunChanged.gunType == -1)
            {
                return;
            }
            if (gunChanged.playerId != playerId)
            {
                this.pv.UpdateAllGunType(gunChanged);
            }
            else
            {
                this.pv.UpdateAllGunType(gunChanged);
            }


        }

        public void UpdateFishDeath(int playerId, int weaponId, double credit, TargetObject.TargetInfo[] deathInfo)
        {
            this.pv.OnFishStatusUpdate(playerId, weaponId, credit, deathInfo);

        }

        public void ReceiveOwnGunShoot(GunShoot gunShoot)
        {
            this.pv.ReceiveOwnGunShoot(gunShoot);
        }

        public void ReceiveRoundUpdate(int roundNum)
        {

            // Round 2 switches the music and background, clears the game area's types and the pool
            // view's dictionary, and sets shoot status to true; other round numbers do nothing.
            if (roundNum == 2)
            {
                FishMusicController fmc = (FishMusicController)FindObjectOfType(typeof(FishMusicController));
                if (fmc != null)
                {
                    StartCoroutine(fmc.PlaySwitchMusic());
                }

                Fish_BackgroundBehavior bg = (Fish_BackgroundBehavior)FindObjectOfType(typeof(Fish_BackgroundBehavior));
                bg.ChangeBackground();

                Fish_GameAreaBehavior gameArea = (Fish_GameAreaBehavior)FindObjectOfType(typeof(Fish_GameAreaBehavior));
                gameArea.ResetType();

                pv.ResetDict();


                pv.PlayerShootStatus(true);
            }

        }
        public void ReceiveSpecialWeapon(long shootId, int weaponType, bool isOwnSw)
        {
        }

        public void ReceiveSitInFail(int status)
        {
            // Statuses 1 and 2 show their messages; any other status shows nothing.
            if (status == 1)
            {
                ev.Show("An error occurred while joining table. Please try again.");
            }
            else if (status == 2)
            {
                ev.Show("Sit In Fail - Table Full");
            }
        }

        public override void OnReceiveSystemConnected(long id, string username, double credit, string dateTime, int avatarId, int baseCurrType, double baseCurrRate, int playerCurrType, double playerCurrRate, string countryCode)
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
            this.pv.OnReceiveTablePlayerLeave(playerId, seatId, status);
        }
        public override void OnUpdateServerRespondTime(double range)
        {

        }
        public override void OnReceiveSystemMaintenance(int type, string message, string fromDate, string toDate)
        {

        }

        public override void OnReceiveJoinTableReject(String errorMsg)
        {
            ev.Show("An error occurred while joining the table. Please try again.");
        }

        public override void OnReceiveTableSitError(String message)
        {
            ev.Show("An error occurred while sitting the table. Please try again.");
        }

        public override void OnRecieveTableKick()
        {
            ev.Show("You have been kicked out from the table.");
        }


        public override void OnGameRoundUpdate(List<TargetObject> fishList, Game curGame)
        {
            // Replaces the stored game before the pool view and clock are reinitialised from it,
            // then restarts the clock.
            this.curGame = curGame;
            this.pv.RoundUpdate(fishList, curGame);
            Fish_BackgroundBehavior bg = (Fish_BackgroundBehavior)FindObjectOfType(typeof(Fish_BackgroundBehavior));
            bg.CheckBackground(curGame.mapId);
            this.pv.PlayerShootStatus(false);
            this.fv.Init(curGame);
            this.StartGame();
        }

        public override void OnReceivePlayerSitIn(SeatInfo playerInfo, int thisPlayerSeatNum)
        {
            this.pv.SitInSuccess(playerInfo, thisPlayerSeatNum);
        }

        public override void UpdateRoundInfo(RoundUpdate roundUpdate)
        {
            // Round 2 phase 1 starts the clock, and round 2 phase 2 stops it and ends the game;
            // round 1 phase 1 clears the pool; every other pair is ignored.
            if (roundUpdate.roundNumber == 2 && roundUpdate.roundPhase == 1)
            { //Play
                this.StartGame();
            }
            else if (roundUpdate.roundNumber == 2 && roundUpdate.roundPhase == 2)
            {
                //End PAUSE
                this.gameStart = false;
                this.EndGame();
            }
            else if (roundUpdate.roundNumber == 1 && roundUpdate.roundPhase == 1)
            { // Round 1 Start
                this.pv.CleanPool();
            }
        }


        public void ReceiveNextBatchFish(List<TargetObject> fishList, Game curGame)
        {
            this.pv.ReceiveNextBatchFish(fishList, curGame);
        }

        public void ReceiveSwObj(TargetObject swObj)
        {
        }

        public void CheckNextGun()
        {
            // Applies one queued change per call, taking it from the front of the list.
            if (pendingGunList.Count > 0)
            {
                pv.UpdateAllGunType(pendingGunList[0]);
                pendingGunList.RemoveAt(0);
            }
        }

        public void CleanUp()
        {
            this.fishingDataManager.CleanUp();
        }

        public void CheckPlayerCredit(double credit)
        {
            // Below 10 credits the exit message is shown; otherwise nothing happens.
            if (credit < 10)
            {
                ev.ShowExit("Credit is Less that Minimun Buy In.");
            }
        }


    }
}
