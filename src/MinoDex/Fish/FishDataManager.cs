/*
 * Incoming lines from the socket are parsed by Read into a Message. Receive queues each one until
 * a controller is attached, then Handle runs the shared controller calls, then the game's
 * Dispatch, and last, in lobby mode, the lobby's disconnect. Outgoing actions are JSON objects
 * whose "type" names the action; each goes out only while a socket is open. The player id, bet
 * step, gun type and shot counter are kept here, so the requests the player sends carry consistent
 * values between server replies.
 */
using System;
using System.Collections.Generic;
using GSLibrary.Common.Connection;
using GSLibrary.FishingSocket;
using SimpleJSON;
using UnityEngine;

namespace MinoDex.Fish
{
    /// <summary>
    /// The fish game's connection to its game server: joins the table with the lobby's ticket,
    /// turns the server's messages (one JSON object a line, see stubs/Servers/FishServer.cs) into
    /// the controller's calls and sends the player's actions. At start it hands itself to its scene's
    /// GameImpl (gameImpl, set in the inspector): through the lobby when a "GameMetadata" object is in
    /// the scene, else standalone with ticket.
    /// </summary>
    public abstract class FishDataManager : MonoBehaviour
    {
        /// <summary>
        /// One server message; only the fields of its type carry the server's values.
        /// </summary>
        public class Message
        {
            /// <summary>
            /// Picks the case in Handle and Dispatch; "closed" and "connectFailed" are also made
            /// locally from the socket's Closed event, not only sent by the server.
            /// </summary>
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

        // Standalone mode only: the ticket to join with (the lobby hands one over otherwise).
        public string ticket;

        // The GameImpl of this scene; one kept from an earlier table (DontDestroyOnLoad) is not this game's.
        public GameImpl gameImpl;
        /// <summary>
        /// True once Start found the lobby's metadata object; only then does a dropped table call
        /// gameImpl.Disconnect.
        /// </summary>
        private bool lobbyMode;
        /// <summary>
        /// The open socket, or null when none is open; Send drops anything written while it is
        /// null.
        /// </summary>
        private FishingSocketClient client;
        private Fish_ArcadeGameController controller;
        /// <summary>
        /// Messages received before Attach, replayed there in arrival order.
        /// </summary>
        private List<Message> pending = new List<Message>();
        /// <summary>
        /// Index into FishGameInfo.betLevels, reset to 0 at each "connected" and moved only by
        /// ChangeBetAmount, not by the server's "bet" echoes.
        /// </summary>
        private int betIndex;
        /// <summary>
        /// Runs 1 to 4; reset to 1 at "connected".
        /// </summary>
        private int gunType = 1;
        /// <summary>
        /// Counter for shot ids this client assigns; the first assigned id is 1.
        /// </summary>
        private long shootId;

        /// <summary>
        /// Set from the "connected" message; subclasses compare it with a message's player to tell
        /// the own seat from others.
        /// </summary>
        protected int playerId { get; private set; }

        /// <summary>
        /// Standalone mode connects at once with the inspector ticket and gameImpl's url and port,
        /// after StandaloneInitGame has run. In lobby mode no connection is made here; InitGame is
        /// left for the lobby side to call.
        /// </summary>
        private void Start()
        {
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

        /// <summary>
        /// Both entry points open a fresh connection; any socket already open is closed first by
        /// Connect.
        /// </summary>
        public void InitGame(string url, int port, string ticket)
        {
            Connect(url, port, ticket);
        }

        public void ReconnectToGame(string url, int port, string ticket)
        {
            Connect(url, port, ticket);
        }

        /// <summary>
        /// Closes and forgets the socket so later Sends are dropped; calling it with no socket does
        /// nothing.
        /// </summary>
        public void CleanUp()
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
        }

        /// <summary>
        /// The old socket is closed before the new one is stored, so only one client is ever held.
        /// </summary>
        private void Connect(string url, int port, string ticket)
        {
            CleanUp();
            FishingSocketClient socket = new FishingSocketClient();
            client = socket;
            // The join request is sent only after the socket reports it is connected, carrying the
            // ticket captured by this closure.
            socket.Connected += () =>
            {
                JSONObject join = NewMessage("join");
                join["ticket"] = ticket;
                Send(join);
            };
            // Each received line is one JSON object and is parsed and queued or handled as it
            // arrives.
            socket.Received += line => Receive(Read(JSON.Parse(line)));
            // A connect failure becomes "connectFailed"; every other close reason becomes
            // "closed", so Handle can tell the two apart.
            socket.Closed += error => Receive(new Message { type = error == GSConnectionErrorType.ConnectFailed ? "connectFailed" : "closed" });
            socket.Connect(url, port);
        }

