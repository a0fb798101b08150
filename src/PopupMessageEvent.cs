/*
 * Parses a server popup into display text. It always reads the same fields in order: a type byte,
 * an eight-byte millisecond duration, a short-prefixed abuse text and a short-prefixed custom
 * text. Only then does it choose the raw text or a localized template. Reading every field,
 * whatever the type, keeps the parser's byte count aligned.
 */
using System;

public class PopupMessageEvent : ClientGameEvent
{
	#region CONSTRUCTORS
	public PopupMessageEvent()
	{
		EventType = global::EventType.POPUP_MESSAGE;
	}

	public string Message { get; private set; }
	#endregion

	public override void Parse(BEBinaryParser dis)
	{
		var messageType = dis.ReadByte();
		// Milliseconds become whole seconds and then minutes. For example, 90000 ms is 90 s, which
		// gives minutes 1.
		var time = dis.ReadInt64() / 1000L;
		long seconds;
		var minutes = Math.DivRem(time, 60L, out seconds);
		var reportAbuseBytes = dis.ReadInt16();
		var reportAbuse = IOUtils.getString(dis, reportAbuseBytes);
		var messageBytes = dis.ReadInt16();
		var customText = IOUtils.getString(dis, messageBytes);

		// For an unlisted type byte, Message stays null.
		switch (messageType)
		{
			case (byte)PopupMessageType.CUSTOM:
				Message = customText;
				break;

			case (byte)PopupMessageType.READ_ONLY:
				Message = Assets.Scripts.Enums.LangResources.Messages.ReadOnly;
				break;

			case (byte)PopupMessageType.REPORTED_ABUSE:
				Message = string.Format(Language.Get("PopupMessageType.REPORTED_ABUSE"), reportAbuse);
				break;

			case (byte)PopupMessageType.ABUSE_AND_REMOVED:
				Message = string.Format(Language.Get("PopupMessageType.ABUSE_AND_REMOVED"), reportAbuse, minutes);
				break;

			case (byte)PopupMessageType.PLAYER_WILL_BE_BANNED:
				Message = string.Format(Language.Get("PopupMessageType.PLAYER_WILL_BE_BANNED"), minutes);
				break;

			case (byte)PopupMessageType.ABUSE_TOO_OFTEN:
				Message = Language.Get("PopupMessageType.ABUSE_TOO_OFTEN");
				break;

			case (byte)PopupMessageType.ABUSE_TEXT_IS_TOO_LONG:
				Message = Language.Get("PopupMessageType.ABUSE_TEXT_IS_TOO_LONG");
				break;
		}
	}

	/// <summary>
	/// These values must match the type bytes sent by the server. Each is compared after a cast to
	/// byte.
	/// </summary>
	private enum PopupMessageType : int
	{
		CUSTOM = 0,
		READ_ONLY = 1,
		REPORTED_ABUSE = 2,
		ABUSE_AND_REMOVED = 3,
		PLAYER_WILL_BE_BANNED = 4,
		ABUSE_TOO_OFTEN = 5,
		ABUSE_TEXT_IS_TOO_LONG = 6,
	}
}
