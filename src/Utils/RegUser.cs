/*
 * Reads and writes per-user registry settings under a fixed base key plus a sub-key chosen by the
 * caller. GetVal turns any stored value into a string array. The typed getters take its first
 * element and parse it, falling back to the default when the value is missing or does not parse.
 * SetVal writes string arrays as multi-string values and anything else as its string form.
 */
using System.Collections;
using System.Linq;
using Microsoft.Win32;

namespace VelneDex
{
    /// <summary>
    /// Per-user settings under HKCU\Software\MINOZO\VelneDex\&lt;sub-key&gt;. A list is kept as a
    /// multi-string value; every other value as a string.
    /// </summary>
    internal class RegUser
    {
        internal const string BaseKey = @"Software\MINOZO\VelneDex";

        /// <summary>The stored value as strings; empty when the key or value is missing.</summary>
        internal string[] GetVal(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BaseKey + "\\" + subKey))
            {
                // A missing sub-key gives a null key, which the null-conditional turns into a null
                // value and so an empty array.
                object val = key?.GetValue(name);
                if (val == null)
                    return new string[0];
                // A multi-string value comes back as string[]; another kind, such as a DWORD,
                // becomes a one-element array of its text.
                return val as string[] ?? new[] { val.ToString() };
            }
        }

        internal void SetVal(string subKey, string name, object val)
        {
            // CreateSubKey opens the key or creates any missing part of the path, so writing does
            // not depend on the key already existing.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(BaseKey + "\\" + subKey))
            {
                if (val is string[] list)
                    key.SetValue(name, list, RegistryValueKind.MultiString);
                else
                    key.SetValue(name, val?.ToString() ?? "");
            }
        }

        internal void SetVals(string subKey, string name, IEnumerable vals)
        {
            // Each element is stored as its ToString text; for example, the ints 1 and 2 become
            // the multi-string "1", "2".
            SetVal(subKey, name, vals.Cast<object>().Select(v => v.ToString()).ToArray());
        }

        internal string GetString(string subKey, string name, string sDefault = "")
        {
            string[] val = GetVal(subKey, name);
            // For a multi-string value, only the first entry counts.
            return val.Length > 0 ? val[0] : sDefault;
        }

        internal int GetInt(string subKey, string name, int nDefault = 0)
        {
            // Parsed in the current culture; text such as "abc", or a missing value, gives
            // nDefault.
            return int.TryParse(GetString(subKey, name), out int n) ? n : nDefault;
        }

        internal bool GetBool(string subKey, string name, bool bDefault = false)
        {
            // bool.TryParse accepts only true or false, in any letter case, so a stored "1" gives
            // bDefault.
            return bool.TryParse(GetString(subKey, name), out bool b) ? b : bDefault;
        }

        /// <summary>HKCU\Software\MINOZO\MINOZOBaseDir, as Logging reads it.</summary>
        internal string GetMINOZOBaseDir(string sDefault)
        {
            // Read from the parent key directly, not from under BaseKey.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\MINOZO"))
                return key?.GetValue("MINOZOBaseDir")?.ToString() ?? sDefault;
        }
    }
}
