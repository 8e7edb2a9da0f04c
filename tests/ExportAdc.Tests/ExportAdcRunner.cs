/*
 * Test helpers that find sample/ by walking up from the test binary's folder and copy it to a
 * fresh temp folder. They run ExportAdc.dll under dotnet with the given arguments and read back
 * the Surface2Bump.csv it writes under ADC/. WriteTable writes a result table in the format
 * ResFile reads: an .md file of column names, then little-endian float64 values, one record after
 * another.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ExportAdc.Tests
{
    /// <summary>
    /// Runs the built program as users do, in a child process, on a copy of sample/.
    /// </summary>
    internal static class ExportAdcRunner
    {
        /// <summary>
        /// Names each result table with the id that prefixes its defect ids; for example,
        /// Chipping's first record appears as 2000000 in the tests.
        /// </summary>
        public const string TableMap = "-tm=Surface=1;Chipping=2;Prob=3";

        public static string CopySample()
        {
            var sample = AppContext.BaseDirectory;
            // Climbs one parent folder at a time until one holds sample/ProductInfo.ini. If no
            // parent does, GetDirectoryName eventually returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(sample, "sample", "ProductInfo.ini")))
            {
                sample = Path.GetDirectoryName(sample.TrimEnd(Path.DirectorySeparatorChar));
            }
            // A new GUID name gives each call its own folder, so a test that deletes or rewrites
            // files does not affect other tests.
            var folder = Path.Combine(Path.GetTempPath(), "ExportAdc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Path.Combine(sample, "sample")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            return folder;
        }

        /// <summary>
        /// This returns the exit code as Linux reports it, mod 256: -1 is 255.
        /// </summary>
        public static int Run(params string[] args)
        {
            var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ExportAdc.dll"));
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (var process = Process.Start(startInfo))
            {
                // Stderr is drained asynchronously while stdout is read to the end, so the child
                // cannot block on a full pipe of either stream before WaitForExit.
                process.StandardError.ReadToEndAsync();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static string CsvPath(string folder)
        {
            return Path.Combine(folder, "ADC", "Surface2Bump.csv");
        }

        /// <summary>
        /// This reads the CSV as one dictionary a row, keyed by the trimmed column names.
        /// </summary>
        public static List<Dictionary<string, string>> ReadCsv(string folder)
        {
            var lines = File.ReadAllLines(CsvPath(folder));
            // Lines are split on plain commas with no quoting, so a value that holds a comma would
            // shift the columns after it. Zip stops at the shorter of the header and the row. Only
            // the header names are trimmed.
            var header = lines[0].Split(',').Select(e => e.Trim()).ToArray();
            return lines.Skip(1)
                .Select(line => header.Zip(line.Split(','), (name, value) => new KeyValuePair<string, string>(name, value))
                    .ToDictionary(e => e.Key, e => e.Value))
                .ToList();
        }

        public static void WriteTable(string path, string[] columns, IEnumerable<double[]> records)
        {
            File.WriteAllLines(path + ".md", columns);
            using (var stream = File.Create(path))
            {
                var bytes = new byte[8];
                // Records are flattened in order, so each array must hold exactly one value per
                // column for the records to line up with RecordPitch.
                foreach (var value in records.SelectMany(e => e))
                {
                    BinaryPrimitives.WriteDoubleLittleEndian(bytes, value);
                    stream.Write(bytes, 0, 8);
                }
            }
        }
    }
}
