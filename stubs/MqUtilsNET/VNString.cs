// Stand-in for VNString of MqUtilsNET, the maker's utility library, which is not to be had here.
using System;

namespace MqUtilsNET
{
    public static class VNString
    {
        /// <summary>Wraps the text in ' and doubles each ' inside it; null counts as "".</summary>
        public static string SurroundSingleQuote(this string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        public static string AddParentheses(string value)
        {
            return "(" + value + ")";
        }

        /// <summary>
        /// True when every character is a letter or a digit; otherwise false, with the first
        /// character that is not in firstBadChar.
        /// </summary>
        public static bool IsAlphaNum(string value, ref char firstBadChar)
        {
            foreach (char c in value)
            {
                if (!char.IsLetterOrDigit(c))
                {
                    firstBadChar = c;
                    return false;
                }
            }
            return true;
        }

        /// <summary>Wraps the value in wrapChar, doubling each wrapChar inside; no wrap when it is empty.</summary>
        public static string QuoteValue(string value, string wrapChar)
        {
            if (string.IsNullOrEmpty(wrapChar)) return value;
            return wrapChar + (value ?? "").Replace(wrapChar, wrapChar + wrapChar) + wrapChar;
        }
    }
}
