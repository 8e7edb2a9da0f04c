/*
 * Reads the defect tables of one scan result folder (surface, chipping and probe records), turns
 * them into defects placed on wafer and die, and writes one CSV row for each defect and each
 * usable image into the ADC subfolder. Main drives the run: HandleParams supplies the folder, the
 * table ids and two distances, and ReadSurfaceDefectsFromFile loads surface defects. Chipping and
 * probe records follow, then surface and chipping defects are linked into clusters and groups by
 * box gap within one die, and each is given its nearest bump or pad. Probe defects are appended
 * only after that, so they keep cluster and group -1 and no object. Rows go to a temp file that is
 * copied to Surface2Bump.csv, and any failure returns a negative code from ExitCodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Env;
using Persistence;
using SysCoords;

namespace ExportAdc
{
    internal class Program
    {
        /// <summary>
        /// Values Main returns to the process. Success is zero and every failure is negative; any
        /// exception caught in Main becomes UnknownError.
        /// </summary>
        private static class ExitCodes
        {
            public const int Success = 0;
            public const int InvalidArguments = -1;
            public const int CriticalFileIsMissing = -2;
            public const int InvalidDiePitch = -3;
            public const int UnknownError = -4;
        }

        /// <summary>
        /// One image reference for an output row: the image name, its type letter, its pixel size
        /// and the defect's pixel location in it, plus the same for the die reference image. Main
        /// reuses one working instance per defect and stores a copy for each image it accepts.
        /// </summary>
        private class AdcImageData
        {
            public string imageName;
            public PixelSize pixelSize;
            public DeltaPixel location;
            public char imageType;
            /// <summary>
            /// Stays -1 until Main sets it to the recipe that returned the image.
            /// </summary>
            public int RecipeId = -1;
            public string refImageName;
            public PixelSize refPixelSize;
            public DeltaPixel refLocation;
            
            /// <summary>
            /// Starts with empty names and zero sizes and offsets. imageType keeps the default
            /// char, and Main writes no row for an entry whose imageName is blank.
            /// </summary>
            public AdcImageData()
            {
                imageName = "";
                pixelSize = new PixelSize(0,0);
                location = new DeltaPixel(0,0);
                refImageName = "";
                refPixelSize = new PixelSize(0,0);
                refLocation = new DeltaPixel(0,0);
            }

            /// <summary>
            /// Because each copy is a separate object, Main can reassign the fields of its working
            /// instance for the next image without touching entries already stored in validImages.
            /// </summary>
            public AdcImageData(AdcImageData adcImageData)
            {
                imageName = adcImageData.imageName;
                imageType = adcImageData.imageType;
                pixelSize = new PixelSize(adcImageData.pixelSize);
                location = new DeltaPixel(adcImageData.location);
                RecipeId = adcImageData.RecipeId;
                refImageName = adcImageData.refImageName;
                refPixelSize = new PixelSize(adcImageData.refPixelSize);
                refLocation = new DeltaPixel(adcImageData.refLocation);
            }
        }

        /// <summary>
        /// One pad record, read page by page from Pad.flt or s_Pad.dat. MyObject takes its centre
        /// from ActualX and ActualY and scales width and height by the pixel size.
        /// </summary>
        private class RawPad : ResIndex
        {
            public double ActualX;
            public double ActualY;

            /// <summary>
            /// Multiplied by the pixel size when a MyObject is built from this pad.
            /// </summary>
            public double height;

            public double width;

            /// <summary>
            /// Truncated to int to give the object's class column.
            /// </summary>
            public double reclassify;

            public RawPad()
            {
                
            }
        };

        /// <summary>
        /// One bump record from Bumps.flt or s_Bumps.dat. MyObject uses x and y as the centre
        /// unchanged and scales only Radius by the pixel size.
        /// </summary>
        private class RawBump : ResIndex
        {
            public double x;
            public double y;
            public double Radius;
            public double reclassify;

            public RawBump()
            {
                x = 0;
                y = 0;
                Radius = 0;
                reclassify = 0;
            }

            /// <summary>
            /// Plain x, y and Radius with default number formatting. The CSV columns come from
            /// MyObject.toString, not from here.
            /// </summary>
            public override string ToString()
            {
                return $"{x},{y},{Radius}";
            }
        }

        /// <summary>
        /// A bump or pad that a defect can be attached to, holding centre, size scaled by the pixel
        /// size, and a class. MyDefect keeps the closest one and writes its six columns.
        /// </summary>
        private class MyObject
        {
            public MyObject(RawBump rawBump, double pixelSize)
            {
                X = rawBump.x;
                Y = rawBump.y;
                // A bump is treated as a square whose sides both equal the diameter. Radius 3 at
                // pixel size 0.5 gives Width and Height of 3.
                Width = Height = rawBump.Radius * 2 * pixelSize;
                _class = (int)rawBump.reclassify;
                IsPad = false;
            }

            public MyObject(RawPad rawPad, double pixelSize)
            {
                X = rawPad.ActualX;
                Y = rawPad.ActualY;
                // Pads keep separate sides, so Distance in MyDefect measures to a rectangle for
                // them rather than a circle.
                Width = rawPad.width * pixelSize;
                Height = rawPad.height * pixelSize;
                _class = (int)rawPad.reclassify;
                IsPad = true;
            }

            /// <summary>
            /// Written only as the last object column, BClass.
            /// </summary>
            private readonly int _class;
            public readonly bool IsPad;

            public double X { get; }
            public double Y { get; }
            public double Width { get; }
            public double Height { get; }

            /// <summary>
            /// Pads always report -1. For bumps this is the mean of Height and Width, and Width
            /// equals Height, which is twice Radius times pixelSize. So radius 2 with pixel size 1
            /// gives 4.
            /// </summary>
            public double Diameter
            {
                get
                {
                    if (IsPad)
                    {
                        return -1;
                    }
                    return (Height + Width) / 2;
                }
            }

            /// <summary>
            /// Six columns in the order of toStringHeader. For a pad the Diameter column shows
            /// -1.00.
            /// </summary>
            public string toString { get { return $"{X:F2},{Y:F2},{Diameter:F2},{Width:F2},{Height:F2},{_class}"; } }

            /// <summary>
            /// Zero values in the same six columns, used when a defect has no object so that every
            /// row keeps the same column count.
            /// </summary>
            public static string toStringNull { get { return $"{0:F2},{0:F2},{0:F2},{0:F2},{0:F2},{0}"; } }

            public static string toStringHeader
            {
                get { return $"Bx, By, Diameter, Obj Width, Obj Height, BClass"; }
            }
        }

        /// <summary>
        /// One surface defect record from Surface.flt. MyDefect uses ActualX and ActualY as the box
        /// centre, scales BoxWidth, BoxHeight and BlobFeretMax by the pixel size, and scales area
        /// by its square.
        /// </summary>
        private class RawSurface : ResIndex
        {
            public double x;
            public double y;

            public double recipe;

            public double ActualX;
            public double ActualY;
            public double BlobFeretMax;
            public double BoxWidth;
            public double BoxHeight;
            public double area;
            /// <summary>
            /// A negative value marks an offline class. MyDefect then uses its absolute value as
            /// OfflineClass and orgReclassify as ScanClass.
            /// </summary>
            public double reclassify;
            public double orgReclassify;
            public double zone;

            public RawSurface()
            {
                x = 0;
                y = 0;
                BlobFeretMax = 0;
                BoxWidth = 0;
                BoxHeight = 0;
                reclassify = 0;
            }
        };

        /// <summary>
        /// One probe record from Prob.flt. Unlike surface records, MyDefect uses width, height and
        /// PMAbsoluteMicArea as they are, without pixel scaling.
        /// </summary>
        private class RawProb : ResIndex
        {
            public double x;
            public double y;

            public double recipe;

            public double ActualX;
            public double ActualY;
            public double reclassify;
            public double orgReclassify;
            public double zone;
            public double ObjectsNb;
            public double PMAbsoluteMicArea;
            public double Proximity2Left;
            public double Proximity2Right;
            public double Proximity2Top;
            public double Proximity2Down;
            public double height;
            public double width;

            public RawProb()
            {
                x = 0;
                y = 0;
                reclassify = 0;
                // These start at -1 rather than 0, the same no-value marker MyDefect gives its PM
                // fields for other record types.
                ObjectsNb = -1;
                PMAbsoluteMicArea = -1;
            }
        };

        /// <summary>
        /// Axis-aligned box stored as four edges and built from a centre and size. Top is the
        /// smaller y edge. Centre (10,20) with width 4 and height 6 gives left 8, right 12, top 17
        /// and bottom 23.
        /// </summary>
        private class Rect
        {
            private double _top;
            private double _right;
            private double _bottom;
            private double _left;

            /// <summary>
            /// Protected, so only a subclass such as MyDefect builds a box from a centre and size.
            /// </summary>
            protected Rect(double x, double y, double width, double height)
            {
                _top = y - height / 2;
                _bottom = y + height / 2;
                _left = x - width / 2;
                _right = x + width / 2;
            }

            public Rect(Rect rect)
            {
                _top = rect._top;
                _bottom = rect._bottom;
                _left = rect._left;
                _right = rect._right;
            }

            /// <summary>
            /// Centre and size are derived back from the edges, so they stay consistent after Union
            /// changes an edge.
            /// </summary>
            public double y => (_top + _bottom) / 2;
            public double x => (_left + _right) / 2;
            public double height => _bottom - _top;
            public double width => _right - _left;
            public double Top => _top;
            public double Left => _left;
            public double Bottom => _bottom;
            public double Right => _right;

            /// <summary>
            /// Distance from a point to the box, 0 when the point is inside. On each axis the two
            /// edge offsets have a negative product only when the point lies strictly between the
            /// edges, which gives 0 for that axis; otherwise the nearer edge's offset is used. A
            /// box over x 8..12 and y 17..23 with point (15,25) gives xd 3, yd 2 and a result of
            /// about 3.61.
            /// </summary>
            public double Distance(double x, double y)
            {
                var dy = _top - y;
                var dy2 = _bottom - y;
                var yd = (dy * dy2 < 0.0 ? 0 : Math.Min(Math.Abs(dy), Math.Abs(dy2)));
                var dx = _left - x;
                var dx2 = _right - x;
                var xd = (dx * dx2 < 0.0 ? 0 : Math.Min(Math.Abs(dx), Math.Abs(dx2)));
                return Math.Sqrt(xd * xd + yd * yd);
            }

            /// <summary>
            /// Smallest box holding both inputs. A new box is built, so neither input is changed.
            /// </summary>
            public static Rect Union(Rect left, Rect right)
            {
                var res = new Rect(left);
                res._right = Math.Max(res._right, right._right);
                res._bottom = Math.Max(res._bottom, right._bottom);
                res._left = Math.Min(res._left, right._left);
                res._top = Math.Min(res._top, right._top);
                return res;
            }
        }

        /// <summary>
        /// One output defect: a box from its source record plus die position, scan and offline
        /// classes, cluster and group ids, the nearest bump or pad, and the probe-mark fields. Its
        /// three constructors map surface, chipping and probe records onto the same columns.
        /// </summary>
        private class MyDefect : Rect
        {
            /// <summary>
            /// Comes from DefectIdCalculator, using the record number within its table.
            /// </summary>
            public int _defectId;
            public double _Length;
            public MyObject _obj;
            public DieCoord _dieCoord;
            public DisplayIndex _displayDieIndex;
            public int OfflineClass;
            public int ScanClass;
            public int ClusterId;
            public int GroupId;
            public double area;
            public WaferCoord _waferCoord;
            public int zone;
            public string FileType;
            public int PMObjectsNb;
            public int PMAbsoluteMicArea;
            public int PMProximityX;
            public int PMProximityY;

            /// <summary>
            /// Box and length are scaled by pixelSize and area by its square. BoxWidth 10 at pixel
            /// size 0.5 gives width 5, and area 40 gives 10.
            /// </summary>
            public MyDefect(RawSurface rawSurface, double pixelSize, 
                WaferCoord waferCoord, 
                DieCoordTranslator dieCoordTranslator, 
                int defectId, 
                string fileType) :
                base(rawSurface.ActualX, rawSurface.ActualY, rawSurface.BoxWidth * pixelSize, rawSurface.BoxHeight * pixelSize)
            {
                _defectId = defectId;
                _Length = rawSurface.BlobFeretMax * pixelSize;
                _waferCoord = waferCoord;
                _dieCoord = dieCoordTranslator.DieCoord(waferCoord);
                _displayDieIndex = dieCoordTranslator.DisplayIndex(waferCoord);
                // Reclassify -7 gives OfflineClass 7 with ScanClass taken from orgReclassify. A
                // value of 0 or more gives OfflineClass 0 with ScanClass equal to reclassify. The
                // other two constructors follow the same rule.
                if ((int)rawSurface.reclassify < 0)
                {
                    OfflineClass = Math.Abs((int)rawSurface.reclassify);
                    ScanClass = (int)rawSurface.orgReclassify;
                }
                else
                {
                    OfflineClass = 0;
                    ScanClass = (int)rawSurface.reclassify;
                }
                // These stay -1 until clustering and grouping assign ids. Any defect they never
                // reach keeps -1, and Main then reads the zero entries that groupArea and
                // groupLength hold for key -1.
                ClusterId = -1;
                GroupId = -1;
                area = rawSurface.area * pixelSize * pixelSize;
                zone = (int)rawSurface.zone;
                FileType = fileType;
                // Surface records carry no probe-mark data, so -1 marks these columns as empty.
                PMObjectsNb = -1;
                PMAbsoluteMicArea = -1;
                PMProximityX = -1;
                PMProximityY = -1;
            }

            /// <summary>
            /// Main builds ChippingRes with the pixel size, so size and area are used here without
            /// further scaling. Length is the larger side.
            /// </summary>
            public MyDefect(ChippingRes.Data res, DieCoordTranslator dieCoordTranslator, int defectId, string fileType) : base(res.viewPosition.X, res.viewPosition.Y, res.Width, res.Height)
            {
                _defectId = defectId;
                _Length = Math.Max(res.Width, res.Height);
                _waferCoord = res.viewPosition;
                _dieCoord = dieCoordTranslator.DieCoord(_waferCoord);
                // The box and die coordinate come from viewPosition, but the display index comes
                // from res.position.
                _displayDieIndex = dieCoordTranslator.DisplayIndex(res.position);
                if ((int)res.reclassify < 0)
                {
                    OfflineClass = Math.Abs((int)res.reclassify);
                    ScanClass = (int)res.orgReclassify;
                }
                else
                {
                    OfflineClass = 0;
                    ScanClass = (int)res.reclassify;
                }
                ClusterId = -1;
                GroupId = -1;
                area = res.Area;
                zone = res.zone;
                FileType = fileType;
                PMObjectsNb = -1;
                PMAbsoluteMicArea = -1;
                PMProximityX = -1;
                PMProximityY = -1;
            }

            /// <summary>
            /// The caller computes the die coordinate and display index, and the wafer coordinate
            /// is read back from the die coordinate.
            /// </summary>
            public MyDefect(RawProb rawProb, 
                DieCoord dieCoord, 
                DisplayIndex displayIndex, 
                int defectId, 
                string fileType) : 
                base(rawProb.ActualX, rawProb.ActualY, rawProb.width, rawProb.height)
            {
                _defectId = defectId;
                _Length = Math.Max(rawProb.width, rawProb.height);
                _waferCoord = dieCoord.WaferCoord;
                _dieCoord = dieCoord;
                _displayDieIndex = displayIndex;
                if ((int)rawProb.reclassify < 0)
                {
                    OfflineClass = Math.Abs((int)rawProb.reclassify);
                    ScanClass = (int)rawProb.orgReclassify;
                }
                else
                {
                    OfflineClass = 0;
                    ScanClass = (int)rawProb.reclassify;
                }
                ClusterId = -1;
                GroupId = -1;
                // Area is the probe-mark area as recorded, not multiplied by the pixel size the
                // way surface area is.
                area = rawProb.PMAbsoluteMicArea;
                zone = (int)rawProb.zone;
                FileType = fileType;
                PMObjectsNb = (int)rawProb.ObjectsNb;
                PMAbsoluteMicArea = (int)rawProb.PMAbsoluteMicArea;
                // Proximity is the nearer side on each axis, truncated to int. Left 5.7 and right
                // 3.2 give 3.
                PMProximityX = (int)Math.Min(rawProb.Proximity2Left, rawProb.Proximity2Right); 
                PMProximityY = (int)Math.Min(rawProb.Proximity2Top, rawProb.Proximity2Down); 
            } 

            public double Length => _Length;

            /// <summary>
            /// Returns 0 when no object was attached. That is always the case for probe defects,
            /// since they join the list after the object match.
            /// </summary>
            public double DistanceFromObj
            {
                get
                {
                    if (_obj == null)
                    {
                        return 0;
                    }
                    return Distance(_obj);
                }
            }

            /// <summary>
            /// For a pad this is the gap from the defect centre to the pad rectangle, 0 when the
            /// centre lies inside it. For a bump it is the gap from the defect box to the bump
            /// centre less the bump radius, floored at 0. A pad at (0,0) with width 4 and height 2
            /// against defect centre (5,3) gives x_dist 3, y_dist 2 and about 3.61.
            /// </summary>
            public double Distance(MyObject obj)
            {
                if (obj.IsPad)
                {
                    var x_dist = Math.Max(Math.Abs(x - obj.X) - obj.Width / 2, 0.0);
                    var y_dist = Math.Max(Math.Abs(y - obj.Y) - obj.Height / 2, 0.0);
                    return Math.Sqrt(x_dist * x_dist + y_dist * y_dist);
                }
                else
                {
                    return Math.Max(Distance(obj.X, obj.Y) - obj.Diameter / 2, 0);
                }
            }

            /// <summary>
            /// Box gap, taken as the least of eight corner distances: each corner of one box
            /// measured to the other box. If a corner of either box lies inside the other, the
            /// result is 0. Boxes over x 0..2 and x 5..7 with the same y range give 3. The
            /// double.MaxValue seed only starts the chain of Min calls.
            /// </summary>
            public static double Distance(MyDefect defect1, MyDefect defect2)
            {
                return Math.Min(Math.Min(Math.Min(Math.Min(Math.Min(Math.Min(Math.Min(Math.Min(double.MaxValue,
                            defect2.Distance(defect1.Right, defect1.Top)),
                        defect2.Distance(defect1.Left, defect1.Top)),
                        defect2.Distance(defect1.Right, defect1.Bottom)),
                        defect2.Distance(defect1.Left, defect1.Bottom)),
                        defect1.Distance(defect2.Right, defect2.Top)),
                        defect1.Distance(defect2.Left, defect2.Top)),
                        defect1.Distance(defect2.Right, defect2.Bottom)),
                        defect1.Distance(defect2.Left, defect2.Bottom));
            }

            public double Distance(MyDefect defect)
            {
                return Distance(this, defect);
            }

            /// <summary>
            /// Keeps whichever of the current and the new object is closer by Distance(MyObject).
            /// On a tie the current one stays.
            /// </summary>
            public void mergeObject(MyObject obj)
            {
                if (_obj == null)
                {
                    _obj = obj;
                }
                else if (Distance(obj) < Distance(_obj))
                {
                    _obj = obj;
                }
            }

            /// <summary>
            /// Die edge value less half the box size, floored at 0. EdgeX 10 with width 4 gives 8,
            /// and EdgeDist is the smaller of the two axes.
            /// </summary>
            public double EdgeDistX => Math.Max(_dieCoord.EdgeX - width / 2, 0.0);
            public double EdgeDistY => Math.Max(_dieCoord.EdgeY - height / 2, 0.0);
            public double EdgeDist => Math.Min(EdgeDistX, EdgeDistY);
            public GridIndex GridIndex => _dieCoord.Index;
            /// <summary>
            /// Columns must stay in the order of toStringHeader. Main appends the group, bump,
            /// angle and image columns after them.
            /// </summary>
            public string toString
            {
                get
                {
                    // A defect without an object gets the zero placeholder columns so its row
                    // keeps the same width.
                    string objStr = _obj == null ? MyObject.toStringNull : _obj.toString;
                    return $"{_defectId},{FileType}" +
                             $",{x:F2},{y:F2}" +
                             $",{Length:F2},{DistanceFromObj:F2},{objStr}" + 
                             $",{_dieCoord.Col},{_dieCoord.Row},{_dieCoord.X:F2},{_dieCoord.Y:F2},{width:F2},{height:F2},{EdgeDistX:F2},{EdgeDistY:F2}" +
                             $",{ScanClass},{OfflineClass},{ClusterId},{GroupId},{zone},{area}"+
                             $",{PMObjectsNb},{PMAbsoluteMicArea},{PMProximityX},{PMProximityY}";
                }
            }

            /// <summary>
            /// Embeds MyObject's header so the six object columns line up with objStr in toString.
            /// </summary>
            public static string toStringHeader
            {
                get
                {
                    return $"DefectId,FileType, Sx, Sy, Length, BoxDist,{MyObject.toStringHeader}" +
                           $", Col, Row, iX, iY, width, height, EdgeX, EdgeY"+
                           $", SClass, OClass, ClusterId, GroupId, Zone, Area" +
                           $", PMObjectsNb, PMAbsoluteMicArea, PMProximityX, PMProximityY";
                }
            }
        };
        /// <summary>
        /// Plain holder for a defect id, column, row and offline class.
        /// </summary>
        public class ProbMarkDefect
        {
            public ProbMarkDefect(int defectId, int col, int row, int oClass)
            {
                DefectId = defectId;
                Col = col;
                Row = row;
                OClass = oClass;
            }

            public int DefectId { get; set; }
            public int Col { get; set; }
            public int Row { get; set; }
            public int OClass { get; set; }
        }

        /// <summary>
        /// Returns an ExitCodes value. Any exception thrown during the run, including one from
        /// argument parsing, is printed to standard output and returned as UnknownError.
        /// </summary>
        private static int Main(string[] args)
        {
            try
            {
                string scanResultPath;
                Dictionary<string, int> tablesToIdsDict;
                double clusteringDist;
                double connectedDist;
                // Distances that are not given stay at -1, which turns clustering or grouping off
                // below.
                if (!HandleParams(args, out scanResultPath, out tablesToIdsDict, out clusteringDist, out connectedDist))
                {
                    Console.Error.WriteLine("(-1) - Failed to process arguments list");
                    return ExitCodes.InvalidArguments;
                }

                // The tick count gives this run's temp file its own name.
                var calcId = DateTime.Now.Ticks.ToString();
                var adcPath = Path.Combine(scanResultPath, "ADC");
                var outTempFile = Path.Combine(adcPath, "Surface2Bump_" + calcId + ".tmp");
                var outFile = Path.Combine(adcPath, "Surface2Bump.csv");

                // The old CSV is removed first, so a run that fails before the copy at the end
                // leaves no Surface2Bump.csv behind.
                if (File.Exists(outFile))
                {
                    File.Delete(outFile);
                }
                if (File.Exists(outTempFile))
                {
                    File.Delete(outTempFile);
                }

                // Surface.flt is optional, so whether it exists is checked only later, when its
                // records are loaded.
                var surfaceDefectsFileUtil = new LanvonoInspectionFileUtil(scanResultPath, "Surface.flt");
                var productInfoFileUtil = new LanvonoFileUtil(scanResultPath, "ProductInfo.ini");
                if (!productInfoFileUtil.Exists())
                {
                    Console.Error.WriteLine($"Critical file missing: {productInfoFileUtil.FilePath}");
                    return ExitCodes.CriticalFileIsMissing;
                }

                var recipeFileUtil = new LanvonoFileUtil(scanResultPath, "Recipe.ini");
                if (!recipeFileUtil.Exists())
                {
                    Console.Error.WriteLine($"Critical file missing: {recipeFileUtil.FilePath}");
                    return ExitCodes.CriticalFileIsMissing;
                }

                var dieCoordTranslator = new DieCoordTranslator(scanResultPath);
                // The die pitch also caps the hash search radius used by clustering and grouping.
                if (dieCoordTranslator.DiePitchX < 0 || dieCoordTranslator.DiePitchY < 0)
                {
                    Console.Error.WriteLine($"Invalid parameters read from file XDieIndex and YDieIndex must be positive");
                    return ExitCodes.InvalidDiePitch;
                }

                double pixelSize;
                // Without a pixel size no size or area can be scaled, so the run ends here.
                if (!double.TryParse(IniFileHelper.ReadValue("General", "Scan2DPixelSize", productInfoFileUtil.FilePath), out pixelSize))
                {
                    Console.Error.WriteLine("Failed to read Scan2DPixelSize from ProductInfo.ini");
                    Console.WriteLine("Exit...");
                    return ExitCodes.UnknownError;
                }
                // One buffer is reused for every page of surface records.
                var rawSurfaces = new RawSurface[1000];

                var surfaceData = new List<MyDefect>();

                if (!surfaceDefectsFileUtil.Exists())
                {
                    Console.WriteLine("MyRes-Info - No Surface defects found at : " + surfaceDefectsFileUtil.FilePath);
                }
                else
                {
                    // The table id comes from the first mapping name that contains "surface",
                    // ignoring case. If no name matches, First throws and the run ends with
                    // UnknownError.
                    string surfaceTableName = tablesToIdsDict.Keys.First(e => e.ToLower().Contains("surface"));

                    ReadSurfaceDefectsFromFile(surfaceDefectsFileUtil, rawSurfaces, pixelSize, dieCoordTranslator, surfaceData, tablesToIdsDict[surfaceTableName], "surface.flt");                       
                }

                var chippingFilePath = Path.Combine(scanResultPath, "Chipping.flt");
                if (!File.Exists(chippingFilePath))
                {
                    Console.WriteLine("MyRes-Info - No Chipping defects found at : " + chippingFilePath);
                }
                else
                {
                    string chippingTableName = tablesToIdsDict.Keys.First(e => e.ToLower().Contains("chipping"));
                    // Ids for chipping defects come from the table whose name contains "chipping",
                    // found the same way.
                    var defectIdCalculator = new DefectIdCalculator(tablesToIdsDict[chippingTableName]);
                    var chippingRes = new ChippingRes(scanResultPath, new PixelSize(pixelSize, pixelSize));
                    foreach (var data in chippingRes.Get)
                    {
                        // The record number is the byte index divided by the record pitch, as for
                        // surface and probe records.
                        var defect = new MyDefect(data, dieCoordTranslator, defectIdCalculator.GetRecordId((int)data.index / data.RecordData.RecordPitch), "Chipping.flt");
                        surfaceData.Add(defect);
                    }
                }

                var probeFile = Path.Combine(scanResultPath, "Prob.flt");
                var probeData = new List<MyDefect>();
                if (!File.Exists(probeFile))
                {
                    Console.WriteLine("MyRes-Info - No Probe defects found at : " + probeFile);
                }
                else
                {
                    var probeTableName = tablesToIdsDict.Keys.First(e => e.ToLower().Contains("prob"));
                    var defectIdCalculator = new DefectIdCalculator(tablesToIdsDict[probeTableName]);
                    var probeMetaData = new MetaData(Path.Combine(scanResultPath, "Prob.flt.md"));// should not be hardcoded
                    var rawProbs = new RawProb[1000];
                    var probeResFile = new ResFile<RawProb>(probeMetaData, 500, probeFile);
                    // Pages are read into the reused array until ReadNextPage returns 0. Only the
                    // first count entries of each page are new.
                    int count = probeResFile.ReadNextPage(rawProbs);
                    while (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            var probe = rawProbs[i];
                            var waferCoord = new WaferCoord(probe.ActualX, probe.ActualY);
                            var dieCoord = dieCoordTranslator.DieCoord(waferCoord);
                            var displayIndex = dieCoordTranslator.DisplayIndex(waferCoord);
                            // The record number is the byte index divided by the record pitch.
                            // Index 1200 with pitch 40 gives record 30.
                            var defect = new MyDefect(probe, dieCoord, displayIndex, defectIdCalculator.GetRecordId((int)probe.index / probeMetaData.RecordPitch), "Prob.flt");
                            probeData.Add(defect);
                        }
                        count = probeResFile.ReadNextPage(rawProbs);
                    }
                }

                #region Clustering

                // Cluster member lists, indexed by cluster id. Each defect is added to the hash
                // before the query, so it finds itself, but its ClusterId is still -1 at that
                // point and it adds nothing.
                List<LinkedList<int>> ClusterMap = new List<LinkedList<int>>(0);

                // Clustering runs only for a positive cld. Otherwise every ClusterId stays -1.
                if (clusteringDist > 0)
                {
                    var surfHash = new C2dHash(100, 1000000);

                    for (int si = 0; si < surfaceData.Count; si++)
                    {
                        surfHash.add(surfaceData[si].x, surfaceData[si].y, si);
                            
                        // As for grouping, the hash radius adds 100 to clusteringDist, so candidates
                        // whose centres are far apart but whose box edges come within
                        // clusteringDist are still found. The radius is capped at the larger die
                        // pitch; the exact edge-to-edge distance below is the real test.
                        List<long> res = surfHash.find(surfaceData[si].x, surfaceData[si].y, Math.Min(clusteringDist + 100, Math.Max(dieCoordTranslator.DiePitchX, dieCoordTranslator.DiePitchY)));

                        // Sorting the indices means the cluster of the earliest-loaded close
                        // neighbour becomes the one the others are merged into.
                        res.Sort();

                        int current_cluster = -1;
                        for (int i = 0; i < res.Count; i++)
                        {
                            // Defects on different dies never share a cluster, however close they
                            // are.
                            if (!surfaceData[(int)res[i]]._dieCoord.IsSameDie(surfaceData[si]._dieCoord)) { continue; }

                            if (surfaceData[(int)res[i]].Distance(surfaceData[si]) <= clusteringDist)
                            {
                                int cluster_of_processed_res = surfaceData[(int)res[i]].ClusterId;

                                // If defect 5 is close to defect 1 in cluster 0 and to defect 3 in
                                // cluster 2, it takes cluster 0, moves the members of cluster 2
                                // into list 0 with id 0, and then joins list 0 itself.
                                if (cluster_of_processed_res >= 0)
                                {
                                    if (current_cluster < 0)
                                    {
                                        current_cluster = cluster_of_processed_res;
                                    }
                                    if (cluster_of_processed_res != current_cluster)
                                    {
                                        if (ClusterMap[cluster_of_processed_res] != null)
                                        {
                                            // The members are relabelled and joined to the
                                            // current list, so a later relabel of the current
                                            // cluster reaches them too.
                                            foreach (var index in ClusterMap[cluster_of_processed_res])
                                            {
                                                surfaceData[index].ClusterId = current_cluster;
                                                ClusterMap[current_cluster].AddFirst(index);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // A defect with no clustered neighbour opens a new cluster whose id is its
                        // list index.
                        if (current_cluster < 0)
                        {
                            current_cluster = ClusterMap.Count;
                            ClusterMap.Add(new LinkedList<int>());
                        }
                        ClusterMap[current_cluster].AddFirst(si);
                        surfaceData[si].ClusterId = current_cluster;
                    }
                }
                #endregion Clustering

                #region Grouping

                // The entries for key -1 give zero area and length to every defect left out of
                // grouping, including all probe defects.
                Dictionary<int, double> groupArea = new Dictionary<int, double>();
                Dictionary<int, double> groupLength = new Dictionary<int, double>();
                groupArea[-1] = 0;
                groupLength[-1] = 0;
                List<LinkedList<int>> GroupMap = new List<LinkedList<int>>(0);

                // Uses the same merge scheme as clustering, but with connectedDist and writing
                // GroupId and GroupMap. It runs only for a positive cd.
                if (connectedDist > 0)
                {
                    var surfHash = new C2dHash(100, 1000000);

                    for (int si = 0; si < surfaceData.Count; si++)
                    {
                        surfHash.add(surfaceData[si].x, surfaceData[si].y, si);

                            List<long> res = surfHash.find(surfaceData[si].x, surfaceData[si].y, Math.Min(connectedDist + 100, Math.Max(dieCoordTranslator.DiePitchX, dieCoordTranslator.DiePitchY)));

                            res.Sort();

                            int current_group = -1;
                            foreach (var queryResult in res)
                            {
                                if (!surfaceData[(int)queryResult]._dieCoord.IsSameDie(surfaceData[si]._dieCoord)) { continue; }
                                if (surfaceData[(int)queryResult].Distance(surfaceData[si]) > connectedDist) { continue; }

                                #region Process close items
                                int groupFromResults = surfaceData[(int)queryResult].GroupId;

                                if (groupFromResults >= 0)
                                {
                                    if (current_group < 0)
                                    {
                                        current_group = groupFromResults;
                                    }
                                    if (groupFromResults != current_group)
                                    {
                                        if (GroupMap[groupFromResults] != null)
                                        {
                                            foreach (var index in GroupMap[groupFromResults])
                                            {
                                                surfaceData[index].GroupId = current_group;
                                                GroupMap[current_group].AddFirst(index);
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        if (current_group < 0)
                        {
                            current_group = GroupMap.Count;
                            GroupMap.Add(new LinkedList<int>());
                        }
                        GroupMap[current_group].AddFirst(si);
                        surfaceData[si].GroupId = current_group;
                    }

                    // Group totals are keyed by the group index. A group merged into another keeps
                    // its old list and a total of its own, but no defect carries its id any more.
                    for (int i = 0; i < GroupMap.Count; i++)
                    {
                        // Group area is the sum of the member areas, which are already in scaled
                        // units.
                        groupArea[i] = GroupMap[i].Sum(defectIndex => surfaceData[defectIndex].area);

                        // Group extent is taken from the member box edges, with the lower edges
                        // clamped at 0, and length is the larger extent. Boxes over x 10..14 and x
                        // 20..30 with y 5..8 give 20.
                        double xMin = Math.Max(0, GroupMap[i].Min(e => surfaceData[e].x - surfaceData[e].width / 2));
                        double xMax = GroupMap[i].Max(e => surfaceData[e].x + surfaceData[e].width / 2);
                        double yMin = Math.Max(0, GroupMap[i].Min(e => surfaceData[e].y - surfaceData[e].height / 2));
                        double yMax = GroupMap[i].Max(e => surfaceData[e].y + surfaceData[e].height / 2);

                        groupLength[i] = Math.Max(xMax - xMin, yMax - yMin);
                    }
                }

                #endregion Grouping

                var objs = new List<MyObject>();

                // Summed over bumps from both bump files, so the average below covers both.
                double bumpDiameterSum = 0;
                var bumpFile = new LanvonoInspectionFileUtil(scanResultPath, "Bumps.flt");
                var bumpDataFile = new LanvonoInspectionFileUtil(scanResultPath, "s_Bumps.dat");
                // If both bump files exist, records from both are added.
                if (bumpFile.Exists() || bumpDataFile.Exists())
                {
                    var rawBumps = new RawBump[1000];
                    if (bumpFile.Exists())
                    {
                        var bumpResFile = new ResFile<RawBump>(new MetaData(bumpFile.MdFilePath), 500, bumpFile.FilePath);
                        Console.WriteLine("MyRes-Info - Bump Defect Count : " + bumpResFile.Size);

                        var count = bumpResFile.ReadNextPage(rawBumps);
                        while (count > 0)
                        {
                            for (int i = 0; i < count; ++i)
                            {
                                var obj = new MyObject(rawBumps[i], pixelSize);
                                bumpDiameterSum += obj.Diameter;
                                objs.Add(obj);
                            }
                            count = bumpResFile.ReadNextPage(rawBumps);
                        }
                    }
                    if (bumpDataFile.Exists())
                    {
                        var bumpDataResFile = new ResFile<RawBump>(new MetaData(bumpDataFile.MdFilePath), 500, bumpDataFile.FilePath);
                        Console.WriteLine("MyRes-Info - Bump Data Count : " + bumpDataResFile.Size);

                        var count = bumpDataResFile.ReadNextPage(rawBumps);
                        while (count > 0)
                        {
                            for (int i = 0; i < count; ++i)
                            {
                                var obj = new MyObject(rawBumps[i], pixelSize);
                                bumpDiameterSum += obj.Diameter;
                                objs.Add(obj);
                            }
                            count = bumpDataResFile.ReadNextPage(rawBumps);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("MyRes-Info - No Bump Metrology data at " + scanResultPath);
                }

                var padFile = new LanvonoInspectionFileUtil(scanResultPath, "Pad.flt");
                var padDataFile = new LanvonoInspectionFileUtil(scanResultPath, "s_Pad.dat");

                if (padFile.Exists() || padDataFile.Exists())
                {
                    var rawPads = new RawPad[1000];
                    if (padFile.Exists())
                    {
                        var padResFile = new ResFile<RawPad>(new MetaData(padFile.MdFilePath), 500, padFile.FilePath);
                        var count = padResFile.ReadNextPage(rawPads);
                        while (count > 0)
                        {
                            for (int i = 0; i < count; ++i)
                            {
                                // Pads have no diameter, so they add nothing to the diameter sum.
                                objs.Add(new MyObject(rawPads[i], pixelSize));
                            }
                            count = padResFile.ReadNextPage(rawPads);
                        }
                    }
                    if (padDataFile.Exists())
                    {
                        var padDataResFile = new ResFile<RawPad>(new MetaData(padDataFile.MdFilePath), 500, padDataFile.FilePath);
                        Console.WriteLine("MyRes-Info - Pad Data Count : " + padDataResFile.Size);

                        var count = padDataResFile.ReadNextPage(rawPads);
                        while (count > 0)
                        {
                            for (int i = 0; i < count; ++i)
                            {
                                objs.Add(new MyObject(rawPads[i], pixelSize));
                            }
                            count = padDataResFile.ReadNextPage(rawPads);
                        }
                    }
                }
                else
                {
                    Console.WriteLine("MyRes-Info - No Pad Metrology data at " + scanResultPath);
                }

                // Each surface or chipping defect is matched to the object that findClosest
                // returns near its centre. A negative index means none was found, and the defect
                // keeps no object.
                if (objs.Count > 0)
                {
                    var objectHash = new C2dHash(100, 1000000);
                    for (int i = 0; i < objs.Count; ++i)
                    {
                        objectHash.add(objs[i].X, objs[i].Y, i);
                    }
                    for (int i = 0; i < surfaceData.Count; ++i)
                    {
                        var surface = surfaceData[i];
                        var objectIndex = objectHash.findClosest(surface.x, surface.y, 1000);
                        if (objectIndex >= 0)
                        {
                            surface.mergeObject(objs[(int)objectIndex]);
                        }
                    }
                }

                // DieAlignment.dat is checked only after all defects are loaded, but its absence
                // still ends the run before any output is written.
                var dieAlignmentPath = Path.Combine(scanResultPath, "DieAlignment.dat");
                if(!File.Exists(dieAlignmentPath))
                {
                    Console.Error.WriteLine("Critical file is missing: " + dieAlignmentPath);
                    return ExitCodes.CriticalFileIsMissing;
                }

                // These readers supply the image lookups, the chuck coordinates and the die
                // alignment that the row loop uses.
                var scanData = new ScanData(scanResultPath, "EN-US");
                var alignment = new Alignment(scanResultPath);
                var revisitIndex = new RevisitImageList(scanResultPath, false);
                var onlineIndex = new OnlineImageList(scanResultPath, scanData.pixelSize);
                var dieAlign = new DieAlign(scanResultPath);

                if (!Directory.Exists(adcPath))
                {
                    Directory.CreateDirectory(adcPath);
                }

                // Probe defects join only now, after clustering, grouping and the object match, so
                // they are written with ids -1, zero group values and no object.
                if (probeData != null && probeData.Count > 0)
                {
                    surfaceData.AddRange(probeData);
                }

                // This is the mean Diameter over the bumps, pads left out. It is written as
                // BumpAvgD, and it is 0 when no bumps were read.
                var bumpCount = objs.Count(e => !e.IsPad);
                var bumpAvgDiameter = bumpCount > 0 ? bumpDiameterSum / bumpCount : 0;

                // Recipe ids for the image lookups come from DefectLut.dat when it exists, and
                // from EmptyDefectLut otherwise.
                IDefectLut defectLut = new EmptyDefectLut();
                if (File.Exists(Path.Combine(scanResultPath, "DefectLut.dat")))
                {
                    defectLut = new DefectLut(scanResultPath);
                }

                // The header must match the row format below: the defect columns, then the group,
                // bump and angle columns, then the image columns.
                using (var output = new StreamWriter(outTempFile, false, Encoding.UTF8, 4096))
                {
                    output.WriteLine(MyDefect.toStringHeader
                        + ",GroupArea,GroupLength,GroupEdgeDist,BumpAvgD,Degrees,"
                        + "Recipe,ImageName,ImageType,PixelSize,ImageX,ImageY,"
                        + "RefPixelSize,RefImageX,RefImageY");

                    // Cleared for each defect, so it holds only that defect's accepted images.
                    var validImages = new List<AdcImageData>();
                    for (int i = 0; i < surfaceData.Count; ++i)
                    {
                        // GroupId -1 reads the zero entries that were set before grouping.
                        var defectGroupArea = groupArea[surfaceData[i].GroupId];
                        var surface = surfaceData[i];
                        var edgeDist = surface.EdgeDist;
                        var defectGroupLength = groupLength[surfaceData[i].GroupId];

                        var defectWaferCoord = new WaferCoord(surface.x, surface.y);
                        validImages.Clear();
                        var imagesData = new List<RevisitImageData>();

                        // The recipe is looked up by the defect's stored wafer coordinate, and
                        // each image lookup is told that recipe.
                        int recipeId = defectLut.Get(surface._waferCoord).RecipeId;

                        int revisitColorRecipe;
                        var colorData = revisitIndex.GetColorImageData(defectWaferCoord, recipeId, out revisitColorRecipe);
                        if (colorData != null)
                        {
                            imagesData.Add(colorData);
                        }

                        int revisitGreyRecipe;
                        var greyData = revisitIndex.GetGreyImageData(defectWaferCoord, recipeId, out revisitGreyRecipe);
                        if (greyData != null)
                        {
                            imagesData.Add(greyData);
                        }

                        // The reference location is the die-relative position divided by the
                        // reference pixel size. Die X 50 with Sx 0.5 gives 100.
                        var newImageData = new AdcImageData
                        {
                            refImageName = "Reference",
                            refPixelSize = dieAlign.RefPixelSize,
                        };
                        newImageData.refLocation = new DeltaPixel((surface._dieCoord.X / newImageData.refPixelSize.Sx),
                                                                    (surface._dieCoord.Y / newImageData.refPixelSize.Sy));
                        foreach (var data in imagesData)
                        {
                            newImageData.imageName = Path.GetFileName(data.FileName);
                            // Revisit images that are neither colour nor grey are skipped before
                            // anything is stored.
                            if (data.isColor)
                            {
                                newImageData.imageType = 'C';
                                newImageData.RecipeId = revisitColorRecipe;
                            }
                            else if (data.isGrayRevisit)
                            {
                                newImageData.imageType = 'B';
                                newImageData.RecipeId = revisitGreyRecipe;
                            }
                            else
                            {
                                continue;
                            }
                            newImageData.pixelSize = data.PixelSize;
                            
                            // Pixel location in the revisit image is the wafer offset from the
                            // image position divided by the pixel size, plus half the image size.
                            // An offset of 10 with Sx 0.5 and image width 1000 gives 520.
                            var imageFromImageDelta = new WaferDelta(surface._waferCoord.X - data.Position.X, surface._waferCoord.Y - data.Position.Y);
                            var imageCoord = new DeltaPixel(imageFromImageDelta.Dx / newImageData.pixelSize.Sx + data.ImageSize.Dx / 2, 
                                                            imageFromImageDelta.Dy / newImageData.pixelSize.Sy + data.ImageSize.Dy / 2);
                            newImageData.location = imageCoord;

                            validImages.Add(new AdcImageData(newImageData));
                        }

                        int onlineRecipe;
                        // Online images are looked up by chuck coordinate, which alignment derives
                        // from the die coordinate.
                        var onlineData = onlineIndex.GetImageData(alignment.ChuckCoord(surface._dieCoord), recipeId, out onlineRecipe);
                        if (onlineData != null)
                        {
                            // This overwrites the fields left over from the last revisit image,
                            // while the reference fields stay the same.
                            newImageData.imageName = Path.GetFileName(onlineData.FileName);
                            newImageData.imageType = 'O';
                            newImageData.pixelSize = onlineData.PixelSize;
                            newImageData.RecipeId = onlineRecipe;
                            var chuckCoord = alignment.ChuckCoord(surface._dieCoord);
                            var imageCoord = onlineData.ImageCoord(chuckCoord);
                            newImageData.location = new DeltaPixel(imageCoord.X, imageCoord.Y);

                            validImages.Add(new AdcImageData(newImageData));
                        }

                        // A defect with no usable image gets no row at all, because rows are
                        // written only inside this loop.
                        foreach (AdcImageData validImage in validImages)
                        {
                            if (string.IsNullOrWhiteSpace(validImage.imageName))
                            {
                                continue;
                            }
                            
                            // The angle is the negated die alignment angle for the defect's grid
                            // cell, or 0 when that cell has no transform.
                            var angle = 0.0;
                            GridIndex gridIndex = surface.GridIndex;
                            AffineTransform af = dieAlign.Get(gridIndex);
                            if (af != null)
                            {
                                angle = -af.Degrees;
                            }

                            output.WriteLine($"{surface.toString},{defectGroupArea:F2},{defectGroupLength:F2},{edgeDist:F2},{bumpAvgDiameter:F2},{angle:F3}" + 
                                $",{validImage.RecipeId},{validImage.imageName},{validImage.imageType},{validImage.pixelSize.Sxy:F2}" +
                                $",{validImage.location.Dx},{validImage.location.Dy},{validImage.refPixelSize.Sxy:F3},{validImage.refLocation.Dx},{validImage.refLocation.Dy}");
                        }
                    }
                }

                // The temp file is copied to the final name only if that name is still free, and
                // it is deleted in both cases.
                if (!File.Exists(outFile))
                {
                    File.Copy(outTempFile, outFile, true);
                }
                File.Delete(outTempFile);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return ExitCodes.UnknownError;
            }
            return ExitCodes.Success;
        }

        /// <summary>
        /// Reads Surface.flt page by page into the caller's buffer and appends one MyDefect per
        /// record to surfaceData, giving each an id from tableId.
        /// </summary>
        private static void ReadSurfaceDefectsFromFile(LanvonoInspectionFileUtil surfaceDefectsFileUtil, RawSurface[] rawSurfaceData, double pixelSize, DieCoordTranslator dieCoordTranslator, List<MyDefect> surfaceData, int tableId, string fileName)
        {
            var surfaceMetaData = new MetaData(surfaceDefectsFileUtil.MdFilePath);
            var surfaceResFile = new ResFile<RawSurface>(surfaceMetaData, 500, surfaceDefectsFileUtil.FilePath);
            Console.WriteLine("MyRes-Info - Surface Defect Count : " + surfaceResFile.Size);

            var count = surfaceResFile.ReadNextPage(rawSurfaceData);
            var defectIdCalculator = new DefectIdCalculator(tableId);
            while (count > 0)
            {
                for (int i = 0; i < count; ++i)
                {
                    var waferCoord = new WaferCoord(rawSurfaceData[i].ActualX, rawSurfaceData[i].ActualY);
                    MyDefect defect = new MyDefect(rawSurfaceData[i], pixelSize,
                                waferCoord, dieCoordTranslator, 
                                defectIdCalculator.GetRecordId((int)rawSurfaceData[i].index / surfaceMetaData.RecordPitch), fileName);
                    surfaceData.Add(defect);
                }
                count = surfaceResFile.ReadNextPage(rawSurfaceData);
            }
        }

        /// <summary>
        /// Prints each argument, then reads the named values srp, tm, cld and cd through
        /// CmdLineHelper rather than by position in args, which only has to be non-empty. Returns
        /// false when tm is missing or a distance cannot be parsed. A distance that is not given
        /// stays at -1.
        /// </summary>
        private static bool HandleParams(IReadOnlyList<string> args, out string scanResultPath, out Dictionary<string, int> tablesToIdsDict, out double clusteringDist, out double connectedDist)
        {
            Console.WriteLine("MyRes-Info-Main - Bump Analysis started");
            scanResultPath = "";
            tablesToIdsDict = null;
            clusteringDist = -1;
            connectedDist = -1;

            for (int count = 0; count < args.Count; count++)
            {
                Console.WriteLine("                - Param " + count + " : '" + args[count] + "'");
            }

            if (args.Count < 1)
            {
                Console.WriteLine("MyRes-Error-Main - required input args count is not specified");
                return false;
            }

            // A missing srp gives an empty path, and it is not checked here.
            scanResultPath = CmdLineHelper.GetNamedArgumentValue("srp", string.Empty);

            var tablesToIdsArgVal = CmdLineHelper.GetNamedArgumentValue("tm", string.Empty);
            if (string.IsNullOrEmpty(tablesToIdsArgVal))
            {
                Console.WriteLine("Mandatory table mappings (table Ids) arg is not specified");
                return false;
            }
            if (!tablesToIdsArgVal.Any())
            {
                Console.WriteLine("For key=Value pairs for Tables mappings argument were specified either wrong format string or string without data.");
                return false;
            }
            // tm is read as name=id pairs split on commas or semicolons, so "Surface=3;Chipping=4"
            // gives two entries. A pair without '=', an id that is not an integer, or a repeated
            // name throws here, and the exception reaches Main's catch.
            tablesToIdsDict = tablesToIdsArgVal
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => value.Split(new[] { '=' }))
                .ToDictionary(pair => pair[0], pair => int.Parse(pair[1]));
            var tablesToIdsText = String.Join("; ", tablesToIdsDict.Select(pair => pair.Key + "=" + pair.Value));

            var clusteringDistArgValue = CmdLineHelper.GetNamedArgumentValue("cld", string.Empty);
            if (!string.IsNullOrEmpty(clusteringDistArgValue))
            {
                double distOfClustering;
                if (double.TryParse(clusteringDistArgValue, out distOfClustering))
                {
                    clusteringDist = distOfClustering;
                }
                else
                {
                    Console.WriteLine("Can't parse ClusteringDistArgName argument value");
                    return false;
                }
            }
            else
            {
                // Used only in the log line below. The distance itself keeps its default of -1.
                clusteringDistArgValue = "-1";
            }

            var connectedDistArgValue = CmdLineHelper.GetNamedArgumentValue("cd", string.Empty);
            if (!string.IsNullOrEmpty(connectedDistArgValue))
            {
                double distOfConnected;
                if (double.TryParse(connectedDistArgValue, out distOfConnected))
                {
                    connectedDist = distOfConnected;
                }
                else
                {
                    Console.WriteLine("Can't parse ConnectedDistArgName argument value");
                    return false;
                }
            }
            else
            {
                connectedDistArgValue = "-1";
            }


            Console.WriteLine("MyRes-Info-Main - Arguments \n ScanResultIdArgName: " + scanResultPath + " \n TablesToIdsArgName: " + tablesToIdsText + " \nConnectedDistArgName: " + connectedDistArgValue + " \nClusteringDistArgName: " + clusteringDistArgValue + " \n");

            return true;
        }
    }
}
