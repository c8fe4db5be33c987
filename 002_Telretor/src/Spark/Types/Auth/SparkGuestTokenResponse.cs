/*
 * Holds the fields of a guest token reply. It shares most names with RefreshAccessTokenResponse
 * but has no refresh token, member or organization fields.
 */
namespace Spark.Types.Auth
{
    public class SparkGuestTokenResponse
    {
        public SparkGuestTokenResponse() { }

        public long issued_at{ get; set;}
        public string scope{ get; set;}
        public string application_name{ get; set;}
        public string grant_type{ get; set;}
        public string status{ get; set;}
        public string api_product_list{ get; set;}
        /// <summary>
        /// A fractional value is allowed here, unlike the long in the refresh reply.
        /// </summary>
        public double expires_in{ get; set;}
        public string token_type{ get; set;}
        public string spark_opt_in{ get; set;}
        public string client_id{ get; set;}
        public string access_token{ get; set;}
        public string spark_session_id{ get; set;}
    }
}
