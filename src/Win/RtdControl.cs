using System.Windows.Forms;

namespace VelneDex.Win;

internal class RtdControl : UserControl
{
	protected delegate void RtdDelegate(string topicKey, object topicValue);

	// Returns true if we have relaunched to the main UI thread
	protected bool RtdInvokeDone(RtdDelegate? d, string topicKey, object topicValue)
	{
		// On a worker thread the delegate is run synchronously on the UI thread, and true tells
		// the caller to return without doing the work itself.
		if (InvokeRequired)
		{
			Invoke(d!, new object[] { topicKey, topicValue });
			return true;
		}
		return false;
	}
}
