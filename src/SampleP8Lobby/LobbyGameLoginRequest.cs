using System.Security.Cryptography;
using UnityEngine;

namespace SampleP8Lobby
{
	/// <summary>
	/// JsonUtility.ToJson turns these field names into the JSON keys sent to MobileLobby/GameLogin.
	/// </summary>
	public class LobbyGameLoginRequest
	{
	    public string Token;            // Provided from lobby login
		public string Game;
		public string Language;
        public int TargetPlatform;    // Reference to TargetPlatform class in OneSDK.StarterPack.cs
	}
}
