// Stand-in for GlobalVariables of MqUtilsNET, the maker's utility library, which is not to be had
// here: values shared by the whole process.
using System.Collections.Concurrent;

namespace MqUtilsNET.Lists
{
    public static class GlobalVariables
    {
        private static readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public static bool Exists(string key)
        {
            return _values.ContainsKey(key);
        }

        public static void Set(string key, object value)
        {
            _values[key] = value;
        }

        public static int GetL(string key)
        {
            object value;
            return _values.TryGetValue(key, out value) ? value.IfNullL() : 0;
        }
    }
}
