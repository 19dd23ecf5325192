/*
 * Adds a string extension that is true when the string has non-whitespace content.
 */
using System;

namespace Infrastructure.DaqService.Extensions
{
    public static class StringExt
    {
        public static bool NotNullOrWhitespace(this string str)
        {
            return !String.IsNullOrWhiteSpace(str);
        }
    }
}
