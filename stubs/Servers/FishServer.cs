// Plain stand-in for the maker's fish game server: one table on 127.0.0.1 over TCP, one JSON object a line.
// The client is src/MinoDex/Fish/FishDataManager.cs (through GSLibrary.FishingSocket). Every message has "type".
//
// client -> server
//   join      {ticket}                         first message; a ticket that no login id has gets joinReject
//   bet       {betAmount}                      -> bet to all
//   gunType   {gun:{gunType}}                  -> gunType to all
//   gunMove   {move:{angle}}                   -> gunMove to the others
//   gunShoot  {shoot:{shootId, angle}, slash}  costs the bet -> gunShoot to all, then credit to all
//   hit       {fishes:[targetId], weaponType, shootId}  during play each live fish on screen dies with KillChance,
//                                              or surely when weaponType is a special weapon (201-203)
// server -> client
//   connected {playerId, username, credit}     username: the ticket's login id; credit: the id's last credit
//   joinReject {message}                       bad ticket; the connection is then closed
//   sitError  {message}                        the ticket already sits at the table
//   sitFail   {status}                         2: table full (1, any other failure, only through Send)
//   kick      {}                               Kick(playerId); the connection is then closed
//   init      {playerId, game, fish, seats}    the table as the joiner finds it
//   sitIn     {seat, seatNum}                  a player sat down; seatNum is the receiver's own seat
//   leave     {seatId, playerId, status}
//   round     {game, fish}                     a new game (map); round 1 is a parade of fish without shooting
//   roundInfo {round:{roundNumber, roundPhase}}  1/1 new game (pool cleaned), 2/1 play (shooting), 2/2 time is up
//   batch     {game, fish}                     the next fish groups during play
//   credit    {playerId, credit}
//   bet       {playerId, betAmount}
//   gunType   {gun:{playerId, gunType}}        gunType 1-4 (the gun's level)
//   gunMove   {move:{playerId, angle}}
//   gunShoot  {shoot:{playerId, shootId, angle}, slash}
//   fishDeath {playerId, weaponId, credit, deathInfo:[target with payout]}
// game   = {curGameTime, maxGameTime, mapId (0-2), roundId (-1 between games), statusSustainTime (s left in the phase)}
// fish   = [{pathId ("R_1".."R_8", see RouteCollection), spawnTime, sustainTime, targetInfo:[target]}], game seconds
// target = {targetId, targetType, lifePoint, specialType, specialParam, payout}; targetType is drawn from TargetTypes:
//          1-5 small and 16-20 big fish pay bet x 2 x type, 201 drill, 202 laser and 203 bomb pay nothing but give
//          their weapon; specialType 10 (a share StunChance of the fish) is a stun fish, else 0; a bomb's specialParam
//          is [0, 0, 3], the third its blast radius in game units
// seat   = {seatId (1..Seats), playerId, username, credit, betAmount, gunType}
// A login id's credit is kept while the server runs: a rejoin (a new ticket) sits with it, a first join with StartCredit.
//
// A game, in seconds (the settings below; set them before the first join, which starts the table):
// 0 roundInfo 1/1 and round with parade groups that are gone by SwitchTime; SwitchTime roundInfo 2/1 and a batch,
// then a batch every BatchTime; GameTime roundInfo 2/2; GameTime + PauseTime the next game. A joiner gets connected,
// init and sitIn, and during play roundInfo 2/1 and a batch with the groups in play (init then carries no fish).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace StubServers
{
    public sealed class FishServer : IDisposable
    {
        private sealed class Player
        {
            public TcpClient Tcp;
            public StreamWriter Writer;
            public string Ticket;
            public string LoginId;
            public int Id;
            public int Seat;
            public double Credit;
            public int Bet = 1;
            public int GunType = 1;
        }

        private sealed class Target
        {
            public int Id;
            public int Type;
            public int Special;
            public bool Alive = true;
        }

        private sealed class Group
        {
            public string PathId;
            public double Spawn;
            public double Sustain;
            public List<Target> Targets = new List<Target>();
        }

        private readonly object gate = new object();
        private readonly List<Player> players = new List<Player>();
        private readonly List<Group> groups = new List<Group>();
        private readonly Dictionary<string, double> credits = new Dictionary<string, double>();
        private readonly Random random = new Random(7);
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private TcpListener listener;
        private Func<string, string> ticketPlayer;
        private volatile bool running = true;
        private int nextPlayerId;
        private int nextTargetId;
        private int roundId;
        private int phase;   // 0 no game yet, 1 parade, 2 play, 3 pause
        private double gameStart;
        private double nextBatch;

        public int Port { get; private set; }
        public int GameTime { get; set; } = 300;
        public double SwitchTime { get; set; } = 10;
        public double BatchTime { get; set; } = 30;
        public double GroupTime { get; set; } = 20;
        public double PauseTime { get; set; } = 5;
        public int GroupsPerBatch { get; set; } = 4;
        public int Seats { get; set; } = 4;
        public double StartCredit { get; set; } = 1000;
        public double KillChance { get; set; } = 0.3;
        public int[] TargetTypes { get; set; } = { 1, 2, 3, 4, 5, 1, 2, 3, 4, 5, 16, 17, 18, 19, 20, 201, 202, 203 };
        public double StunChance { get; set; } = 0.05;

        // ticketPlayer gives the login id a ticket was issued to, or null.
        public static FishServer Start(int port, Func<string, string> ticketPlayer)
        {
            var server = new FishServer { ticketPlayer = ticketPlayer };
            server.listener = new TcpListener(IPAddress.Loopback, port);
            server.listener.Start();
            server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
            new Thread(server.Accept) { IsBackground = true }.Start();
            new Thread(server.Tick) { IsBackground = true }.Start();
            return server;
        }

        public int[] PlayerIds
        {
            get { lock (gate) { return players.Select(p => p.Id).ToArray(); } }
        }

        // Sends kick to the player, takes it from the table and ends its connection.
        public void Kick(int playerId)
        {
            lock (gate)
            {
                foreach (Player p in players.Where(p => p.Id == playerId).ToArray())
                {
                    Send(p, new { type = "kick" });
                    Hangup(p);
                    players.Remove(p);
                    Broadcast(new { type = "leave", seatId = p.Seat, playerId = p.Id, status = 0 });
                }
            }
        }

        // Ends the player's connection with no message, as a lost network would.
        public void Drop(int playerId)
        {
            lock (gate)
            {
                foreach (Player p in players.Where(p => p.Id == playerId))
                {
                    Hangup(p);
                }
            }
        }

        // Sends one raw JSON line to a player (any message above, e.g. {"type":"sitFail","status":1}).
        public void Send(int playerId, string json)
        {
            lock (gate)
            {
                foreach (Player p in players.Where(p => p.Id == playerId))
                {
                    Write(p, json);
                }
            }
        }

        public void Dispose()
        {
            running = false;
            listener.Stop();
            lock (gate)
            {
                foreach (Player p in players)
                {
                    p.Tcp.Close();
                }
            }
        }

        private void Accept()
        {
            while (running)
            {
                TcpClient tcp;
                try
                {
                    tcp = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient tcp)
        {
            var player = new Player { Tcp = tcp, Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
            try
            {
                var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JsonNode message;
                    try
                    {
                        message = JsonNode.Parse(line);
                    }
                    catch (JsonException)
                    {
                        continue;
                    }
                    lock (gate)
                    {
                        Handle(player, message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            lock (gate)
            {
                if (players.Remove(player))
                {
                    Broadcast(new { type = "leave", seatId = player.Seat, playerId = player.Id, status = 0 });
                }
            }
            tcp.Close();
        }

        private void Tick()
        {
            while (running)
            {
                lock (gate)
                {
                    Advance();
                }
                Thread.Sleep(20);
            }
        }

        private double Now()
        {
            return clock.Elapsed.TotalSeconds - gameStart;
        }

        private void Advance()
        {
            double t = Now();
            if (phase == 1 && t >= SwitchTime)
            {
                phase = 2;
                nextBatch = SwitchTime;
                Broadcast(RoundInfo(2, 1));
            }
            if (phase == 2 && t >= nextBatch && nextBatch < GameTime)
            {
                List<Group> batch = NewGroups(nextBatch, BatchTime, GroupsPerBatch, GroupTime);
                nextBatch += BatchTime;
                Broadcast(new { type = "batch", game = GameJson(t), fish = FishJson(batch, t) });
            }
            if (phase == 2 && t >= GameTime)
            {
                phase = 3;
                Broadcast(RoundInfo(2, 2));
            }
            if (phase == 3 && t >= GameTime + PauseTime)
            {
                NewGame();
            }
        }

        private void NewGame()
        {
            roundId++;
            phase = 1;
            gameStart = clock.Elapsed.TotalSeconds;
            groups.Clear();
            List<Group> parade = NewGroups(0, SwitchTime / 2, 3, SwitchTime / 2);
            Broadcast(RoundInfo(1, 1));
            Broadcast(new { type = "round", game = GameJson(0), fish = FishJson(parade, 0) });
        }

        private List<Group> NewGroups(double from, double span, int count, double sustain)
        {
            var made = new List<Group>();
            for (int i = 0; i < count; i++)
            {
                var group = new Group { PathId = "R_" + random.Next(1, 9), Spawn = from + span * i / count, Sustain = sustain };
                for (int n = random.Next(1, 4); n > 0; n--)
                {
                    group.Targets.Add(new Target { Id = ++nextTargetId, Type = TargetTypes[random.Next(TargetTypes.Length)], Special = random.NextDouble() < StunChance ? 10 : 0 });
                }
                made.Add(group);
            }
            groups.AddRange(made);
            return made;
        }

        private void Handle(Player p, JsonNode m)
        {
            string type = (string)m["type"];
            if (type == "join")
            {
                if (p.Id == 0)
                {
                    Join(p, (string)m["ticket"]);
                }
                return;
            }
            if (!players.Contains(p))
            {
                return;
            }
            switch (type)
            {
                case "bet":
                    p.Bet = Math.Max(1, (int)Num(m["betAmount"]));
                    Broadcast(new { type = "bet", playerId = p.Id, betAmount = p.Bet });
                    break;
                case "gunType":
                    p.GunType = (int)Num(m["gun"]?["gunType"]);
                    Broadcast(new { type = "gunType", gun = new { playerId = p.Id, gunType = p.GunType } });
                    break;
                case "gunMove":
                    var moved = new { type = "gunMove", move = new { playerId = p.Id, angle = Num(m["move"]?["angle"]) } };
                    foreach (Player other in players.Where(o => o != p))
                    {
                        Send(other, moved);
                    }
                    break;
                case "gunShoot":
                    if (p.Credit >= p.Bet)
                    {
                        p.Credit -= p.Bet;
                        credits[p.LoginId] = p.Credit;
                        var shoot = new { playerId = p.Id, shootId = (long)Num(m["shoot"]?["shootId"]), angle = Num(m["shoot"]?["angle"]) };
                        Broadcast(new { type = "gunShoot", shoot = shoot, slash = m["slash"] != null && (bool)m["slash"] });
                    }
                    Broadcast(new { type = "credit", playerId = p.Id, credit = p.Credit });
                    break;
                case "hit":
                    Hit(p, m);
                    break;
            }
        }

        private void Join(Player p, string ticket)
        {
            string loginId = ticketPlayer(ticket);
            if (loginId == null)
            {
                Send(p, new { type = "joinReject", message = "Invalid game ticket" });
                Hangup(p);
                return;
            }
            if (players.Any(o => o.Ticket == ticket))
            {
                Send(p, new { type = "sitError", message = "This ticket already sits at the table" });
                return;
            }
            if (players.Count >= Seats)
            {
                Send(p, new { type = "sitFail", status = 2 });
                return;
            }
            if (phase == 0)
            {
                NewGame();
            }
            p.Id = ++nextPlayerId;
            p.Ticket = ticket;
            p.LoginId = loginId;
            p.Credit = credits.TryGetValue(loginId, out double kept) ? kept : StartCredit;
            credits[loginId] = p.Credit;
            p.Seat = Enumerable.Range(1, Seats).First(s => players.All(o => o.Seat != s));
            players.Add(p);
            double t = Now();
            Send(p, new { type = "connected", playerId = p.Id, username = p.LoginId, credit = p.Credit });
            Send(p, new { type = "init", playerId = p.Id, game = GameJson(t), fish = FishJson(phase == 1 ? groups : new List<Group>(), t), seats = players.Select(SeatJson) });
            foreach (Player other in players)
            {
                Send(other, new { type = "sitIn", seat = SeatJson(p), seatNum = other.Seat });
            }
            if (phase == 2)
            {
                Send(p, RoundInfo(2, 1));
                Send(p, new { type = "batch", game = GameJson(t), fish = FishJson(groups, t) });
            }
        }

        // Each live fish on screen that was hit dies with KillChance (a special weapon's hit kills) and pays its payout.
        private void Hit(Player p, JsonNode m)
        {
            double t = Now();
            double chance = Num(m["weaponType"]) > 200 ? 1 : KillChance;
            var dead = new List<object>();
            foreach (JsonNode id in m["fishes"]?.AsArray() ?? new JsonArray())
            {
                foreach (Group g in groups.Where(g => phase == 2 && g.Spawn <= t && t <= g.Spawn + g.Sustain))
                {
                    foreach (Target target in g.Targets.Where(x => x.Alive && x.Id == (int)Num(id)))
                    {
                        if (random.NextDouble() < chance)
                        {
                            target.Alive = false;
                            double payout = target.Type > 200 ? 0 : p.Bet * 2 * target.Type;
                            p.Credit += payout;
                            dead.Add(TargetJson(target, payout));
                        }
                    }
                }
            }
            if (dead.Count > 0)
            {
                credits[p.LoginId] = p.Credit;
                Broadcast(new { type = "fishDeath", playerId = p.Id, weaponId = (int)Num(m["weaponType"]), credit = p.Credit, deathInfo = dead });
            }
        }

        private static double Num(JsonNode n)
        {
            return n == null ? 0 : n.GetValue<double>();
        }

        private static object RoundInfo(int number, int roundPhase)
        {
            return new { type = "roundInfo", round = new { roundNumber = number, roundPhase = roundPhase } };
        }

        private object GameJson(double t)
        {
            double end = phase == 1 ? SwitchTime : phase == 2 ? GameTime : GameTime + PauseTime;
            return new { curGameTime = t, maxGameTime = GameTime, mapId = (roundId - 1) % 3, roundId = phase == 3 ? -1 : roundId, statusSustainTime = Math.Max(0, end - t) };
        }

        // The groups not yet over, with their live fish.
        private static object FishJson(List<Group> list, double t)
        {
            return list.Where(g => g.Spawn + g.Sustain > t && g.Targets.Any(x => x.Alive))
                .Select(g => new { pathId = g.PathId, spawnTime = g.Spawn, sustainTime = g.Sustain, targetInfo = g.Targets.Where(x => x.Alive).Select(x => TargetJson(x, 0)) })
                .ToList();
        }

        private static object TargetJson(Target target, double payout)
        {
            int[] param = target.Type == 203 ? new[] { 0, 0, 3 } : null;
            return new { targetId = target.Id, targetType = target.Type, lifePoint = target.Alive ? 1 : 0, specialType = target.Special, specialParam = param, payout = payout };
        }

        private static object SeatJson(Player p)
        {
            return new { seatId = p.Seat, playerId = p.Id, username = p.LoginId, credit = p.Credit, betAmount = p.Bet, gunType = p.GunType };
        }

        private void Broadcast(object message)
        {
            foreach (Player p in players)
            {
                Send(p, message);
            }
        }

        private static void Send(Player p, object message)
        {
            Write(p, JsonSerializer.Serialize(message));
        }

        // Ends the sending side after what was written, so the line before it still arrives.
        private static void Hangup(Player p)
        {
            try
            {
                p.Tcp.Client.Shutdown(SocketShutdown.Send);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
            }
        }

        private static void Write(Player p, string line)
        {
            try
            {
                p.Writer.WriteLine(line);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }
    }
}
