/*
 * Formats worksheet ranges for price tables. Apply gives a range a workbook style, chosen by the
 * user's cell colour and base colour, and a number format built from a data type and a
 * fraction-digit string, then adds conditional formatting or wrapping for some style kinds.
 * GetNewStyle builds such a style in the active workbook. It first runs the per-kind setup
 * delegate from _prepStyles, then, for the three theme colour choices, replaces those colours with
 * theme colours whose shade comes from _themeTintAndShade. ApplyOffline shades a whole range when
 * its first cell contains "(OFF)". Both lookup tables hold the same six kinds; Clear is handled in
 * Apply before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.UserSettings
{
  partial class PxStyles
  {
    public static void Apply(PxStyleEnum pxStyle, Excel.Range range, string datatype = null, string fraction = null)
    {
      // Clear removes contents and formats and resets to the Normal style, skipping the style
      // lookup and number format entirely.
      if (pxStyle == PxStyleEnum.Clear)
      {
        range.Clear();
        range.Style = "Normal";
        return;
      }
      // The style is picked from the current UserPrefs values, so changing the cell or base colour
      // preference changes which style later calls assign.
      Excel.Style style = GetStyle(UserPrefs.CellColor, pxStyle, UserPrefs.BaseColor);
      range.Style = style;
      // Symbol names get the text format "@" so Excel keeps them as typed instead of turning them
      // into numbers or dates.
      if (pxStyle== PxStyleEnum.SymName)
        range.NumberFormat = "@";
      else
        range.NumberFormat = GetCellFormat(datatype, fraction);

      // Each call adds another condition to the range: cell text ending in "(OFF)" shows a red
      // interior over the style's own fill.
      if (pxStyle==PxStyleEnum.Anchor)
      {
        var formatCondition = range.FormatConditions.Add(
          Excel.XlFormatConditionType.xlTextString,
          System.Type.Missing,
          System.Type.Missing,
          System.Type.Missing,
          "(OFF)",
          Excel.XlContainsOperator.xlEndsWith);
        formatCondition.Interior.Color = Color.Red;
      }
      else if (pxStyle == PxStyleEnum.SymDesc)
      {
        range.WrapText = UserPrefs.WrapDescription;
      }
    }

    /// <summary>
    /// Builds an expression rule using the culture's list separator and the first cell's absolute
    /// address. For example, with "," and first cell B3 it becomes =FIND("(OFF)",$B$3)&gt;0. Every
    /// cell in the range then tests that same cell, so the whole range is shaded or none of it;
    /// FIND yields an error when the text is absent, and the rule does not fire.
    /// </summary>
    public static void ApplyOffline(Excel.Range range)
    {
      string sListSeparator = UserPrefs.ListSeparator;
      string sTemplate = "=FIND(\"(OFF)\"{0}{1})>0";
      string sAnchor = string.Format( sTemplate,
                                      sListSeparator,
                                      ((Excel.Range)range[1,1]).Address[true,true,Excel.XlReferenceStyle.xlA1]);

      var formatCondition = range.FormatConditions.Add(
        Excel.XlFormatConditionType.xlExpression, 
        System.Type.Missing, 
        sAnchor);
      // Overlays a 25% grey pattern in the Dark1 theme colour, darkened by a quarter.
      formatCondition.Interior.Pattern = Excel.XlPattern.xlPatternGray25;
      formatCondition.Interior.PatternThemeColor = Excel.XlThemeColor.xlThemeColorDark1;
      formatCondition.Interior.PatternTintAndShade = -0.25;
    }

    /// <summary>
    /// The setup delegate runs first, and the theme branch then overrides its interior, border and
    /// font colours. A PresetGold style therefore keeps the delegate's fixed colours. Data kinds
    /// keep their font colour and default horizontal alignment.
    /// </summary>
    private static Excel.Style GetNewStyle(CellColorEnum cellColor, PxStyleEnum pxStyle, BaseColorEnum baseColor, string styleName)
    {
      Excel.Style that = AppX.GetWB().Styles.Add(styleName);
      _prepStyles[pxStyle].Invoke(that);

      bool isData = pxStyle == PxStyleEnum.DatOdd || pxStyle == PxStyleEnum.DatEven;

      if (cellColor == CellColorEnum.ThemeLight
      ||  cellColor == CellColorEnum.ThemeMedium
      ||  cellColor == CellColorEnum.ThemeDark)
      {
        that.Interior.ThemeColor = (Excel.XlThemeColor)System.Enum.Parse(typeof(Excel.XlThemeColor), ("xlThemeColor" + baseColor.ToString()));
        that.Borders.ThemeColor = Excel.XlThemeColor.xlThemeColorAccent1;
        if (!isData)
          that.Font.ThemeColor = Excel.XlThemeColor.xlThemeColorLight2;
        // Tint is scale times the kind's base plus an offset. Title gives 1.0*-0.18+1.0 = 0.82 for
        // light, 1.2*-0.18+0.95 ≈ 0.73 for medium and 1.4*-0.18+0.9 ≈ 0.65 for dark. DatOdd, with
        // base 0, gives 1.0, 0.95 and 0.9.
        if (cellColor == CellColorEnum.ThemeLight)
          that.Interior.TintAndShade = 1.0 * _themeTintAndShade[pxStyle] + 1.0;
        else if (cellColor == CellColorEnum.ThemeMedium)
          that.Interior.TintAndShade = 1.2 * _themeTintAndShade[pxStyle] + 0.95;
        else if (cellColor == CellColorEnum.ThemeDark)
          that.Interior.TintAndShade = 1.4 * _themeTintAndShade[pxStyle] + 0.9;
      }

      if (!isData)
        that.HorizontalAlignment = Excel.XlHAlign.xlHAlignCenter;

      that.VerticalAlignment = Excel.XlVAlign.xlVAlignCenter;

      // Runs after SetBorders set the whole Borders collection, so no diagonal lines show in cells
      // with this style.
      that.Borders[Excel.XlBordersIndex.xlDiagonalDown].LineStyle = Excel.XlLineStyle.xlLineStyleNone;
      that.Borders[Excel.XlBordersIndex.xlDiagonalUp].LineStyle   = Excel.XlLineStyle.xlLineStyleNone;
      return that;
    }

    /// <summary>
    /// Returns "General" for a null or unknown data type; the match is case-insensitive through
    /// ToUpper. A null or unmatched fraction means four decimals. For example, PRICE with "2" gives
    /// "0.00", and CHANGE with "2" gives "[Black]0.00;[Red]-0.00".
    /// </summary>
    internal static string GetCellFormat(string datatype, string fraction)
    {
      //  for all, null force return of "General"
      string sCellFormat = "General";
      if (datatype == null)  // return "General"
        return sCellFormat;

      string sFractionFmt = "0.0000";
      if (fraction != null)
      {
        switch (fraction)
        {
          case "0":  sFractionFmt = "0";          break;
          case "1":  sFractionFmt = "0.0";        break;
          case "2":  sFractionFmt = "0.00";       break;
          case "3":  sFractionFmt = "0.000";      break;
          case "4":  sFractionFmt = "0.0000";     break;
          case "5":  sFractionFmt = "0.00000";    break;
          case "6":  sFractionFmt = "0.000000";   break;
          case "7":  sFractionFmt = "0.0000000";  break;
          default:   sFractionFmt = "0.0000";     break;
        }
      }

      switch (datatype.ToUpper())
      {
        case "DATE":      sCellFormat = UserPrefs.ShortDatePattern;                           break;
        // Joins the culture's short date and short time patterns with a space.
        case "DATETIME":  sCellFormat = UserPrefs.ShortDatePattern + " " + UserPrefs.ShortTimePattern;  break;
        case "TIME":      sCellFormat = UserPrefs.ShortTimePattern;                           break;
        case "PRICE":     sCellFormat = sFractionFmt;                                         break;
        case "INT64":                                                                         //  fall thru
        case "INT":       sCellFormat = "0";                                                  break;
        // The first section covers positive and zero values in black; the negative section writes
        // its own minus sign and shows red.
        case "CHANGE":    sCellFormat = "[Black]" + sFractionFmt + ";[Red]-" + sFractionFmt;  break;            
        // PCTCHANGE always uses four decimals and ignores the fraction argument.
        case "PCTCHANGE": sCellFormat = "[Black]0.0000;[Red]-0.0000";                         break;

        default: break;
      }
      return sCellFormat;
    }

    /// <summary>
    /// Two-letter code for each of the four cell colour choices.
    /// </summary>
    private static Dictionary<CellColorEnum, string> _styleCode = new Dictionary<CellColorEnum, string>
                                                                  {
                                                                    { CellColorEnum.ThemeLight,  "Lt"     },
                                                                    { CellColorEnum.ThemeMedium, "Md"     },
                                                                    { CellColorEnum.ThemeDark,   "Dk"     },
                                                                    { CellColorEnum.PresetGold,  "Gl"     }
                                                                  };

    /// <summary>
    /// Per-kind setup run on a newly added style; SymName shares Title's look. The object return
    /// only fits the Func shape and is not used.
    /// </summary>
    private static Dictionary<PxStyleEnum, Func<Excel.Style, Object>> _prepStyles = new Dictionary<PxStyleEnum, Func<Excel.Style, Object>>
                                                                  {
                                                                    { PxStyleEnum.Anchor,   SetAnchor   },
                                                                    { PxStyleEnum.Title,    SetTitle    },
                                                                    { PxStyleEnum.SymName,  SetTitle    },
                                                                    { PxStyleEnum.SymDesc,  SetSymDesc  },
                                                                    { PxStyleEnum.DatEven,  SetDataEven },
                                                                    { PxStyleEnum.DatOdd,   SetDataOdd  }
                                                                  };

    private static object SetSymDesc(Excel.Style style)
    {
      style.Font.Bold = true;
      style.Font.Color = Color.DarkGoldenrod;
      style.Interior.Color = Color.FloralWhite;
      SetBorders(style);
      return null;
    }

    private static object SetAnchor(Excel.Style style)
    {
      style.Font.Bold = true;
      style.Font.Color = Color.OldLace;
      style.Interior.Color = Color.DarkGoldenrod;
      return SetBorders(style);
    }
    private static object SetTitle(Excel.Style style)
    {
      style.Font.Bold = true;
      style.Font.Color = Color.DarkGoldenrod;
      style.Interior.Color = Color.OldLace;
      SetBorders(style);
      return null;
    }
    private static object SetDataOdd(Excel.Style style)
    {
      style.Interior.Color = Color.Snow;
      return SetBorders(style);
    }
    private static object SetDataEven(Excel.Style style)
    {
      style.Interior.Color = Color.SeaShell;
      return SetBorders(style);
    }
    /// <summary>
    /// Every call here omits thick, so borders come out thin, continuous and dark goldenrod.
    /// </summary>
    private static object SetBorders(Excel.Style style, bool thick=false)
    {
      style.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
      style.Borders.Weight = thick ? Excel.XlBorderWeight.xlThick : Excel.XlBorderWeight.xlThin;
      style.Borders.Color = Color.DarkGoldenrod;
      return null;
    }

    /// <summary>
    /// Base shade per kind, fed into the tint formula in GetNewStyle. More negative values give
    /// darker fills, so Anchor is darkest and DatOdd stays at each colour level's offset.
    /// </summary>
    private static Dictionary<PxStyleEnum, float> _themeTintAndShade = new Dictionary<PxStyleEnum, float>
                                                          {
                                                            { PxStyleEnum.Anchor,   -0.26f  },
                                                            { PxStyleEnum.Title,    -0.18f  },
                                                            { PxStyleEnum.SymName,  -0.18f  },
                                                            { PxStyleEnum.SymDesc,  -0.14f  },
                                                            { PxStyleEnum.DatEven,  -0.12f  },
                                                            { PxStyleEnum.DatOdd,    0.00f  }
                                                          };
  }
}
