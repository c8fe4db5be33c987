/*
 * Carries the values of an auth reply as public settable properties with a parameterless
 * constructor, so the object can be built empty and filled member by member. The token strings sit
 * beside their timing fields. issued_at, expires_in and refresh_token_expires_in are long
 * integers.
 */
namespace Spark.Types.Auth
{
    public class RefreshAccessTokenResponse
    {
        public RefreshAccessTokenResponse() { }

        public string application_name{ get; set;}
        public string scope{ get; set;}
        public string spark_secure_session{ get; set;}
        public long refresh_token_issued_at{ get; set;}
        public string refresh_token_status{ get; set;}
        /// <summary>
        /// expires_in is a long here but a double in SparkGuestTokenResponse, so code that reads
        /// both must convert between them.
        /// </summary>
        public long expires_in{ get; set;}
        public string spark_session_id{ get; set;}
        public string client_id{ get; set;}
        public string access_token{ get; set;}
        public long refresh_count{ get; set;}
        public long issued_at{ get; set;}
        public string grant_type{ get; set;}
        public string status{ get; set;}
        public string api_product_list{ get; set;}
        public long spark_member_id{ get; set;}
        public string spark_first_login{ get; set;}
        public int organization_id{ get; set;}
        public string token_type{ get; set;}
        public string refresh_token{ get; set;}
        public string spark_opt_in{ get; set;}
        public long refresh_token_expires_in{ get; set;}
        public string organization_name{ get; set;}
    }
}