        /// <summary>
        /// A server message as the game's types; a field that the message lacks reads as 0, empty or null.
        /// </summary>
        private static Message Read(JSONNode n)
        {
            // Nested objects are read even when the message lacks them, so every Message has
            // non-null game, round, move, shoot and gun objects and non-null lists. Dispatch can
            // read m.round.roundPhase without a null check.
            JSONNode game = n["game"], round = n["round"], move = n["move"], shoot = n["shoot"], gun = n["gun"];
            return new Message
            {
                type = n["type"],
                playerId = n["playerId"].AsInt,
                username = n["username"],
                credit = n["credit"].AsDouble,
                game = new Game { curGameTime = game["curGameTime"].AsDouble, maxGameTime = game["maxGameTime"].AsInt, mapId = game["mapId"].AsInt, roundId = game["roundId"].AsInt, statusSustainTime = game["statusSustainTime"].AsDouble },
                fish = ReadList(n["fish"], ReadGroup),
                seats = ReadList(n["seats"], ReadSeat),
                seat = ReadSeat(n["seat"]),
                seatNum = n["seatNum"].AsInt,
                seatId = n["seatId"].AsInt,
                status = n["status"].AsInt,
                message = n["message"],
                round = new RoundUpdate { roundNumber = round["roundNumber"].AsInt, roundPhase = round["roundPhase"].AsInt },
                betAmount = n["betAmount"].AsInt,
                move = new GunMove { playerId = move["playerId"].AsInt, angle = move["angle"] },
                shoot = new GunShoot { playerId = shoot["playerId"].AsInt, shootId = shoot["shootId"].AsLong, angle = shoot["angle"] },
                slash = n["slash"].AsBool,
                gun = new GunTypeChanged { playerId = gun["playerId"].AsInt, gunType = gun["gunType"].AsInt },
                weaponId = n["weaponId"].AsInt,
                deathInfo = ReadList(n["deathInfo"], ReadTarget).ToArray()
            };
        }

        /// <summary>
        /// Keeps the node's order; a node without items gives an empty list.
        /// </summary>
        private static List<T> ReadList<T>(JSONNode list, Func<JSONNode, T> read)
        {
            List<T> items = new List<T>();
            for (int i = 0; i < list.Count; i++)
            {
                items.Add(read(list[i]));
            }
            return items;
        }

        /// <summary>
        /// One group of fish: its path name, timing and the targets in it, each read by ReadTarget.
        /// </summary>
        private static TargetObject ReadGroup(JSONNode n)
        {
            return new TargetObject { pathId = n["pathId"], spawnTime = n["spawnTime"].AsDouble, sustainTime = n["sustainTime"].AsDouble, targetInfo = ReadList(n["targetInfo"], ReadTarget).ToArray() };
        }

        private static TargetObject.TargetInfo ReadTarget(JSONNode n)
        {
            return new TargetObject.TargetInfo { targetId = n["targetId"].AsInt, targetType = n["targetType"].AsInt, lifePoint = n["lifePoint"].AsInt, specialType = n["specialType"].AsInt, specialParam = n["specialParam"], payout = n["payout"].AsDouble };
        }

        private static SeatInfo ReadSeat(JSONNode n)
        {
            return new SeatInfo { seatId = n["seatId"].AsInt, playerId = n["playerId"].AsInt, username = n["username"], credit = n["credit"].AsDouble, betAmount = n["betAmount"].AsInt, gunType = n["gunType"].AsInt };
        }

        /// <summary>
        /// Messages that arrive before the controller registers wait for it.
        /// </summary>
        protected void Attach(Fish_ArcadeGameController controller)
        {
            // The controller is stored before the replay so Handle can call it. The snapshot is
            // walked, then the queue is cleared.
            this.controller = controller;
            foreach (Message m in pending.ToArray())
            {
                Handle(m);
            }
            pending.Clear();
        }

        /// <summary>
        /// Until Attach there is no controller to call, so the message waits.
        /// </summary>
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

