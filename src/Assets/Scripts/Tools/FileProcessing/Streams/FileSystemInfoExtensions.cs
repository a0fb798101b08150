using System.IO;

namespace Assets.Scripts.Tools.FileProcessing.Streams
{
    public static class FileSystemInfoExtensions
    {
        /// <summary>
        /// The full path of a file or folder; a URL such as a "jar:file://" streaming assets path is returned as it
        /// was given.
        /// </summary>
        public static string GetFullName(this FileSystemInfo info)
        {
            var path = info.ToString();
            return path.Contains("://") ? path : info.FullName;
        }
    }
}
