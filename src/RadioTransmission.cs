/*
 * Identifies a transmission by string ID and holds its ordered list of pages.
 */
using System.Collections.Generic;

public class RadioTransmission
{
	public string transmissionID;

	public List<RadioTransmissionPage> pages = new List<RadioTransmissionPage>();
}
