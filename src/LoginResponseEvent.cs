/*
 * Parses the login reply. On success it reads the login id and the player name. On error it reads
 * the ban duration, a reason id and custom text, then builds a localized message from the error
 * code.
 */
using System;
using Assets.Scripts.Enums;

public class LoginResponseEvent : ClientGameEvent
{
	public LoginResponseEvent()
	{
		EventType = global::EventType.LOGIN_RESPONSE;
	}

	public int LoginId { get; private set; }

	public string Message { get; private set; }

	public string PlayerName { get; private set; }

	/// <summary>
	/// Maps reason ids 1 to 4 to localized ban texts. Any other id gives an empty string.
	/// </summary>
	private string GetReasonMessage(byte reason)
	{
		switch (reason)
		{
			case 1:
				return LangResources.BanMessages.BadWords;

			case 2:
				return LangResources.BanMessages.InappropriateBehavior;

			case 3:
				return LangResources.BanMessages.BadWordsInName;

			case 4:
				return LangResources.BanMessages.AbuseReported;
		}

		return string.Empty;
	}

	public override void Parse(BEBinaryParser dis)
	{
		if (HasError)
		{
			// The duration arrives in milliseconds. It is converted to whole seconds and split
			// into minutes and seconds; for example, 125000 ms becomes 125 s, which is 2 min 5 s.
			var time = dis.ReadInt64() / 1000L;
			long seconds;
			var minutes = Math.DivRem(time, 60L, out seconds);
			var reasonId = dis.ReadByte();
			var reportAbuseBytes = dis.ReadInt16();
			var customReason = IOUtils.getString(dis, reportAbuseBytes);

			switch (GetError())
			{
				case ResultCodes.ERROR_BAD_WORD:
					Message = LangResources.Errors.ErrorLoginBadWord;
					break;

				case ResultCodes.ERROR_BLACK_LIST_IN_DEVID:
					// Reason id 0 means the server's custom text is shown instead of a predefined
					// reason.
					Message = string.Format(LangResources.Errors.ErrorLoginDeviceIdBlacklistedFormat, minutes, seconds, reasonId == 0 ? customReason : GetReasonMessage(reasonId));
					break;

				case ResultCodes.ERROR_BLACK_LIST_IN_IP:
					Message = string.Format(LangResources.Errors.ErrorLoginIpBlacklistedFormat, minutes, seconds, reasonId == 0 ? customReason : GetReasonMessage(reasonId));
					break;

				case ResultCodes.ERROR_BLACK_LIST_IN_NAME:
					Message = LangResources.Errors.ErrorLoginNameForbidden;
					break;

				case ResultCodes.ERROR_BAD_LOGIN_NAME:
					Message = LangResources.Errors.ErrorLoginTooLong;
					break;

				default:
					Message = LangResources.Errors.ErrorLoginUnknownError;
					break;
			}
		}
		else
		{
			// A four-byte id followed by a short-length-prefixed name, read through ReadStr.
			LoginId = dis.ReadInt32();
			PlayerName = BufferUtils.ReadStr(dis);
		}
	}
}
