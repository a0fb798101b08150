using System;

/// <summary>
/// A failed connection to the game server.
/// </summary>
public class TcpSocketException : Exception
{
    public TcpSocketException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
