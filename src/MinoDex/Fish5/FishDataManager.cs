/*
 * Routes the table messages after the shared handling to the Fish5 controller. It also adds the
 * slash shot, which goes out as a normal shot flagged as a slash.
 */
namespace MinoDex.Fish5
{
    /// <summary>
    /// Fish5's side of the data manager: the server's messages as Fish5 controller calls.
    /// </summary>
    public class FishDataManager : MinoDex.Fish.FishDataManager
    {
        /// <summary>
        /// The same object that Attach stores in the base class, kept here as the Fish5 type for
        /// the calls the base type lacks.
        /// </summary>
        private FishGameController controller;

        /// <summary>
        /// This field is set before Attach because Attach at once replays queued messages through
        /// Dispatch, which uses it.
        /// </summary>
        public void Register(FishGameController controller)
        {
            this.controller = controller;
            Attach(controller);
        }

        /// <summary>
        /// Returns the shot id, which is assigned here when the given shot's id is 0.
        /// </summary>
        public long UpdateSlashGun(GunShoot gunShoot)
        {
            return SendShoot(gunShoot, true);
        }

        protected override void Dispatch(Message m)
        {
            switch (m.type)
            {
                case "connected":
                    controller.CheckPlayerCredit(m.credit);
                    break;
                case "init":
                    controller.InitGame(m.game, m.fish, m.seats, m.playerId);
                    break;
                case "roundInfo":
                    // Only phase 1 of a round is reported; other phases are dropped here.
                    if (m.round.roundPhase == 1)
                    {
                        controller.ReceiveRoundUpdate(m.round.roundNumber);
                    }
                    break;
                case "batch":
                    controller.ReceiveNextBatchFish(m.fish, m.game);
                    break;
                case "sitFail":
                    controller.ReceiveSitInFail(m.status);
                    break;
                case "credit":
                    // Every seat's credit is shown; the own seat's credit is also checked against
                    // the player's balance.
                    controller.UpdatePlayerCredit(m.playerId, m.credit);
                    if (m.playerId == playerId)
                    {
                        controller.CheckPlayerCredit(m.credit);
                    }
                    break;
                case "bet":
                    controller.UpdateBetAmount(m.playerId, m.betAmount);
                    break;
                case "gunMove":
                    controller.UpdateAllGunMove(m.move);
                    break;
                case "gunType":
                    controller.UpdateAllGunType(m.gun);
                    break;
                case "gunShoot":
                    // The own echo is told apart by the slash flag the server sends back. A slash
                    // goes to UpdateOwnShoot, a normal shot to ReceiveOwnGunShoot, and other
                    // players' shots go to their guns.
                    if (m.shoot.playerId != playerId)
                    {
                        controller.UpdateAllGunShoot(m.shoot);
                    }
                    else if (m.slash)
                    {
                        controller.UpdateOwnShoot(m.shoot);
                    }
                    else
                    {
                        controller.ReceiveOwnGunShoot(m.shoot);
                    }
                    break;
                case "fishDeath":
                    controller.UpdateFishDeath(m.playerId, m.weaponId, m.credit, m.deathInfo);
                    break;
                // Unlike Fish10, a dropped table and a failed connect differ here: only a failed
                // connect takes the back-to-lobby path.
                case "closed":
                    controller.Disconnect();
                    break;
                case "connectFailed":
                    controller.DisconnectBackLobby();
                    break;
            }
        }
    }
}
