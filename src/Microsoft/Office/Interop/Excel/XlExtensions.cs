/*
 * Local copies of Excel enums whose numeric values are sent to Excel unchanged, so each must equal
 * the type library's constant.
 */
namespace Microsoft.Office.Interop.Excel
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// TypeIdentifier pairs the Excel type library GUID with the full type name, so the runtime
    /// treats this enum as equivalent to Excel's own XlRowCol.
    /// </summary>
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlRowCol")]
    public enum XlRowCol
    {
        xlColumns = 2,
        xlRows = 1
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlContainsOperator")]
    public enum XlContainsOperator
    {
        /// <summary>
        /// Members are numbered 0 to 3 in order, and both the order and the numbers must be kept.
        /// </summary>
        xlContains      = 0,
        xlDoesNotContain= 1,
        xlBeginsWith    = 2,
        xlEndsWith      = 3
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlReferenceStyle")]
    public enum XlReferenceStyle
    {
        xlA1            = 1,
        /// <summary>
        /// The negative value comes from Excel's constant list, so an enum cannot assume
        /// non-negative members.
        /// </summary>
        xlR1C1          = -4150
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlTickLabelPosition")]
    public enum XlTickLabelPosition
    {
        /// <summary>
        /// Mixed negative and positive values are copied from Excel and cannot be renumbered.
        /// </summary>
        xlTickLabelPositionHigh         = -4127,
        xlTickLabelPositionLow          = -4134,
        xlTickLabelPositionNextToAxis   = 4,
        xlTickLabelPositionNone         = -4142
    }

    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlLegendPosition")]
    public enum XlLegendPosition
    {
        xlLegendPositionBottom      = -4107,
        xlLegendPositionCorner      = 2,
        xlLegendPositionLeft        = -4131,
        xlLegendPositionRight       = -4152,
        xlLegendPositionTop         = -4160,
        /// <summary>
        /// The trailing comma after the last member is allowed in C# and has no effect.
        /// </summary>
        xlLegendPositionCustom      = -4161,
    }
}
