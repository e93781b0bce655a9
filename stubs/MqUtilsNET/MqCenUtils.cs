// Stand-in for MqCenUtils of MqUtilsNET, the maker's utility library, which is not to be had here.
// The conversions are extension methods too, as the library calls them both ways.
using System;
using System.Globalization;

namespace MqUtilsNET
{
    public static class MqCenUtils
    {
        /// <summary>The value as text; "" for null and DBNull. Nothing is trimmed.</summary>
        public static string IfNull(this object value)
        {
            if (value == null || value == DBNull.Value) return "";
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>The value as int; 0 for null, DBNull or text that is no number.</summary>
        public static int IfNullL(this object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            if (value is string text)
            {
                int number;
                return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? number : 0;
            }
            try { return Convert.ToInt32(value, CultureInfo.InvariantCulture); }
            catch (Exception) { return 0; }
        }

        /// <summary>True for true, a non-zero number, or the text "True" or "1".</summary>
        public static bool IfNullBoolean(this object value)
        {
            if (value == null || value == DBNull.Value) return false;
            if (value is bool b) return b;
            if (value is string text)
            {
                text = text.Trim();
                return text.Equals("True", StringComparison.OrdinalIgnoreCase) || text == "1";
            }
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0; }
            catch (Exception) { return false; }
        }

        /// <summary>The value as a date; DateTime.MinValue for null, DBNull or text that is no date.</summary>
        public static DateTime IfNullDate(this object value)
        {
            if (value == null || value == DBNull.Value) return DateTime.MinValue;
            if (value is DateTime d) return d;
            DateTime parsed;
            return DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) ? parsed : DateTime.MinValue;
        }

        /// <summary>The value as decimal; 0 for null, DBNull or text that is no number.</summary>
        public static decimal IfNullCurrency(this object value)
        {
            if (value == null || value == DBNull.Value) return 0m;
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch (Exception) { return 0m; }
        }

        public static bool IsNullOrEmpty(this object value)
        {
            return IfNull(value) == "";
        }

        /// <summary>Wraps a name in [ ] unless it already starts with [.</summary>
        public static string BracketString(this string name)
        {
            if (name.StartsWith("[")) return name;
            return "[" + name + "]";
        }

        /// <summary>
        /// The stored password's scheme is the maker's and unknown here, so the text is returned as
        /// stored.
        /// </summary>
        public static string Decrypt(string text)
        {
            return text;
        }

        public static bool FieldExistsInRec(ADODB.Recordset recordset, string fieldName)
        {
            return recordset.Fields.Find(fieldName) != null;
        }
    }
}
