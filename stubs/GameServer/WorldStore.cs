// Stand-in for the game server: the world store over HTTP on 127.0.0.1 (paths and port from the
// game's Constants): multipart upload with a room's upload token, download by room id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Serves HTTP on the loopback address, handling each accepted connection on its own thread
    /// through Wire.AcceptAll. For each request it reads the head byte by byte, answers an Expect
    /// of 100-continue, reads a chunked or Content-Length body, and then routes on the method and
    /// path. A POST to the upload path pulls the uploadToken and file parts from the multipart body
    /// and passes the token to Server.Uploaded. The file is stored under a folder named by the
    /// returned room's id, and a missing part or a null room gives 403. A GET under the download
    /// path accepts only an integer id followed by the compressed world name and returns that file
    /// as gzip, else 404. An IO, format or index error drops the connection without a response.
    /// </summary>
    public class WorldStore
    {
        private readonly Server _server;
        private readonly TcpListener _listener;
        private readonly string _folder;

        public WorldStore(Server server, int port, string folder)
        {
            _server = server;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _folder = folder;
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            Directory.CreateDirectory(_folder);
            _listener.Start();
            Wire.AcceptAll(_listener, Serve);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    var head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var request = head[0].Split(' ');
                    var headers = head.Skip(1).Where(h => h.Contains(':')).ToDictionary(h => h.Substring(0, h.IndexOf(':')).Trim().ToLowerInvariant(), h => h.Substring(h.IndexOf(':') + 1).Trim());
                    string value;
                    if (headers.TryGetValue("expect", out value) && value.ToLowerInvariant() == "100-continue")
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    var body = ReadBody(stream, headers);
                    var path = Uri.UnescapeDataString(request[1].Split('?')[0]);
                    if (request[0] == "POST" && path == new Uri(Constants.WorldUploadURL).AbsolutePath)
                        Upload(stream, headers, body);
                    else if (request[0] == "GET" && path.StartsWith(new Uri(Constants.WorldDownloadURL).AbsolutePath))
                        Download(stream, path.Substring(new Uri(Constants.WorldDownloadURL).AbsolutePath.Length));
                    else
                        Respond(stream, 404, "Not Found", null);
                }
                catch (Exception e) when (e is IOException || e is FormatException || e is IndexOutOfRangeException)
                {
                }
            }
        }

        private void Upload(Stream stream, Dictionary<string, string> headers, byte[] body)
        {
            string type;
            headers.TryGetValue("content-type", out type);
            var boundary = Regex.Match(type ?? string.Empty, "boundary=\"?([^\";]+)").Groups[1].Value;
            string token = null;
            byte[] file = null;
            foreach (var part in Parts(body, boundary))
            {
                var name = Regex.Match(part.Key, "(?:^|[;\\s])name=\"?([^\";\\r\\n]*)").Groups[1].Value;
                if (name == "uploadToken")
                    token = Encoding.UTF8.GetString(part.Value);
                else if (name == "file")
                    file = part.Value;
            }
            var room = token == null || file == null ? null : _server.Uploaded(token);
            if (room == null)
            {
                Respond(stream, 403, "Forbidden", "unknown upload token");
                return;
            }
            var path = Path.Combine(_folder, room.Id.ToString(), Constants.CompressedWorldName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, file);
            Respond(stream, 200, "OK", "uploaded " + file.Length);
        }

        private void Download(Stream stream, string name)
        {
            var parts = name.Split('/');
            int id;
            var path = parts.Length == 2 && int.TryParse(parts[0], out id) && parts[1] == Constants.CompressedWorldName
                ? Path.Combine(_folder, id.ToString(), parts[1]) : null;
            if (path == null || !File.Exists(path))
            {
                Respond(stream, 404, "Not Found", null);
                return;
            }
            var data = File.ReadAllBytes(path);
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/gzip\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n"));
            Write(stream, data);
        }

        // Parts of a multipart body: headers, then content up to the CRLF before the next boundary.
        private static IEnumerable<KeyValuePair<string, byte[]>> Parts(byte[] body, string boundary)
        {
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            for (int at = IndexOf(body, delimiter, 0), next; at >= 0; at = next)
            {
                int start = at + delimiter.Length + 2;
                next = IndexOf(body, delimiter, start);
                int content = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (next < 0 || content < 0 || content > next)
                    yield break;
                var value = new byte[Math.Max(0, next - 2 - (content + 4))];
                Array.Copy(body, content + 4, value, 0, value.Length);
                yield return new KeyValuePair<string, byte[]>(Encoding.UTF8.GetString(body, start, content - start), value);
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }

        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("connection closed");
                head.Append((char)b);
            }
            return head.ToString();
        }

        private static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            var body = new MemoryStream();
            if (headers.TryGetValue("transfer-encoding", out value) && value.ToLowerInvariant().Contains("chunked"))
            {
                for (int size; (size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0; ReadLine(stream))
                    Copy(stream, body, size);
                ReadLine(stream);
            }
            else if (headers.TryGetValue("content-length", out value))
                Copy(stream, body, long.Parse(value));
            return body.ToArray();
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b; (b = stream.ReadByte()) != '\n'; line.Append((char)b))
                if (b < 0)
                    throw new IOException("connection closed");
            return line.ToString().TrimEnd('\r');
        }

        private static void Copy(Stream from, Stream to, long count)
        {
            var buffer = new byte[8192];
            for (int n; count > 0; count -= n)
            {
                if ((n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) <= 0)
                    throw new IOException("connection closed");
                to.Write(buffer, 0, n);
            }
        }

        private static void Respond(Stream stream, int code, string reason, string text)
        {
            var body = Encoding.UTF8.GetBytes(text ?? reason);
            Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + reason + "\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
            Write(stream, body);
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }
    }
}
