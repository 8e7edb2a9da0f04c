using System;
using System.IO;

namespace Env
{
    public static class IniFileHelper
    {
        /// <summary>
        /// This returns the trimmed value of key=value under [section], both matched
        /// case-insensitively, or "" when the key is absent from that section.
        /// </summary>
        public static string ReadValue(string section, string key, string filePath)
        {
            var inSection = false;
            foreach (var rawLine in File.ReadAllLines(filePath))
            {
                var line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                var equals = line.IndexOf('=');
                if (inSection && equals > 0 && string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(equals + 1).Trim();
                }
            }
            return "";
        }
    }
}
