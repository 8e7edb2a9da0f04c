using System.Globalization;
using System.IO;
using Env;
using SysCoords;

namespace Persistence
{
    /// <summary>
    /// The scan's pixel size: Scan2DPixelSize of ProductInfo.ini, in um per pixel on both axes.
    /// </summary>
    public class ScanData
    {
        public readonly PixelSize pixelSize;

        public ScanData(string scanFolder, string cultureName)
        {
            double size;
            var value = IniFileHelper.ReadValue("General", "Scan2DPixelSize", Path.Combine(scanFolder, "ProductInfo.ini"));
            double.TryParse(value, NumberStyles.Float, new CultureInfo(cultureName), out size);
            pixelSize = new PixelSize(size, size);
        }
    }
}
