/*
 * Holds one page of asset results. count, limit and offset describe the page, and the _link fields
 * carry the current, previous and next page links.
 */
using System.Collections.Generic;

namespace Spark.Types.Drive
{
    public class AssetQueryResponse
    {
        public AssetQueryResponse() { }

        public int count { get; set;}
        public int limit { get; set;}
        public int offset { get; set;}
        public string _link { get; set;}
        public string _link_prev { get; set;}
        public string _link_next { get; set;}
        public List<Asset> assets { get; set;}
    }
}
