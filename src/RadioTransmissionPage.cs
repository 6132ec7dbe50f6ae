/// <summary>
/// One page of portrait, sender name and text, each defaulting to an empty string.
/// </summary>
public class RadioTransmissionPage
{
	public string portrait = string.Empty;

	public string senderName = string.Empty;

	public string pageText = string.Empty;
}
