using System;
using System.Globalization;

namespace PoolKit
{
    internal static class StringExtensions
    {
        /// <summary>
        /// A convenience extension method to make formatting messages easier.
        /// </summary>
        /// <param name="formatString"></param>
        /// <param name="formattingArguments"></param>
        /// <returns></returns>
        public static string FormatWith(this string formatString, params object[] formattingArguments)
        {
            // Formats with the current culture, so numbers in messages follow the user's locale.
            return String.Format(CultureInfo.CurrentCulture, formatString, formattingArguments);
        }
    }
}
