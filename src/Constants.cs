/// <summary>
/// Fixed names: the world store of the game server and the save folders.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Multipart POST of a compressed world with its room's upload token.
    /// </summary>
    public const string WorldUploadURL = "http://game-server.example:12531/upload";

    /// <summary>
    /// GET of a room's world: this URL + "{roomId}/" + CompressedWorldName.
    /// </summary>
    public const string WorldDownloadURL = "http://game-server.example:12531/worlds/";

    public const string CompressedWorldName = "world.tar.gz";

    /// <summary>
    /// Folder of a saved world: {0} the persistent data path, {1} the world name.
    /// </summary>
    public const string SavePathMap = "{0}/Saved/Creative/{1}";
}
