using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using GSLibrary.Common.Connection;
using GSLibrary.FishingSocket;
using SimpleJSON;
using UnityEngine;

namespace MinoDex.Fish
{
    /// <summary>
    /// The fish game's connection to its game server: joins the table with the lobby's ticket,
    /// turns the server's messages (one JSON object a line, see stubs/Servers/FishServer.cs) into
    /// the controller's calls and sends the player's actions. At start it hands itself to GameImpl:
    /// through the lobby when a "GameMetadata" object is in the scene, else standalone with ticket.
    /// </summary>
    public abstract class FishDataManager : MonoBehaviour
    {
        /// <summary>
        /// One server message; a field is filled only for the types that carry it.
        /// </summary>
        public class Message
        {
            public string type;
            public int playerId;
            public string username;
            public double credit;
            public Game game;
            public List<TargetObject> fish;
            public List<SeatInfo> seats;
            public SeatInfo seat;
            public int seatNum;
            public int seatId;
            public int status;
            public string message;
            public RoundUpdate round;
            public int betAmount;
            public GunMove move;
            public GunShoot shoot;
            public bool slash;
            public GunTypeChanged gun;
            public int weaponId;
            public TargetObject.TargetInfo[] deathInfo;
        }

        private class NodeConverter : JsonConverter<JSONNode>
        {
            public override JSONNode Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                using (JsonDocument document = JsonDocument.ParseValue(ref reader))
                {
                    return JSON.Parse(document.RootElement.GetRawText());
                }
            }

            public override void Write(Utf8JsonWriter writer, JSONNode value, JsonSerializerOptions options)
            {
                writer.WriteNullValue();
            }
        }

        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new NodeConverter() } };

        // Standalone mode only: the ticket to join with (the lobby hands one over otherwise).
        public string ticket;

        private GameImpl gameImpl;
        private bool lobbyMode;
        private FishingSocketClient client;
        private Fish_ArcadeGameController controller;
        private List<Message> pending = new List<Message>();
        private int betIndex;
        private int gunType = 1;
        private long shootId;

        protected int playerId { get; private set; }

        private void Start()
        {
            gameImpl = FindObjectOfType<GameImpl>();
            if (GameObject.FindWithTag("GameMetadata") != null)
            {
                lobbyMode = true;
                gameImpl.InitGame(this);
            }
            else
            {
                gameImpl.StandaloneInitGame(this);
                InitGame(gameImpl.url, gameImpl.port, ticket);
            }
        }

        private void OnDestroy()
        {
            CleanUp();
        }

        public void InitGame(string url, int port, string ticket)
        {
            Connect(url, port, ticket);
        }

        public void ReconnectToGame(string url, int port, string ticket)
        {
            Connect(url, port, ticket);
        }

        public void CleanUp()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        private void Connect(string url, int port, string ticket)
        {
            CleanUp();
            FishingSocketClient socket = new FishingSocketClient();
            client = socket;
            socket.Connected += () => Send(new { type = "join", ticket = ticket });
            socket.Received += line => Receive(JsonSerializer.Deserialize<Message>(line, jsonOptions));
            socket.Closed += error => Receive(new Message { type = error == GSConnectionErrorType.ConnectFailed ? "connectFailed" : "closed" });
            socket.Connect(url, port);
        }

        /// <summary>
        /// Messages that arrive before the controller registers wait for it.
        /// </summary>
        protected void Attach(Fish_ArcadeGameController controller)
        {
            this.controller = controller;
            foreach (Message m in pending.ToArray())
            {
                Handle(m);
            }
            pending.Clear();
        }

        private void Receive(Message m)
        {
            if (controller == null)
            {
                pending.Add(m);
            }
            else
            {
                Handle(m);
            }
        }

        private void Handle(Message m)
        {
            switch (m.type)
            {
                case "connected":
                    // A new seat starts at the server's first bet and gun.
                    playerId = m.playerId;
                    betIndex = 0;
                    gunType = 1;
                    controller.OnReceiveSystemConnected(m.playerId, m.username, m.credit, DateTime.Now.ToString("s"), 0, 0, 1, 0, 1, string.Empty);
                    break;
                case "joinReject":
                    CleanUp();
                    controller.OnReceiveJoinTableReject(m.message);
                    break;
                case "sitError":
                    controller.OnReceiveTableSitError(m.message);
                    break;
                case "kick":
                    CleanUp();
                    controller.OnRecieveTableKick();
                    break;
                case "sitIn":
                    controller.OnReceivePlayerSitIn(m.seat, m.seatNum);
                    break;
                case "leave":
                    controller.OnReceiveTablePlayerLeave(m.seatId, m.playerId, m.status);
                    break;
                case "round":
                    controller.OnGameRoundUpdate(m.fish, m.game);
                    break;
                case "roundInfo":
                    controller.UpdateRoundInfo(m.round);
                    break;
                case "credit":
                    if (m.playerId == playerId)
                    {
                        controller.OnPlayerCreditUpdate(m.credit);
                    }
                    break;
                case "closed":
                case "connectFailed":
                    client = null;
                    controller.OnConnectionClosed(m.type == "closed" ? GSConnectionErrorType.Closed : GSConnectionErrorType.ConnectFailed, GSGameState.Closed);
                    break;
            }
            Dispatch(m);
            // A dropped table asks the lobby for a new ticket; OnNewTicketArrived then reconnects.
            if (lobbyMode && m.type == "closed")
            {
                gameImpl.Disconnect();
            }
        }

        /// <summary>
        /// The game's own controller calls for a message (the controller types differ per game).
        /// </summary>
        protected abstract void Dispatch(Message m);

        private void Send(object message)
        {
            if (client != null)
            {
                client.Send(JsonSerializer.Serialize(message, jsonOptions));
            }
        }

        /// <summary>
        /// Steps through FishGameInfo.betLevels by changeValue and returns the new bet.
        /// </summary>
        public int ChangeBetAmount(int changeValue)
        {
            betIndex = Math.Clamp(betIndex + changeValue, 0, FishGameInfo.betLevels.Length - 1);
            Send(new { type = "bet", betAmount = FishGameInfo.betLevels[betIndex] });
            return FishGameInfo.betLevels[betIndex];
        }

        /// <summary>
        /// Null asks for the next of the four guns.
        /// </summary>
        public void UpdateGunType(GunTypeChanged gunChanged)
        {
            gunType = gunChanged != null ? gunChanged.gunType : gunType % 4 + 1;
            Send(new { type = "gunType", gun = new GunTypeChanged { playerId = playerId, gunType = gunType } });
        }

        public void UpdateGunMove(GunMove gunMove)
        {
            gunMove.playerId = playerId;
            Send(new { type = "gunMove", move = gunMove });
        }

        public void UpdateGunShoot(GunShoot gunShoot)
        {
            SendShoot(gunShoot, false);
        }

        protected long SendShoot(GunShoot gunShoot, bool slash)
        {
            gunShoot.playerId = playerId;
            if (gunShoot.shootId == 0)
            {
                gunShoot.shootId = ++shootId;
            }
            Send(new { type = "gunShoot", shoot = gunShoot, slash = slash });
            return gunShoot.shootId;
        }

        public void UpdateFishGetHit(int[] fishes, int weaponType, long shootId)
        {
            Send(new { type = "hit", fishes = fishes, weaponType = weaponType, shootId = shootId });
        }
    }
}
