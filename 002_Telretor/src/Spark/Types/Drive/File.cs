/*
 * Files wraps a list of File records, each with a name, an id, an md5 checksum and a public URL.
 */
using System.Collections.Generic;

namespace Spark.Types.Drive
{
    public class Files
    {
        public Files() {}

        /// <summary>
        /// Unlike the other members of these types, this is a public field rather than a property.
        /// </summary>
        public List<File> files;
    }

    public class File
    {
        public File() {}

        public string name { get; set; }
        public string file_id { get; set; }
        public string md5sum { get; set; }
        public string public_url { get; set; }
    }
}
