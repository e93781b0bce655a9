// Stand-in for VNIniMgr of MqUtilsNET, the maker's utility library, which is not to be had here:
// reads keys from an INI file.
using System;
using System.IO;

namespace MqUtilsNET
{
    public class VNIniMgr
    {
        private readonly string _path;

        public VNIniMgr(string path)
        {
            _path = path;
        }

        /// <summary>The value of key in [section], or "" when either is missing.</summary>
        public string Read(string key, string section)
        {
            string current = "";
            foreach (string rawLine in File.ReadAllLines(_path))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                }
                else if (current.Equals(section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return line.Substring(eq + 1).Trim();
                    }
                }
            }
            return "";
        }
    }
}
