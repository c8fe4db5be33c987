/*
 * Holds a profile's twitter and facebook strings, referenced from Profile.findme.
 */
namespace Spark.Types.Drive
{
    public class Findme
    {
        public Findme() { }

        public string twitter { get; set;}
        public string facebook { get; set;}
    }
}
