/*
 * Reads the chipping result table through ResFile, 500 records at a time, and keeps each record as
 * a Data object. Width, height and area are scaled from pixels to um by the scan's pixel size,
 * while both positions are kept as read. Every Data points to the one MetaData read from the
 * table's .md file.
 */
using System.Collections.Generic;
using System.IO;
using SysCoords;

namespace Persistence
{
    /// <summary>
    /// Chipping.flt, with its sizes turned from pixels into um by the scan's pixel size.
    /// </summary>
    public class ChippingRes
    {
        /// <summary>
        /// ResFile fills these fields by matching them to the .md column names, so renaming a field
        /// stops its column from loading. A field that has no column stays 0.
        /// </summary>
        private class RawChipping : ResIndex
        {
            public double x;
            public double y;
            public double ActualX;
            public double ActualY;
            public double width;
            public double height;
            public double area;
            public double reclassify;
            public double orgReclassify;
            /// <summary>
            /// zone is read as a float64 like every column and is truncated to int in Data, so 2.9
            /// becomes 2.
            /// </summary>
            public double zone;
        }

        public class Data
        {
            public long index;
            public WaferCoord position;
            public WaferCoord viewPosition;
            public double Width;
            public double Height;
            /// <summary>
            /// Area is scaled on both axes: 6 pixels at 2 by 2 um per pixel gives 24 um^2.
            /// </summary>
            public double Area;
            public double reclassify;
            public double orgReclassify;
            public int zone;
            public MetaData RecordData;
        }

        private readonly List<Data> _data = new List<Data>();

        public ChippingRes(string scanFolder, PixelSize pixelSize)
        {
            var filePath = Path.Combine(scanFolder, "Chipping.flt");
            var metaData = new MetaData(filePath + ".md");
            var resFile = new ResFile<RawChipping>(metaData, 500, filePath);
            var page = new RawChipping[500];
            // ReadNextPage returns 0 past the last record, which ends the loop. Only the first
            // count entries of page are new on each pass; entries after them still hold records
            // from an earlier page.
            for (var count = resFile.ReadNextPage(page); count > 0; count = resFile.ReadNextPage(page))
            {
                for (int i = 0; i < count; i++)
                {
                    var raw = page[i];
                    _data.Add(new Data
                    {
                        index = raw.index,
                        position = new WaferCoord(raw.x, raw.y),
                        viewPosition = new WaferCoord(raw.ActualX, raw.ActualY),
                        Width = raw.width * pixelSize.Sx,
                        Height = raw.height * pixelSize.Sy,
                        Area = raw.area * pixelSize.Sx * pixelSize.Sy,
                        reclassify = raw.reclassify,
                        orgReclassify = raw.orgReclassify,
                        zone = (int)raw.zone,
                        RecordData = metaData,
                    });
                }
            }
        }

        public IEnumerable<Data> Get => _data;
    }
}
