/*
 * Sources wraps a list of Source records, each describing one file with a checksum, id, name,
 * type, link and a size held as a long.
 */
using System.Collections.Generic;

namespace Spark.Types.Drive
{
    public class Sources
    {
        public Sources() { }

        public List<Source> sources { get; set;}
    }

    public class Source
    {
        public Source() { }
        public string md5sum { get; set;}
        public string file_id { get; set;}
        public long size { get; set;}
        public string file_name { get; set;}
        public string file_type { get; set;}
        public string _link { get; set;}
    }
}
