// Stand-in for the game server: the frame format of both ends (NetworkWorker.Write and Read) and the
// accept loop of its two listeners.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
    public static class Wire
    {
        public const int ClientTag = 2;
        public const int ServerTag = 1;

        // Serves each connection the listener accepts on a thread of its own, until the listener stops.
        public static void AcceptAll(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        // int32 tag, int32 payload size, payload = the event as ClientGameEvent.Write puts it.
        public static byte[] Frame(ClientGameEvent ev, int tag)
        {
            var stream = new MemoryStream();
            var writer = new BEBinaryWriter(stream);
            writer.Write(tag);
            writer.Write(0);
            int size = ev.Write(writer);
            stream.Position = 4;
            writer.Write(size);
            return stream.ToArray();
        }

        // The payload of the next frame; null when the stream ends.
        public static byte[] ReadPayload(Stream stream)
        {
            var header = ReadExactly(stream, 8);
            if (header == null)
                return null;
            int size = new BEBinaryReader(new MemoryStream(header, 4, 4)).ReadInt32();
            return size <= 0 ? new byte[0] : ReadExactly(stream, size);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return null;
            return buffer;
        }
    }
}
