/*
 * Holds the user's display preferences as static fields with defaults, plus culture patterns read
 * once when the class loads. The five editable settings are loaded from and saved to the
 * "UserPrefs" registry subkey through RegUser. Styling and table code read these fields at the
 * moment they format, so a change only affects later formatting.
 */
using System.Globalization;

namespace VelneDex.UserSettings
{
  internal static class UserPrefs
  {
    public static CellColorEnum   CellColor       = CellColorEnum.ThemeLight;
    public static BaseColorEnum   BaseColor       = BaseColorEnum.Accent1;
    public static int             CellGroupSize   = 5;
    public static bool            WrapDescription = true;
    public static bool            MixedReference  = true;

    public static int             MinimumColumnWidth = 10;
    /// <summary>
    /// Computed once at load, giving 14 from the default 10; a later change to MinimumColumnWidth
    /// does not update it.
    /// </summary>
    public static int             MinimumDescriptionWidth = MinimumColumnWidth + 4;

    public static readonly string ListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
    public static readonly string Comma = ",";
    public static readonly string ShortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
    /// <summary>
    /// Turns the .NET designator into Excel's form, so "h:mm tt" becomes "h:mm AM/PM".
    /// </summary>
    public static readonly string ShortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Replace(" tt", " AM/PM");

    private static readonly string _regSubKey = "UserPrefs";

    public static void LoadFromReg()
    {
      var registry = new RegUser();
      // A single try covers every key, so a value that fails to parse stops the load. Keys read
      // before it keep their new values and later ones keep their defaults. A key with no values
      // is skipped.
      try
      {
        var sValue = registry.GetVal(_regSubKey, "CellColor");
        if (sValue.Length > 0)
          CellColor = (CellColorEnum)System.Enum.Parse(typeof(CellColorEnum), sValue[0]);
        sValue = registry.GetVal(_regSubKey, "BaseColor");
        if (sValue.Length > 0)
          BaseColor = (BaseColorEnum)System.Enum.Parse(typeof(BaseColorEnum), sValue[0]);
        sValue = registry.GetVal(_regSubKey, "CellGroupSize");
        if (sValue.Length > 0)
          CellGroupSize = int.Parse(sValue[0]);
        sValue = registry.GetVal(_regSubKey, "WrapDescription");
        if (sValue.Length > 0)
          WrapDescription = bool.Parse(sValue[0]);
        sValue = registry.GetVal(_regSubKey, "MixedReference");
        if (sValue.Length > 0)
          MixedReference = bool.Parse(sValue[0]);
        MixedReference = true;
      }
      catch
      {
        // Not available; ignore
      }
    }

    /// <summary>
    /// Writes each setting as its ToString text, the same form LoadFromReg parses back.
    /// </summary>
    public static void SaveToReg()
    {
      var registry = new RegUser();
      registry.SetVal(_regSubKey, "CellColor", CellColor.ToString());
      registry.SetVal(_regSubKey, "BaseColor", BaseColor.ToString());
      registry.SetVal(_regSubKey, "CellGroupSize", CellGroupSize.ToString());
      registry.SetVal(_regSubKey, "WrapDescription", WrapDescription.ToString());
      registry.SetVal(_regSubKey, "MixedReference", MixedReference.ToString());
    }
  }
}
