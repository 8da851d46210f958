using System.Collections.Generic;
using GSLibrary.Arcade.SlotBase;

namespace MinoDex
{
    /// <summary>
    /// The library's arcade callbacks plus the fish table's own: round updates and seats.
    /// </summary>
    public abstract class Fish_ArcadeGameController : ArcadeGameController
    {
        public abstract void OnGameRoundUpdate(List<TargetObject> fishList, Game curGame);
        public abstract void OnReceivePlayerSitIn(SeatInfo playerInfo, int thisPlayerSeatNum);
        public abstract void UpdateRoundInfo(RoundUpdate roundUpdate);
    }
}
