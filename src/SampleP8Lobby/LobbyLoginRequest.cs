/*
 * Login fields serialized to JSON and posted to the lobby login endpoint.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace SampleP8Lobby
{
	public class LobbyLoginRequest
	{
		public string LoginId;
		public string Password;
		public int ClientType;
		public string AppKey;
	}
}
