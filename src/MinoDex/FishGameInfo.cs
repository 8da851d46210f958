namespace MinoDex
{
    /// <summary>
    /// Table constants shared by the fish games: the bet steps a player moves through.
    /// </summary>
    public static class FishGameInfo
    {
        public static int[] betLevels;

        public static void Init()
        {
            betLevels = new int[] { 1, 2, 5, 10, 20, 50, 100 };
        }
    }
}
