/*
 * Formats a double to about ten significant digits in a culture, dropping trailing zeros and a
 * bare separator.
 */
using System.Globalization;

namespace VelneDex.Utils;

internal class Numeric
{
	public static string SimpleNumber(double d, CultureInfo culture, int digits = 10)
	{
		// For 123.456 the exponent is 3, so 7 decimals give 123.4560000, trimmed to 123.456.
		int exponent = d == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(d))) + 1;
		digits -= exponent;
		if (digits < 0)
			digits = 0;

		string rc = d.ToString("f" + digits, culture);
		if (rc.Contains(culture.NumberFormat.NumberDecimalSeparator))
			rc = rc.TrimEnd('0');
		if (rc.EndsWith(culture.NumberFormat.NumberDecimalSeparator))
			rc = rc.Remove(rc.Length - culture.NumberFormat.NumberDecimalSeparator.Length);
		return rc;
	}
}
