using System.Globalization;

namespace Assets.Scripts.Tools.FileProcessing
{
    /// <summary>
    /// The build stamp of a saved world, "1.8_u": the version the world was saved with and the platform ("u" this
    /// client, "J" another one).
    /// </summary>
    public class VersionPlatform
    {
        public VersionPlatform(string version, string platform)
        {
            Set(version, platform);
        }

        public float Version { get; private set; }

        public string Platform { get; private set; }

        public void Set(string version, string platform)
        {
            Version = float.Parse(version, NumberStyles.Float, CultureInfo.InvariantCulture);
            Platform = platform;
        }
    }
}
