// Stand-in for the game server: one client connection and the player logged in on it.
using System;
using System.IO;
using System.Net.Sockets;

namespace GameServer
{
    public class Session
    {
        private readonly TcpClient _client;

        public Session(TcpClient client)
        {
            _client = client;
            Stream = client.GetStream();
        }

        public Stream Stream { get; private set; }
        public PlayerInfo Player;
        public Login Login;
        public Room Room;
        public bool InGame;
        public DateTime LastReport = DateTime.MinValue;

        // Who owns and votes for rooms: the device, else the name.
        public string Key
        {
            get { return Login.deviceId ?? Player.Name; }
        }

        public string ClientVersion
        {
            get { return Login.clientVersion; }
        }

        public void Send(ClientGameEvent ev)
        {
            var frame = Wire.Frame(ev, Wire.ServerTag);
            lock (this)
            {
                try
                {
                    Stream.Write(frame, 0, frame.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        public void Close()
        {
            _client.Close();
        }
    }
}
