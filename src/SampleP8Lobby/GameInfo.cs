using UnityEngine;
using System;
using OneSDK;

namespace SampleP8Lobby
{
    /// <summary>
    /// ClientGame
    /// </summary>
    [Serializable]
    public class GameInfo
    {
        /** Game code. Ex: ST_BCRT_THB_10, ST_VIPBCRT_USD_02, etc */
        public string GameCode;

        /** Scene unityname. Ex: GameScene , Baccarat, etc */
        public string GameSceneName;
    }
}
