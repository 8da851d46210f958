namespace ObvoFen
{
    /// <summary>
    /// The app keys of the lobby's channels.
    /// </summary>
    public class GameConstants
    {
        public const string APP_OBVOFEN = "obvofen";
        public const string APP_OBVOFENC = "obvofenc";
        public const string APP_OBVOFENCTV = "epthb";
        public const string APP_OBVOFENG = "obvofeng";
    }
}
