/*
 * Start asks for a guest token and, when a refresh token is stored, runs a refreshed sign-in.
 * Login sends the user to the sign-in page, and its redirect reaches LoginCallback, which runs a
 * code sign-in. Both sign-ins go through SignIn. SignIn waits for the token reply, fetches the
 * member, and only then sets AccessToken and stores the new refresh token. TokenRequest builds and
 * sends every token request, and each coroutine waits on it and checks it with Succeeded. FromJson
 * maps each JSON reply onto its DTO by member name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using BestHTTP;
using MiniJSON;
using Spark.Types.Auth;
using Spark.Types.Drive;
using UnityEngine;

namespace Spark
{
    /// <summary>
    /// Signs the app in to the Spark REST API: a guest token on start (enough for the public gallery), and the user's
    /// access token with the member's data after Login (the Spark sign-in page redirects back through the URLInvoker).
    /// The refresh token is kept, muddled, so the user stays signed in on the next start. Each change is sent as a
    /// SparkAuthenticatedEvent.
    /// </summary>
    public class Auth : MonoBehaviour
    {
        // PlayerPrefs key of the Spark API's base address (e.g. a server on this machine); while it is unset Spark stays signed out
        public const string API_BASE_KEY = "spark_api_base";
        const string DEFAULT_API_BASE = "https://sandbox.api.example/api/v1";
        const string REFRESH_TOKEN_KEY = "spark_refresh_token";
        const string APP_KEY = "SPARK_APP_KEY_PLACEHOLDER";
        const string APP_SECRET = "SPARK_APP_SECRET_PLACEHOLDER";
        const string REDIRECT_URI = "thingmakerdesignspark://oauth2";

        /// <summary>
        /// Without it LoginCallback is never registered, so the code sign-in cannot finish, though
        /// Start still requests the guest token and the refreshed sign-in.
        /// </summary>
        public URLInvoker urlInvoker;   // Object that dispatches URLs delivered by plugin

        /// <summary>
        /// Set only by a successful GetGuestToken; LogOut keeps it, so gallery access survives
        /// signing out.
        /// </summary>
        public string GuestToken { get; private set; }
        /// <summary>
        /// Set last in SignIn, after the member data has arrived, so IsAuthenticated being true
        /// means sparkMemberData was filled by the same sign-in.
        /// </summary>
        public string AccessToken { get; private set; }
        public Member sparkMemberData;

        public bool IsGuestAuthenticated { get { return GuestToken != null; } }
        public bool IsAuthenticated { get { return AccessToken != null; } }

        /// <summary>
        /// The default is used only while the key is unset, and in that case Start requests
        /// nothing, so only Login would reach it.
        /// </summary>
        public static string ApiBase
        {
            get { return PlayerPrefs.GetString (API_BASE_KEY, DEFAULT_API_BASE); }
        }

        void Awake ()
        {
            if (urlInvoker == null)
                Debug.Log ("No url invoker set, cannot sign in to Spark");
            else
                urlInvoker.dispatch [REDIRECT_URI + "?"] = LoginCallback;
        }

        void Start ()
        {
            if (!PlayerPrefs.HasKey (API_BASE_KEY)) {
                Debug.Log ("No Spark API address set, Spark stays signed out");
                return;
            }
            // The guest token and the refreshed sign-in run as separate coroutines, so either may
            // finish first and each sends its own event.
            StartCoroutine (GetGuestToken ());

            string refreshToken = PlayerPrefs.GetString (REFRESH_TOKEN_KEY, string.Empty);
            if (refreshToken != string.Empty)
                StartCoroutine (SignIn (TokenRequest ("/oauth/refreshtoken", "grant_type", "refresh_token", "refresh_token", TPNetUtils.Muddle (refreshToken, false)), true));
        }

        public void Login ()
        {
            // Only opens the page; nothing changes here until the redirect reaches LoginCallback.
            Application.OpenURL (ApiBase + "/oauth/authorize?response_type=code&client_id=" + APP_KEY + "&redirect_uri=" + REDIRECT_URI);
        }

        public void LogOut ()
        {
            AccessToken = null;
            sparkMemberData = null;
            // Deleting the stored refresh token keeps the next Start from signing the user back
            // in; the guest token is left in place.
            PlayerPrefs.DeleteKey (REFRESH_TOKEN_KEY);
            EventMessenger.SendEvent (new SparkAuthenticatedEvent { Type = SparkAuthType.REMOVE_USER });
        }

        // The sign-in page's redirect: "code=…" or "error=…"
        void LoginCallback (string paramString)
        {
            Dictionary<string, string> args = TPNetUtils.ParseURLParameters (paramString);
            // A redirect with no code field is logged whole and ends the sign-in; no state
            // changes.
            if (!args.ContainsKey ("code")) {
                Debug.Log ("Spark sign-in failed: " + paramString);
                return;
            }
            StartCoroutine (SignIn (TokenRequest ("/oauth/accesstoken", "grant_type", "authorization_code", "code", args ["code"]), false));
        }

        IEnumerator GetGuestToken ()
        {
            HTTPRequest request = TokenRequest ("/oauth/accesstoken", "grant_type", "client_credentials");
            // TokenRequest has already sent the request; yielding on it as a coroutine only waits
            // for the reply.
            yield return StartCoroutine (request);
            if (!Succeeded (request, "guest token"))
                yield break;

            GuestToken = FromJson<SparkGuestTokenResponse> (request.Response.DataAsText).access_token;
            EventMessenger.SendEvent (new SparkAuthenticatedEvent { Type = SparkAuthType.Guest });
        }

        // Takes the access token from a code's or a refresh token's reply, then the member's data
        IEnumerator SignIn (HTTPRequest request, bool refresh)
        {
            yield return StartCoroutine (request);
            if (!Succeeded (request, "access token"))
                yield break;

            string accessToken, refreshToken;
            long memberId;
            // The refresh and code replies are different DTO types with the same three fields, so
            // only the parsing differs.
            if (refresh) {
                RefreshAccessTokenResponse response = FromJson<RefreshAccessTokenResponse> (request.Response.DataAsText);
                accessToken = response.access_token;
                refreshToken = response.refresh_token;
                memberId = response.spark_member_id;
            } else {
                SparkAccessTokenResponse response = FromJson<SparkAccessTokenResponse> (request.Response.DataAsText);
                accessToken = response.access_token;
                refreshToken = response.refresh_token;
                memberId = response.spark_member_id;
            }

            HTTPRequest memberRequest = new HTTPRequest (new Uri (ApiBase + "/members/" + memberId), HTTPMethods.Get);
            memberRequest.AddHeader ("Authorization", "Bearer " + accessToken);
            memberRequest.Send ();
            // If this request fails, nothing below runs: AccessToken stays as it was and the
            // previously stored refresh token is kept.
            yield return StartCoroutine (memberRequest);
            if (!Succeeded (memberRequest, "member data"))
                yield break;

            sparkMemberData = FromJson<Member> (memberRequest.Response.DataAsText);
            AccessToken = accessToken;
            // Each successful sign-in replaces the stored refresh token with the one just
            // returned.
            PlayerPrefs.SetString (REFRESH_TOKEN_KEY, TPNetUtils.Muddle (refreshToken, true));
            EventMessenger.SendEvent (new SparkAuthenticatedEvent { Type = SparkAuthType.Access });
        }

        // A POST to the token endpoint, with the app's credentials and the given field name/value pairs
        static HTTPRequest TokenRequest (string path, params string[] fields)
        {
            HTTPRequest request = new HTTPRequest (new Uri (ApiBase + path), HTTPMethods.Post);
            request.AddHeader ("Authorization", "Basic " + Convert.ToBase64String (Encoding.UTF8.GetBytes (APP_KEY + ":" + TPNetUtils.Muddle (APP_SECRET, false))));
            // Fields come as name/value pairs; with four strings x takes 0 and 2, and an odd
            // trailing name is ignored.
            for (int x = 0; x + 1 < fields.Length; x += 2)
                request.AddField (fields [x], fields [x + 1]);
            request.Send ();
            return request;
        }

        static bool Succeeded (HTTPRequest request, string what)
        {
            // Only status 200 counts as success; the log shows the status and body, or the
            // exception when no response arrived.
            if (request.Response != null && request.Response.StatusCode == 200)
                return true;
            Debug.Log ("Spark " + what + " request failed: " + (request.Response != null ? request.Response.StatusCode + " " + request.Response.DataAsText : "" + request.Exception));
            return false;
        }

        // The DTOs have properties (and lists of DTOs), which JsonUtility leaves alone: copy the reply's values onto them by name
        public static T FromJson<T> (string json) where T : new()
        {
            // A reply that is not a JSON object yields a DTO with all defaults, because FromDict
            // returns the new instance untouched.
            return (T)FromDict (typeof (T), Json.Deserialize (json) as Dictionary<string, object>);
        }

        static object FromDict (Type type, Dictionary<string, object> dict)
        {
            object dto = Activator.CreateInstance (type);
            if (dict == null)
                return dto;
            // GetMembers without flags lists only public members, so only public fields and
            // properties are filled.
            foreach (MemberInfo member in type.GetMembers ()) {
                PropertyInfo property = member as PropertyInfo;
                FieldInfo field = member as FieldInfo;
                object value;
                // Skipped: members that are neither a writable property nor a field, names missing
                // from the reply, and JSON nulls, which keep their defaults.
                if ((property == null || !property.CanWrite) && field == null || !dict.TryGetValue (member.Name, out value) || value == null)
                    continue;
                Type memberType = property != null ? property.PropertyType : field.FieldType;
                object converted = FromValue (memberType, value);
                if (property != null)
                    property.SetValue (dto, converted, null);
                else
                    field.SetValue (dto, converted);
            }
            return dto;
        }

        static object FromValue (Type type, object value)
        {
            // Nested JSON objects become DTOs of the member's type through the same name mapping.
            if (value is Dictionary<string, object>)
                return FromDict (type, (Dictionary<string, object>)value);
            if (value is List<object>) {
                // A JSON array needs a list type with a parameterless constructor; each item is
                // converted to its first generic argument, so lists of DTOs recurse.
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance (type);
                foreach (object item in (List<object>)value)
                    list.Add (FromValue (type.GetGenericArguments () [0], item));
                return list;
            }
            // Scalars are converted with the invariant culture. For example, a JSON number parsed
            // as long 42 becomes an int 42 for an int member.
            return Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
        }
    }
}
