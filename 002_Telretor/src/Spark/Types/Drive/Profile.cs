/*
 * Holds profile text and an avatar path for a Member, plus its nested Findme links.
 */
namespace Spark.Types.Drive
{
    public class Profile
    {
        public Profile() { }

        public string location { get; set;}
        public string description { get; set;}
        public Findme findme { get; set;}
        public string avatar_path { get; set;}
    }
}
