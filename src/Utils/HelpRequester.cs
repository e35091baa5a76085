/*
 * Opens a help page for a numeric topic: the URL is shown at once if the server has it, or through
 * the callback when the server first answers "Wait".
 */
using System.Diagnostics;

namespace VelneDex.Utils;

internal class HelpRequester
{
	internal static void Display(int iTopicID)
	{
		if (iTopicID == 0)
			return;
		try
		{
			object val = RtdClient.Instance.GetValue(HelpUrlCallback, false, "INFO", "HELP", "XLADDIN", iTopicID.ToString());
			if (val != null && val.ToString() != "Wait")
				ShowUrl(val.ToString());
		}
		catch (Exception e)
		{
			AppX.MessageBox(e.Message);
		}
	}

	private static void HelpUrlCallback(string topicKey, object topicValue)
	{
		ShowUrl(topicValue.ToString());
	}

	private static void ShowUrl(string strURL)
	{
		// Values not starting with "http", in any case, are ignored.
		if (strURL.ToLower().StartsWith("http"))
			Process.Start(strURL);
	}
}
