/*
 * Compares two strings ordinally without regard to case; two nulls are equal, and a null never
 * equals a non-null string.
 */
using System;

namespace SDKImporter.Common
{
    static class Utils
    {
        public static bool SameText(string str1, string str2)
        {
            if (str1 == null && str2 == null)
            {
                return true;
            }

            if (str1 == null || str2 == null)
            {
                return false;
            }

            return string.Equals(str1, str2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
