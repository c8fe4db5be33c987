// Stands in for Dropbox (API v1, absent here): the sign-in page's token flow (/1/oauth2/authorize), the account info,
// files_put into the app folder, and reading files and folder listings back. Revoking the tokens makes the API answer 401.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ServiceServers
{
    public sealed class DropboxServer : ServiceServer
    {
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly SortedDictionary<string, byte[]> files = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The signed-in account's name</summary>
        public string DisplayName = "Dropbox User";

        /// <summary>The files kept, by path ("/folder/name.zip")</summary>
        public KeyValuePair<string, byte[]>[] Files { get { lock (Gate) return files.ToArray(); } }

        /// <summary>The tokens given so far stop working (they expired, or the user took the app's access back)</summary>
        public void RevokeTokens() { lock (Gate) tokens.Clear(); }

        protected override Response Handle(Request r)
        {
            if (r.Method == "GET" && r.Path == "/1/oauth2/authorize")
            {
                // The user signs in and allows the app: the browser goes on to the app's address with the token
                string redirect;
                if (!r.Query.TryGetValue("redirect_uri", out redirect) || r.Query.GetValueOrDefault("response_type") != "token")
                    return Response.Error(400, "invalid_request");
                string token = NewToken(40);
                tokens.Add(token);
                return Response.Redirect(redirect.TrimEnd('#') + "#access_token=" + token + "&token_type=bearer&uid=1"
                    + (r.Query.ContainsKey("state") ? "&state=" + Uri.EscapeDataString(r.Query["state"]) : ""));
            }
            bool signedIn;
            signedIn = r.Bearer != null && tokens.Contains(r.Bearer);
            if (!signedIn)
                return Response.Error(401, "The given OAuth 2 access token doesn't exist or has expired.");
            if (r.Method == "GET" && r.Path == "/1/account/info")
                return Response.Json(200, new { display_name = DisplayName, uid = 1, country = "", quota_info = new { quota = 2L << 30, normal = files.Values.Sum(f => (long)f.Length), shared = 0 } });
            if ((r.Method == "PUT" || r.Method == "POST") && r.Path.StartsWith("/1/files_put/auto/"))
            {
                string path = r.Path.Substring("/1/files_put/auto".Length);
                files[path] = r.Body;
                return Response.Json(200, Metadata(path, r.Body));
            }
            if (r.Method == "GET" && r.Path.StartsWith("/1/files/auto/"))
            {
                byte[] data;
                return files.TryGetValue(r.Path.Substring("/1/files/auto".Length), out data) ? Response.Bytes(data) : Response.Error(404, "File not found");
            }
            if (r.Method == "GET" && r.Path.StartsWith("/1/metadata/auto"))
            {
                string folder = r.Path.Substring("/1/metadata/auto".Length).TrimEnd('/') + "/";
                var contents = files.Where(f => f.Key.StartsWith(folder, StringComparison.OrdinalIgnoreCase)).Select(f => Metadata(f.Key, f.Value)).ToArray();
                return Response.Json(200, new { path = folder.TrimEnd('/'), is_dir = true, contents = contents });
            }
            return Response.Error(404, "Unknown API call");
        }

        static object Metadata(string path, byte[] data)
        {
            return new { path = path, bytes = data.Length, size = data.Length + " bytes", is_dir = false, mime_type = path.EndsWith(".zip") ? "application/zip" : "application/octet-stream" };
        }
    }
}
