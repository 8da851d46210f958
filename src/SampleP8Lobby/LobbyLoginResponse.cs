/*
 * Parsed login reply: Status 200 triggers game login, which reuses Token.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace SampleP8Lobby
{
	[Serializable]
	public class LobbyLoginResponse
	{
		public string Token;
		public string Url;
		public int Status;
		public string Ts;
	}
}
