/*
 * Holds the id of a newly created asset and its link string.
 */
namespace Spark.Types.Drive
{
    public class AssetCreationResponse
    {
        public AssetCreationResponse() { }

        public string _link { get; set;}
        public int asset_id { get; set;}
    }
}
