/*
 * Mixes two colours per channel: proportion weights the foreground, the rest the background.
 */
using System.Drawing;

namespace VelneDex.Utils
{
  class ColorUtil
  {
    internal static Color Dim(Color clrFore, Color clrBack, double dProportion = 0.6)
    {
      // Results are truncated; with the default 0.6, 200 over 100 gives 160.
      int r = (int)(clrFore.R * dProportion + clrBack.R * (1.0 - dProportion));
      int g = (int)(clrFore.G * dProportion + clrBack.G * (1.0 - dProportion));
      int b = (int)(clrFore.B * dProportion + clrBack.B * (1.0 - dProportion));
      return Color.FromArgb(r, g, b);
    }
  }
}
