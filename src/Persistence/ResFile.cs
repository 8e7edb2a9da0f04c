using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Persistence
{
    /// <summary>
    /// The base of every result record: index is the record's byte offset in its file.
    /// </summary>
    public class ResIndex
    {
        public long index;
    }

    /// <summary>
    /// A result table's .md file names its columns, one a line. Each column is a little-endian
    /// float64, so a record takes 8 bytes a column.
    /// </summary>
    public class MetaData
    {
        public readonly string[] Columns;

        public MetaData(string mdPath)
        {
            Columns = File.ReadAllLines(mdPath).Select(e => e.Trim()).Where(e => e.Length > 0).ToArray();
            RecordPitch = 8 * Columns.Length;
        }

        public int RecordPitch { get; }
    }

    /// <summary>
    /// This reads a result table page by page. Each column fills the record's public field of the
    /// same name; other columns are skipped, and fields without a column keep what the record's
    /// constructor set.
    /// </summary>
    public class ResFile<T> where T : ResIndex, new()
    {
        private readonly MetaData _metaData;
        private readonly int _pageSize;
        private readonly string _path;
        private readonly FieldInfo[] _fields;
        private long _next;

        public ResFile(MetaData metaData, int pageSize, string path)
        {
            _metaData = metaData;
            _pageSize = pageSize;
            _path = path;
            _fields = metaData.Columns
                .Select(column => typeof(T).GetField(column, BindingFlags.Public | BindingFlags.Instance))
                .ToArray();
            Size = new FileInfo(path).Length / metaData.RecordPitch;
        }

        public long Size { get; }

        /// <summary>
        /// This reads the next min(pageSize, page.Length) records into new objects in page and
        /// returns how many it read, 0 at the end of the file.
        /// </summary>
        public int ReadNextPage(T[] page)
        {
            var count = (int)Math.Min(Math.Min(_pageSize, page.Length), Size - _next);
            if (count <= 0)
            {
                return 0;
            }
            var pitch = _metaData.RecordPitch;
            var bytes = new byte[count * pitch];
            using (var stream = File.OpenRead(_path))
            {
                stream.Seek(_next * pitch, SeekOrigin.Begin);
                stream.ReadExactly(bytes, 0, bytes.Length);
            }
            for (int i = 0; i < count; i++)
            {
                var record = new T { index = (_next + i) * pitch };
                for (int column = 0; column < _fields.Length; column++)
                {
                    if (_fields[column] != null)
                    {
                        _fields[column].SetValue(record, BinaryPrimitives.ReadDoubleLittleEndian(bytes.AsSpan(i * pitch + column * 8)));
                    }
                }
                page[i] = record;
            }
            _next += count;
            return count;
        }
    }

    /// <summary>
    /// A defect id joins the table id and the record number: table 2, record 5 gives 2000005.
    /// </summary>
    public class DefectIdCalculator
    {
        private readonly int _tableId;

        public DefectIdCalculator(int tableId)
        {
            _tableId = tableId;
        }

        public int GetRecordId(int recordNumber)
        {
            return _tableId * 1000000 + recordNumber;
        }
    }
}
