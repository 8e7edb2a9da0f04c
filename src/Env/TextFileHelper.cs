using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Env
{
    /// <summary>
    /// The scan's text files hold one record a line, its values separated by white space, with '.'
    /// as decimal point.
    /// </summary>
    public static class TextFileHelper
    {
        public static List<string[]> ReadRows(string filePath)
        {
            return File.ReadAllLines(filePath)
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(values => values.Length > 0)
                .ToList();
        }

        public static double ToDouble(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
