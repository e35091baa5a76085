using System.Drawing;
using System.Windows.Forms;
using AppX = VelneDex.AppX;

namespace VelneDex.Utils;

internal class SizeUtil
{
	internal static void SetMinSize(SplitContainer split, bool bCollapsible1 = false, bool bCollapsible2 = false)
	{
		int iP1 = bCollapsible1 ? 0 : split.Panel1MinSize;
		int iP2 = bCollapsible2 ? 0 : split.Panel2MinSize;
		// The splitter width counts only when neither panel can collapse.
		int iDiv = (bCollapsible1 || bCollapsible2) ? 0 : split.SplitterWidth;
		if (split.Orientation == Orientation.Horizontal)
			split.MinimumSize = new Size(split.MinimumSize.Width, Math.Max(iP1 + iDiv + iP2, split.MinimumSize.Height));
		else
			split.MinimumSize = new Size(Math.Max(iP1 + iDiv + iP2, split.MinimumSize.Width), split.MinimumSize.Height);
	}

	internal static void SetSplit(SplitContainer split, double dPercent = 50.0)
	{
		// Base it on the availHeight for the height of the current splitted containers so resizing maintains the existing split percentage
		int availHeight = split.Orientation == Orientation.Horizontal ? split.Height : split.Width;
		// For example, with a height of 304, a splitter width of 4 and 50%, the distance is 150.
		// It is then clamped so both panel minimums hold, and Panel1MinSize wins if they conflict.
		availHeight -= split.SplitterWidth;
		int splitterDistance = (int)(availHeight * dPercent / 100.0);
		// But insure the relationship between panel distance (which is the essence of the difference between
		// Horizontal and Vertical orientation) and the panel min sizes are maintained if the specified percentage requires it
		splitterDistance = Math.Min(splitterDistance, availHeight - split.Panel2MinSize);
		splitterDistance = Math.Max(splitterDistance, split.Panel1MinSize);
		split.SplitterDistance = splitterDistance;
	}

	internal static int ActualFontHeight(Font font, string chars = "|_gjpqy1lA")
	{
		int rc = TextRenderer.MeasureText(chars, font).Height;
		return rc;
	}
}
