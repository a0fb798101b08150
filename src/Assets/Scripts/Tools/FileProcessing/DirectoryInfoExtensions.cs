using System;
using System.IO;
using System.Linq;

namespace Assets.Scripts.Tools.FileProcessing
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Copies the files whose names end with one of nameEndings, with their subfolders, into destination,
        /// overwriting files of the same name.
        /// </summary>
        public static void CopyTo(this DirectoryInfo source, DirectoryInfo destination, string[] nameEndings)
        {
            destination.Create();
            foreach (var file in source.GetFiles())
            {
                if (nameEndings.Any(ending => file.Name.EndsWith(ending, StringComparison.OrdinalIgnoreCase)))
                    file.CopyTo(Path.Combine(destination.FullName, file.Name), true);
            }
            foreach (var directory in source.GetDirectories())
                directory.CopyTo(new DirectoryInfo(Path.Combine(destination.FullName, directory.Name)), nameEndings);
        }
    }
}