        /// <summary>
        /// The shared cases run first, then the game's own Dispatch. For a lobby-mode "closed", the
        /// lobby disconnect comes after both.
        /// </summary>
        private void Handle(Message m)
        {
            switch (m.type)
            {
                case "connected":
                    // A new seat starts at the server's first bet and gun.
                    playerId = m.playerId;
                    betIndex = 0;
                    gunType = 1;
                    // The time passed is the device's local time in sortable "s" format, for
                    // example 2000-01-01T12:00:00.
                    controller.OnReceiveSystemConnected(m.playerId, m.username, m.credit, DateTime.Now.ToString("s"), 0, 0, 1, 0, 1, string.Empty);
                    break;
                case "joinReject":
                    // The socket is closed before the controller hears of the reject, so nothing
                    // more is sent to this table.
                    CleanUp();
                    controller.OnReceiveJoinTableReject(m.message);
                    break;
                case "sitError":
                    controller.OnReceiveTableSitError(m.message);
                    break;
                case "kick":
                    // As with a reject, the socket is closed before the controller is told.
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
                    // Only the own seat's credit reaches this controller call; other seats' credit
                    // is left to Dispatch.
                    if (m.playerId == playerId)
                    {
                        controller.OnPlayerCreditUpdate(m.credit);
                    }
                    break;
                case "closed":
                case "connectFailed":
                    // The socket has already closed, so it is only forgotten, not closed again.
                    client = null;
                    controller.OnConnectionClosed(m.type == "closed" ? GSConnectionErrorType.Closed : GSConnectionErrorType.ConnectFailed, GSGameState.Closed);
                    break;
            }
            // Runs for every message type, including ones this switch ignores, such as "init",
            // "batch" and "fishDeath".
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

        private static JSONObject NewMessage(string type)
        {
            JSONObject message = new JSONObject();
            message["type"] = type;
            return message;
        }

        /// <summary>
        /// Writes the node's JSON text as one message; with no open socket the message is lost
        /// without error.
        /// </summary>
        private void Send(JSONNode message)
        {
            if (client != null)
            {
                client.Send(message.ToString());
            }
        }

        /// <summary>
        /// Steps through FishGameInfo.betLevels by changeValue and returns the new bet.
        /// </summary>
        public int ChangeBetAmount(int changeValue)
        {
            // The step is clamped to the level table, so a large change stops at an end. With the
            // seven levels set by FishGameInfo.Init, index 5 plus 3 clamps to 6 and sends 100, and
            // index 0 minus 1 stays at 0 and sends 1. The returned bet is the requested one, sent
            // before the server confirms it.
            betIndex = Math.Clamp(betIndex + changeValue, 0, FishGameInfo.betLevels.Length - 1);
            JSONObject bet = NewMessage("bet");
            bet["betAmount"] = FishGameInfo.betLevels[betIndex];
            Send(bet);
            return FishGameInfo.betLevels[betIndex];
        }

        /// <summary>
        /// Null asks for the next of the four guns.
        /// </summary>
        public void UpdateGunType(GunTypeChanged gunChanged)
        {
            // Cycles 1→2→3→4→1, so from 4 the next gun is 1. A given GunTypeChanged sets the type
            // directly, and later null calls continue from it.
            gunType = gunChanged != null ? gunChanged.gunType : gunType % 4 + 1;
            JSONObject gun = new JSONObject();
            gun["playerId"] = playerId;
            gun["gunType"] = gunType;
            JSONObject message = NewMessage("gunType");
            message["gun"] = gun;
            Send(message);
        }

        public void UpdateGunMove(GunMove gunMove)
        {
            // Writes this player's id into the caller's object as well as into the message.
            gunMove.playerId = playerId;
            JSONObject move = new JSONObject();
            move["playerId"] = gunMove.playerId;
            move["angle"] = gunMove.angle;
            JSONObject message = NewMessage("gunMove");
            message["move"] = move;
            Send(message);
        }

        public void UpdateGunShoot(GunShoot gunShoot)
        {
            SendShoot(gunShoot, false);
        }

        protected long SendShoot(GunShoot gunShoot, bool slash)
        {
            gunShoot.playerId = playerId;
            // An id of 0 means a new shot and takes the next counter value. A non-zero id is sent
            // unchanged and does not advance the counter.
            if (gunShoot.shootId == 0)
            {
                gunShoot.shootId = ++shootId;
            }
            JSONObject shoot = new JSONObject();
            shoot["playerId"] = gunShoot.playerId;
            shoot["shootId"] = gunShoot.shootId;
            shoot["angle"] = gunShoot.angle;
            JSONObject message = NewMessage("gunShoot");
            message["shoot"] = shoot;
            message["slash"] = slash;
            Send(message);
            // The caller's GunShoot also now carries the player id and the shot id, which a later
            // hit report can reuse.
            return gunShoot.shootId;
        }

        /// <summary>
        /// The hit ids go out in the order given, with the shot id they belong to.
        /// </summary>
        public void UpdateFishGetHit(int[] fishes, int weaponType, long shootId)
        {
            JSONArray targets = new JSONArray();
            foreach (int fish in fishes)
            {
                targets.Add(fish);
            }
            JSONObject hit = NewMessage("hit");
            hit["fishes"] = targets;
            hit["weaponType"] = weaponType;
            hit["shootId"] = shootId;
            Send(hit);
        }
    }
}
