/*
 * Returns a new font like the given one, styled italic only.
 */
using System.Drawing;

namespace VelneDex.Utils
{
  class FontUtil
  {
    internal static Font Italic(Font font) { return new Font(font, FontStyle.Italic); }
  }
}
