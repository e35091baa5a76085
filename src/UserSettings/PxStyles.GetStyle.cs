using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.UserSettings
{
  partial class PxStyles
  {
    /// <summary>
    /// The workbook style for this colour scheme and style, such as "PxLtAccent1Anchor"; made by
    /// GetNewStyle the first time a workbook needs it.
    /// </summary>
    private static Excel.Style GetStyle(CellColorEnum cellColor, PxStyleEnum pxStyle, BaseColorEnum baseColor)
    {
      string styleName = "Px" + _styleCode[cellColor] + baseColor.ToString() + pxStyle.ToString();
      foreach (Excel.Style style in AppX.GetWB().Styles)
      {
        if (style.Name == styleName)
          return style;
      }
      return GetNewStyle(cellColor, pxStyle, baseColor, styleName);
    }
  }
}
