using UnityEngine;

/// <summary>
/// Directions from the player's angles, as sent to the other players of a room.
/// </summary>
public static class Angles
{
    /// <summary>
    /// The horizontal look direction for a rotation about the vertical axis in degrees: 0 looks
    /// along +z, 90 along +x.
    /// </summary>
    public static Vector3 GetAt(float rotX)
    {
        float angle = rotX * Mathf.Deg2Rad;
        return new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle));
    }
}
