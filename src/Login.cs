/// <summary>
/// A packet which holds the basic authentications credentials of a user.
/// </summary>
public class Login
{
    public string playerName;
    public short skin;
    public string clientVersion;
    /// <summary>
    /// These device fields stay null for version 2.0 senders; the three below also stay null up to
    /// version 2.1.
    /// </summary>
    public string deviceId;
    public string deviceName;
    public string osVersion;
    public string androidApiLevel;
}
