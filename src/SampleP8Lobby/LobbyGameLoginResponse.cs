using System;
using System.Security.Cryptography;
using UnityEngine;

namespace SampleP8Lobby
{
	/// <summary>
	/// JsonUtility.FromJson fills this, so field names must match the response keys.
	/// </summary>
	[Serializable]
	public class LobbyGameLoginResponse
	{
		public string GameTicket;		// Player ticket, can use in Lobby GetPlayerGameTicket Api
		public string GameUrl;
		public int Status;
		public string Ts;
	}
}
