/*
 * Pairs any object with the text shown for it, since ToString returns that text.
 */
namespace VelneDex.Utils;

internal class ItemWithText
	{
		internal string Text { get; set; }
		internal object Item { get; set; }

		internal ItemWithText(string str = null, object obj = null)
		{
			Text = str;
			Item = obj;
		}

		public override string ToString()
		{
			return Text;
		}
	}
