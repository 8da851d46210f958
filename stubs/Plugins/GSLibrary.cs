// Stand-in for GSLibrary, the maker's game library (not served): the arcade controller's callbacks, the connection enums
// and a small fishing-socket client (TCP, one JSON message a line) for the fish games' data manager.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GSLibrary.Common.Connection;
using StandIn;
using UnityEngine;

namespace GSLibrary.Common.Connection
{
    public enum GSConnectionErrorType
    {
        ConnectFailed,
        Closed
    }

    public enum GSGameState
    {
        Disconnected,
        Connecting,
        Connected,
        Closed
    }
}

namespace GSLibrary.Arcade.SlotBase
{
    // What a game's controller is told by its connection to the game server.
    public abstract class ArcadeGameController : MonoBehaviour
    {
        public abstract void OnReceiveSystemConnected(long id, string username, double credit, string dateTime, int avatarId, int baseCurrType, double baseCurrRate, int playerCurrType, double playerCurrRate, string countryCode);
        public abstract void OnConnectionClosed(GSConnectionErrorType type, GSGameState gameState);
        public abstract void OnPlayerCreditUpdate(double credit);
        public abstract void OnReceiveTablePlayerLeave(int seatId, int playerId, int status);
        public abstract void OnUpdateServerRespondTime(double range);
        public abstract void OnReceiveSystemMaintenance(int type, string message, string fromDate, string toDate);
        public abstract void OnReceiveJoinTableReject(string errorMsg);
        public abstract void OnReceiveTableSitError(string message);
        public abstract void OnRecieveTableKick();
    }
}

namespace GSLibrary.FishingSocket
{
    // One connection: Connect, then Send lines; Connected, Received and Closed are raised on the main thread (through
    // Engine.Post). The host goes through StubHosts.Map; nothing but this machine is dialled. After Close no event comes.
    public class FishingSocketClient
    {
        private volatile TcpClient tcp;
        private StreamWriter writer;
        private volatile bool closed;

        public GSGameState State { get; private set; }
        public event Action Connected;
        public event Action<string> Received;
        public event Action<GSConnectionErrorType> Closed;

        public void Connect(string host, int port)
        {
            (string host, int port) target = StubHosts.Map(host, port);
            State = GSGameState.Connecting;
            if (target.host != "127.0.0.1" && target.host != "localhost")
            {
                Debug.LogError("FishingSocket: " + host + " is not mapped to this machine by STUB_HOSTS");
                Deliver(() => Lost(GSConnectionErrorType.ConnectFailed));
                return;
            }
            new Thread(() => Run(target.host, target.port)) { IsBackground = true }.Start();
        }

        private void Run(string host, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
            }
            catch (SocketException)
            {
                Deliver(() => Lost(GSConnectionErrorType.ConnectFailed));
                return;
            }
            tcp = client;
            if (closed)
            {
                client.Close();
                return;
            }
            writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            Deliver(() =>
            {
                State = GSGameState.Connected;
                Connected?.Invoke();
            });
            try
            {
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string message = line;
                    Deliver(() => Received?.Invoke(message));
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            Deliver(() => Lost(GSConnectionErrorType.Closed));
        }

        private void Deliver(Action action)
        {
            Engine.Post(() =>
            {
                if (!closed)
                {
                    action();
                }
            });
        }

        private void Lost(GSConnectionErrorType error)
        {
            Close();
            Closed?.Invoke(error);
        }

        public void Send(string message)
        {
            if (closed || State != GSGameState.Connected)
            {
                return;
            }
            try
            {
                writer.WriteLine(message);
            }
            catch (IOException)
            {
            }
        }

        public void Close()
        {
            closed = true;
            State = GSGameState.Closed;
            if (tcp != null)
            {
                tcp.Close();
            }
        }
    }
}
