// Stand-in for UnityEngine: WWW (file:// reads and http:// downloads in the background).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Task<byte[]> _task;

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                _task = Http.GetByteArrayAsync(url);
            else
                try
                {
                    string path = Uri.UnescapeDataString(url.Substring(5)).TrimStart('/');
                    _task = Task.FromResult(File.ReadAllBytes(path.Length > 1 && path[1] == ':' ? path : "/" + path));
                }
                catch (Exception e)
                {
                    _task = Task.FromException<byte[]>(e);
                }
        }

        public string url { get; }
        public bool isDone => _task.IsCompleted;
        /// <summary>
        /// Only 0 or 1 here. Unity's progress rises through the fractions in between.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => _task.IsFaulted ? _task.Exception.GetBaseException().Message : _task.IsCanceled ? "Canceled" : null;
        public byte[] bytes => _task.IsCompletedSuccessfully ? _task.Result : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public Texture2D textureNonReadable => texture;

        public static string EscapeURL(string s, Encoding e) => HttpUtility.UrlEncode(s, e);
        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);

        /// <summary>
        /// Empty here. Unity's Dispose also stops a running download.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
