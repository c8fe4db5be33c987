/*
 * Groups per-asset file lists. ExtendedData holds lists of Stlfile and ViewerFile entries, each
 * identified by an integer id.
 */
using System.Collections.Generic;

namespace Spark.Types.Drive
{
    public class Stlfile
    {
        public Stlfile() { }

        public int id { get; set;}
        public string name { get; set;}
        /// <summary>
        /// This is stored as an int, so a fractional scale can't be held.
        /// </summary>
        public int ModelToCentimeters { get; set;}
    }

    public class ViewerFile
    {
        public ViewerFile() { }

        public int id { get; set;}
    }

    public class ExtendedData
    {
        public ExtendedData() { }

        public List<Stlfile> stlfiles { get; set;}
        public List<ViewerFile> viewerFiles { get; set;}
    }
}
