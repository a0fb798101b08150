/*
 * Holds a file's bytes as an in-memory stream, together with the coordinates of the file they came
 * from.
 */
using System.IO;

namespace Assets.Scripts.Tools.FileProcessing
{
    public class FileContents
    {
        public Vector2i Coordinates { get; private set; }
        public MemoryStream Contents { get; protected set; }

        public FileContents(byte[] contents, Vector2i fileCoords)
        {
            Coordinates = fileCoords;
            // A null array leaves Contents null, which is how LoadFile signals a missing file.
            if(contents != null)
            {
                Contents = new MemoryStream(contents);
            }
        }

        public FileContents(){}

        public void SetContents(MemoryStream stream)
        {
            Contents = stream;
        }
    }
}
