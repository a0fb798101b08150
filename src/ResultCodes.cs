/// <summary>
/// Result codes the server puts in the event header; negative means an error.
/// </summary>
public static class ResultCodes
{
    public const sbyte OK = 0;
    public const sbyte UPDATE_AVAILABLE = -1;
    public const sbyte CRITICAL_UPDATE_AVAILABLE = -2;
    public const sbyte ERROR_BLACK_LIST_IN_IP = -3;
    public const sbyte ERROR_BLACK_LIST_IN_DEVID = -4;
    public const sbyte ERROR_BAD_WORD = -5;
    public const sbyte ERROR_BAD_LOGIN_NAME = -6;
    public const sbyte ERROR_BLACK_LIST_IN_NAME = -7;
    public const sbyte ERROR_NULL_PLAYER_NAME = -8;
}
