/*
 * A base component that reads and writes region files; every instance shares the one saved game
 * set by Init. LoadFile reads a whole file into memory, SaveFile writes a stream back, and the
 * static helpers map chunk coordinates to a region file and its name.
 */
using System.IO;
using Assets.Scripts.Tools.FileProcessing;
using UnityEngine;

public class FileBase : MonoBehaviour
{
    private const int BufferSize = 4096;

    protected static SavedGame SavedGame { get; private set; }

    public enum FileType
    {
        Usual,
        StreamingAsset
    }

    public FileBase() {}

    public static void Init(SavedGame savedGame)
    {
        SavedGame = savedGame;
    }

    public virtual FileContents LoadFile(string filePath)
    {
        return new FileContents(File.Exists(filePath) ? File.ReadAllBytes(filePath) : null, Vector2i.Zero);
    }

    public virtual void SaveFile(string filePath, FileContents fileContents)
    {
        var fileInfo = new FileInfo(filePath);
        // File.OpenWrite does not truncate, so an existing file is deleted first so that no bytes
        // from a longer old file remain.
        if(fileInfo.Directory != null && !fileInfo.Directory.Exists)
        {
            fileInfo.Directory.Create();
        }
        else if(fileInfo.Exists)
        {
            fileInfo.Delete();
        }
        using(var file = File.OpenWrite(filePath))
        {
            // Writes 4096-byte blocks from the stream's buffer and shortens the last one, so 10000
            // bytes go out as 4096, 4096 and 1808.
            int position = 0;
            long toWrite = BufferSize > fileContents.Contents.Length ? fileContents.Contents.Length : BufferSize;
            while(position < fileContents.Contents.Length)
            {
                if(position + toWrite > fileContents.Contents.Length)
                {
                    toWrite = fileContents.Contents.Length - position;
                }
                file.Write(fileContents.Contents.GetBuffer(), position, (int)toWrite);
                position += BufferSize;
            }
        }
    }

    public static Vector2i GetFileCoords(Vector2i coords)
    {
        // An arithmetic shift by 5 floors the division by 32, so chunk X 70 maps to region 2 and X
        // -1 maps to -1.
        return new Vector2i(coords.X >> 5, coords.Z >> 5);
    }

    public static string GetFileName(Vector2i fileCoords)
    {
        return string.Format("/r.{0}.{1}.mcr", fileCoords.X, fileCoords.Z);
    }
}
