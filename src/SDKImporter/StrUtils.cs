/*
 * Case-insensitive ordinal string tests, plus a helper that reads the trailing run of digits in a
 * string as an integer.
 */
namespace SDKImporter
{
    using System;

    /// <summary>
    /// string utilities
    /// </summary>
    static internal class StrUtils
    {
        public static bool SameText(this string str_1, string str_2)
        {
            // Null on either side counts as unequal, even when both are null.
            if (str_1 == null || str_2 == null)
            {
                return false;
            }
            return string.Equals(str_1, str_2, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWith(string str, string suffix)
        {
            return str.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool StartsWith(string str, string prefix)
        {
            return str.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWithNumber(string str, out int number)
        {
            // If every char is a digit, i ends at -1 and the whole string is parsed.
            int i = str.Length - 1;
            // find the first non-digit char starting from the end
            for (; i >= 0; --i)
            {
                if (!char.IsDigit(str, i))
                {
                    break;
                }
            }
            number = 0;
            // Example: "R12" stops the scan at index 0, giving "12" and 12; "R" leaves digits
            // empty and returns false.
            string digits = str.Substring(i+1);
            if (digits.Length == 0)
            {
                return false;
            }
            // A digit run too large for int makes TryParse return false with number 0.
            return int.TryParse(digits, out number);
        }
    }
}
