/// <summary>
/// Reads the version-check reply as text. For the two update result codes, it swaps the server text
/// for a localized message.
/// </summary>
public class CheckVersionResponseEvent : ClientGameEvent
{
	private string _errorMessage;

	public CheckVersionResponseEvent()
	{
		EventType = global::EventType.CHECK_VERSION_RESPONSE;
	}

	public string getClientMessage()
	{
		return _errorMessage;
	}

	public override void Parse(BEBinaryParser dis)
	{
		_errorMessage = IOUtils.getString(dis, ByteArrayLength);
		// Any other code, including success, keeps the raw payload string that was read above.
		switch (Error)
		{
			case ResultCodes.UPDATE_AVAILABLE: _errorMessage = Assets.Scripts.Enums.LangResources.Messages.UpdateAvailable; break;
			case ResultCodes.CRITICAL_UPDATE_AVAILABLE: _errorMessage = Assets.Scripts.Enums.LangResources.Messages.CriticalUpdateAvailable; break;
		}
	}
}
