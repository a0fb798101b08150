/*
 * Builds a PNG by hand: a one-colour RGB image is laid out as raw scanlines, compressed with zlib,
 * and wrapped in IHDR, IDAT and IEND chunks, each with a big-endian length and a CRC. Instance
 * makes a host object on first use unless one has already woken.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// Writes the picture of the world shown in the saved worlds list: an image of the screen's
/// proportions (an eighth of its size) filled with the camera's background colour, as PNG.
/// </summary>
public class ScreenShotMaker : MonoBehaviour
{
    private static ScreenShotMaker _instance;

    public static ScreenShotMaker Instance
    {
        get { return _instance != null ? _instance : (_instance = new GameObject("ScreenShotMaker").AddComponent<ScreenShotMaker>()); }
    }

    private void Awake()
    {
        _instance = this;
    }

    public void TakeScreenShot(FileInfo file)
    {
        Camera camera = Camera.main;
        Color color = camera != null ? camera.backgroundColor : Color.black;
        // Max keeps each side at least 1 on tiny screens; 1920x1080 gives 240x135.
        int width = Math.Max(1, Screen.width / 8), height = Math.Max(1, Screen.height / 8);
        var rgb = new[] { color.r, color.g, color.b };
        // Each scanline is a filter byte followed by three bytes per pixel; width 240 makes rows
        // of 721 bytes.
        int row = width * 3 + 1;
        var pixels = new byte[row * height];
        // Column i % row 0 gets filter 0 (none); column c > 0 takes channel (c - 1) % 3, so
        // columns 1, 2, 3 are red, green, blue.
        for (int i = 0; i < pixels.Length; i++)
            pixels[i] = i % row == 0 ? (byte)0 : (byte)(Mathf.Clamp01(rgb[(i % row - 1) % 3]) * 255);
        var header = new byte[13];
        WriteInt(header, 0, width);
        WriteInt(header, 4, height);
        // Bit depth 8 and colour type 2 (truecolour); the zero bytes left select deflate, standard
        // filtering and no interlace.
        header[8] = 8;
        header[9] = 2;
        var zipped = new MemoryStream();
        // leaveOpen keeps zipped readable after disposing flushes the zlib stream.
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
            z.Write(pixels, 0, pixels.Length);
        if (!file.Directory.Exists)
            file.Directory.Create();
        using (var png = file.Create())
        {
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", zipped.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
        }
    }

    private static void WriteChunk(Stream stream, string type, byte[] data)
    {
        var chunk = new byte[data.Length + 12];
        WriteInt(chunk, 0, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
        data.CopyTo(chunk, 8);
        // CRC-32, bit by bit, over the type and data but not the length.
        uint crc = 0xFFFFFFFF;
        for (int i = 4; i < chunk.Length - 4; i++)
        {
            crc ^= chunk[i];
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
        }
        WriteInt(chunk, chunk.Length - 4, (int)~crc);
        stream.Write(chunk, 0, chunk.Length);
    }

    private static void WriteInt(byte[] buffer, int offset, int value)
    {
        // Big-endian, as PNG requires.
        for (int i = 0; i < 4; i++)
            buffer[offset + i] = (byte)(value >> (24 - 8 * i));
    }
}
