/*
 * Describes a member with counters, contact and naming strings, and a nested Profile that in turn
 * holds a Findme object. Any level may be null until assigned.
 */
namespace Spark.Types.Drive
{
    public class Member
    {
        public Member() { }

        public int comments { get; set;}
        public int id { get; set;}
        public Profile profile { get; set;}
        public string email { get; set;}
        public int likes { get; set;}
        public int publish { get; set;}
        public string name { get; set;}
        public string locale { get; set;}
        public int follows { get; set;}
        public int following { get; set;}
        public string screen_name { get; set;}
        public int type_id { get; set;}
    }
}
