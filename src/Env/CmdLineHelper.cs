using System;
using System.Linq;

namespace Env
{
    public static class CmdLineHelper
    {
        /// <summary>
        /// This returns the value of the first argument of the form -name=value, where the name is
        /// matched case-insensitively and the value is all after the first '='. The program path
        /// is skipped. For example, "-tm=Surface=1" gives "Surface=1" for the name "tm".
        /// </summary>
        public static string GetNamedArgumentValue(string name, string defaultValue)
        {
            var prefix = "-" + name + "=";
            var arg = Environment.GetCommandLineArgs().Skip(1)
                .FirstOrDefault(e => e.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return arg == null ? defaultValue : arg.Substring(prefix.Length);
        }
    }
}
