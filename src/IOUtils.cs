using System.Text;

public static class IOUtils
{
    /// <summary>
    /// Reads exactly byteCount bytes through the reader (so a parser counts them) as UTF-8 text.
    /// </summary>
    public static string getString(BEBinaryReader reader, int byteCount)
    {
        if (byteCount <= 0)
        {
            return string.Empty;
        }

        var bytes = reader.ReadBytes(byteCount);
        return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Reads an int16 byte count, then the text.
    /// </summary>
    public static string getStr(BEBinaryReader reader)
    {
        return getString(reader, reader.ReadInt16());
    }
}
