using System.Collections.Generic;
using OneSDK.StarterPack;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A game as a lobby sees it: it notes what the lobby hands it.
    /// </summary>
    public class RecordingGame : IGame
    {
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// The lobby's IGameHelper, found by the tag as a game finds it.
        /// </summary>
        public static IGameHelper Helper => GameObject.FindGameObjectWithTag("GameMetadata").GetComponent<IGameHelper>();

        public void OnInitialize(int code, string gameTicket, float musicVolume, float sfxVolume, int language, int enviroment)
        {
            Calls.Add($"init {code} [{gameTicket}] music {musicVolume} sfx {sfxVolume} language {language} env {enviroment}");
        }

        public void OnNewTicketArrived(int code, string ticket) { Calls.Add($"ticket {code} [{ticket}]"); }
        public void OnCleanup() { Calls.Add("cleanup"); }
        public void OnError(int code, string message) { Calls.Add("error " + code); }
    }
}
