using SimpleJSON;

namespace MinoDex
{
    /// <summary>
    /// One map's game as the server sends it; times are seconds of game time. A roundId of -1
    /// means no round is running.
    /// </summary>
    public class Game
    {
        public double curGameTime;
        public int maxGameTime;
        public int mapId;
        public int roundId;
        public double statusSustainTime;
    }

    /// <summary>
    /// A group of fish swimming one path from spawnTime for sustainTime seconds.
    /// </summary>
    public class TargetObject
    {
        public TargetInfo[] targetInfo;
        public string pathId;
        public double spawnTime;
        public double sustainTime;

        public class TargetInfo
        {
            public int targetId;
            public int targetType;
            public int lifePoint;
            public int specialType;
            public JSONNode specialParam;
            public double payout;
        }
    }

    public class SeatInfo
    {
        public int seatId;
        public int playerId;
        public string username;
        public double credit;
        public int betAmount;
        public int gunType;
    }

    public class GunInfo
    {
        public int id;
        public string name;
        public float time;
        public int level;

        public GunInfo(int id, string name, float time, int level)
        {
            this.id = id;
            this.name = name;
            this.time = time;
            this.level = level;
        }
    }

    public class GunMove
    {
        public int playerId;
        public float angle;
    }

    public class GunShoot
    {
        public int playerId;
        public long shootId;
        public float angle;
    }

    public class GunTypeChanged
    {
        public int playerId;
        public int gunType;
    }

    public class RoundUpdate
    {
        public int roundNumber;
        public int roundPhase;
    }
}
