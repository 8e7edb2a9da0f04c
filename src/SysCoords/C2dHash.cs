using System;
using System.Collections.Generic;

namespace SysCoords
{
    /// <summary>
    /// A spatial hash of points in square cells of cellSize. A cell's key is row * cellsPerRow +
    /// col, so a search looks only at the cells that its circle touches.
    /// </summary>
    public class C2dHash
    {
        private class Entry
        {
            public double X;
            public double Y;
            public long Id;
        }

        private readonly double _cellSize;
        private readonly long _cellsPerRow;
        private readonly Dictionary<long, List<Entry>> _cells = new Dictionary<long, List<Entry>>();

        public C2dHash(double cellSize, long cellsPerRow)
        {
            _cellSize = cellSize;
            _cellsPerRow = cellsPerRow;
        }

        public void add(double x, double y, long id)
        {
            var key = Cell(y) * _cellsPerRow + Cell(x);
            List<Entry> entries;
            if (!_cells.TryGetValue(key, out entries))
            {
                entries = new List<Entry>();
                _cells[key] = entries;
            }
            entries.Add(new Entry { X = x, Y = y, Id = id });
        }

        /// <summary>
        /// This returns the ids of all points within radius of (x, y), the radius included.
        /// </summary>
        public List<long> find(double x, double y, double radius)
        {
            var ids = new List<long>();
            foreach (var entry in Within(x, y, radius))
            {
                ids.Add(entry.Id);
            }
            return ids;
        }

        /// <summary>
        /// This returns the id of the point nearest to (x, y) within radius, or -1 when there is
        /// none.
        /// </summary>
        public long findClosest(double x, double y, double radius)
        {
            long closest = -1;
            var closestDistance = double.MaxValue;
            foreach (var entry in Within(x, y, radius))
            {
                var distance = Distance(entry, x, y);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = entry.Id;
                }
            }
            return closest;
        }

        private IEnumerable<Entry> Within(double x, double y, double radius)
        {
            for (var row = Cell(y - radius); row <= Cell(y + radius); row++)
            {
                for (var col = Cell(x - radius); col <= Cell(x + radius); col++)
                {
                    List<Entry> entries;
                    if (!_cells.TryGetValue(row * _cellsPerRow + col, out entries))
                    {
                        continue;
                    }
                    foreach (var entry in entries)
                    {
                        if (Distance(entry, x, y) <= radius)
                        {
                            yield return entry;
                        }
                    }
                }
            }
        }

        private long Cell(double value)
        {
            return (long)Math.Floor(value / _cellSize);
        }

        private static double Distance(Entry entry, double x, double y)
        {
            var dx = entry.X - x;
            var dy = entry.Y - y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
