using System.Collections.Generic;
using System.IO;
using Env;
using SysCoords;

namespace Persistence
{
    public class DefectLutEntry
    {
        public DefectLutEntry(int recipeId)
        {
            RecipeId = recipeId;
        }

        public int RecipeId { get; }
    }

    /// <summary>
    /// This gives the inspection recipe of a wafer position, -1 where none is known.
    /// </summary>
    public interface IDefectLut
    {
        DefectLutEntry Get(WaferCoord waferCoord);
    }

    public class EmptyDefectLut : IDefectLut
    {
        public DefectLutEntry Get(WaferCoord waferCoord)
        {
            return new DefectLutEntry(-1);
        }
    }

    /// <summary>
    /// DefectLut.dat: one box a line, "left top right bottom recipeId" in wafer um. The first box
    /// that holds the position gives its recipe.
    /// </summary>
    public class DefectLut : IDefectLut
    {
        private class Box
        {
            public double Left;
            public double Top;
            public double Right;
            public double Bottom;
            public int RecipeId;
        }

        private readonly List<Box> _boxes = new List<Box>();

        public DefectLut(string scanFolder)
        {
            foreach (var row in TextFileHelper.ReadRows(Path.Combine(scanFolder, "DefectLut.dat")))
            {
                _boxes.Add(new Box
                {
                    Left = TextFileHelper.ToDouble(row[0]),
                    Top = TextFileHelper.ToDouble(row[1]),
                    Right = TextFileHelper.ToDouble(row[2]),
                    Bottom = TextFileHelper.ToDouble(row[3]),
                    RecipeId = int.Parse(row[4]),
                });
            }
        }

        public DefectLutEntry Get(WaferCoord waferCoord)
        {
            foreach (var box in _boxes)
            {
                if (waferCoord.X >= box.Left && waferCoord.X <= box.Right && waferCoord.Y >= box.Top && waferCoord.Y <= box.Bottom)
                {
                    return new DefectLutEntry(box.RecipeId);
                }
            }
            return new DefectLutEntry(-1);
        }
    }
}
