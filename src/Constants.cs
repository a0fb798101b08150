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

    /// <summary>
    /// The folder under the persistent data path that holds the SavePathMap folders.
    /// </summary>
    public const string SaveSubDirName = "Saved/Creative";

    /// <summary>
    /// Screenshot of a saved world, inside its folder: {0} the persistent data path, {1} the world name.
    /// </summary>
    public const string ScreenShotSavePathMap = SavePathMap + "/screenshot.png";

    /// <summary>
    /// Where a screenshot is taken before the world is saved: {0} the persistent data path.
    /// </summary>
    public const string ScreenShotSaveTempPathMap = "{0}/screenshot.tmp.png";
}
