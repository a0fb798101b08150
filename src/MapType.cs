/// <summary>
/// Where a world comes from: generated flat, generated with noise, or loaded from disk.
/// </summary>
public enum MapType
{
    Flat,
    Random,
    Saved
}
