/*
 * Combines a folder and file name into one path, checks that the file exists and is non-empty, and
 * deletes it. The derived class also keeps a second path with ".md" appended.
 */
using System.IO;

namespace ExportAdc
{
   public class LanvonoFileUtil
   {
      public string FilePath { get; }

      public LanvonoFileUtil(string folder, string fileName) =>
         FilePath = Path.Combine(folder, fileName);

      public void Delete() => File.Delete(FilePath);

      public bool Exists()
      {
         if (File.Exists(FilePath))
         {
            FileInfo fileInfo = new FileInfo(FilePath);
            // A file that exists but has zero bytes counts as absent.
            return fileInfo.Length != 0;
         }
         return false;
      }
   }

   public class LanvonoInspectionFileUtil : LanvonoFileUtil
   {
      public string MdFilePath { get; }

      public LanvonoInspectionFileUtil(string folder, string fileName) : base(folder, fileName) =>
         MdFilePath = FilePath + ".md";
   }
}
