/*
 * Enums for theme accent colours, cell colour presets and the cell style roles used in output.
 */
namespace VelneDex.UserSettings
{
    internal enum BaseColorEnum 
    {
        // Office color theme
        Accent1 = 0,
        Accent2,
        Accent3,
        Accent4,
        Accent5,
        Accent6
    };

    /// <summary>
    /// ThemeLight is 0, so the members number 0 to 3 in order.
    /// </summary>
    internal enum CellColorEnum
    {
        ThemeLight = 0,
        ThemeMedium,
        ThemeDark,
        PresetGold
    };

    /// <summary>
    /// Members number from 0 in order and cover the anchor, the title, symbol names and
    /// descriptions, and even and odd data rows.
    /// </summary>
    internal enum PxStyleEnum
    {
        Clear,
        Anchor,
        Title,
        SymName,
        SymDesc,
        DatEven,
        DatOdd,
    }
}
