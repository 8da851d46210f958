/*
 * Holds a game code, a service URL and a token for launching a game.
 */
namespace ObvoFen
{
    public class LaunchInfo
    {
        public string gameCode;
        public string serviceUrl;
        public string token;
    }
}
