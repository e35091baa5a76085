/*
 * Enums for chart type, symbol layout orientation and date range mode, with no explicit values, so
 * members number from zero.
 */
namespace VelneDex
{
    internal enum ChartTypeEnum
    {
        Line,
        Performance,
        Bar,
        Bar_Study,
        Candlestick,
        Candlestick_Study
    }

    internal enum LayoutOrientation
    {
        SymbolsVertical,
        SymbolsHorizontal
    }

    internal enum RangeEnum
    {
        MostRecent,
        FixedRange,
        ExpandingRange,
        ExpandOnClose,
        SingleDate
    }
}
