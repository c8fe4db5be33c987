// Stands in for Google's sign-in (accounts: /o/oauth2/auth, /o/oauth2/token) and Drive (API v2: about, file queries,
// folders, multipart uploads, reading a file back), absent here. One server serves both hosts. Revoking the tokens makes
// the API answer 401 and the token endpoint refuse the refresh tokens.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ServiceServers
{
    public sealed class GoogleServer : ServiceServer
    {
        public const string FolderType = "application/vnd.google-apps.folder";

        public sealed class DriveFile
        {
            public string Id, Title, MimeType, Description, Parent;
            public bool Trashed;
            public byte[] Data;
        }

        readonly Dictionary<string, string> codes = new Dictionary<string, string>();   // code -> redirect_uri
        readonly HashSet<string> accessTokens = new HashSet<string>(), refreshTokens = new HashSet<string>();
        readonly List<DriveFile> files = new List<DriveFile>();

        /// <summary>The signed-in account's name</summary>
        public string DisplayName = "Google User";

        /// <summary>The Drive's files and folders, in the order they were made</summary>
        public DriveFile[] Files { get { lock (Gate) return files.ToArray(); } }

        public void RevokeTokens() { lock (Gate) { accessTokens.Clear(); refreshTokens.Clear(); } }

        /// <summary>The access tokens given so far expire; the refresh tokens still get new ones</summary>
        public void ExpireAccessTokens() { lock (Gate) accessTokens.Clear(); }

        protected override Response Handle(Request r)
        {
            if (r.Method == "GET" && r.Path == "/o/oauth2/auth")
            {
                // The user signs in and allows the app: the browser goes on to redirect_uri with a code
                string redirect;
                if (!r.Query.TryGetValue("redirect_uri", out redirect) || r.Query.GetValueOrDefault("response_type") != "code")
                    return Response.Error(400, "invalid_request");
                string code = NewToken(30);
                codes[code] = redirect;
                // The redirect carries only the code: any query already on redirect_uri and any
                // state parameter are dropped, whereas Google's sign-in keeps them and sends state
                // back.
                return Response.Redirect(new UriBuilder(redirect) { Query = "code=" + code }.Uri.AbsoluteUri);
            }
            if (r.Method == "POST" && r.Path == "/o/oauth2/token")
                return Token(r.Form);
            if (r.Bearer == null || !accessTokens.Contains(r.Bearer))
                return Response.Json(401, new { error = new { code = 401, message = "Invalid Credentials" } });
            if (r.Method == "GET" && r.Path == "/drive/v2/about")
                return Response.Json(200, new { kind = "drive#about", name = DisplayName, user = new { displayName = DisplayName } });
            if (r.Method == "GET" && r.Path == "/drive/v2/files")
            {
                Func<DriveFile, bool> match = Query(r.Query.GetValueOrDefault("q", ""));
                if (match == null) return Response.Error(400, "Invalid query");
                int max = int.Parse(r.Query.GetValueOrDefault("maxResults", "100"));
                return Response.Json(200, new { kind = "drive#fileList", items = files.Where(match).Take(max).Select(Resource).ToArray() });
            }
            if (r.Method == "GET" && r.Path.StartsWith("/drive/v2/files/"))
            {
                DriveFile file;
                file = files.FirstOrDefault(f => f.Id == r.Path.Substring("/drive/v2/files/".Length));
                if (file == null) return Response.Error(404, "File not found");
                return r.Query.GetValueOrDefault("alt") == "media" ? Response.Bytes(file.Data ?? new byte[0]) : Response.Json(200, Resource(file));
            }
            if (r.Method == "POST" && r.Path == "/drive/v2/files")
                return Add(JsonDocument.Parse(r.Body).RootElement, null);
            if (r.Method == "POST" && r.Path == "/upload/drive/v2/files" && r.Query.GetValueOrDefault("uploadType") == "multipart")
            {
                // The metadata part (JSON) and the content part, in that order
                if (r.Parts.Count != 2 || !r.Parts[0].ContentType.StartsWith("application/json"))
                    return Response.Error(400, "Multipart upload needs the metadata and the content");
                return Add(JsonDocument.Parse(r.Parts[0].Data).RootElement, r.Parts[1].Data);
            }
            return Response.Error(404, "Not Found");
        }

        Response Token(Dictionary<string, string> form)
        {
            string grant = form.GetValueOrDefault("grant_type"), code = form.GetValueOrDefault("code", ""), refresh = form.GetValueOrDefault("refresh_token", "");
            // Only the presence of client_id and client_secret is checked, not their values;
            // Google refuses a client it does not know with invalid_client.
            if (!form.ContainsKey("client_id") || !form.ContainsKey("client_secret"))
                return Response.Error(401, "invalid_client");
            string access = NewToken(40);
            if (grant == "authorization_code" && codes.ContainsKey(code) && codes[code] == form.GetValueOrDefault("redirect_uri"))
            {
                codes.Remove(code);
                string newRefresh = NewToken(40);
                refreshTokens.Add(newRefresh);
                accessTokens.Add(access);
                // A refresh token comes back on every code exchange here, while Google gives one
                // only when the sign-in asked for offline access.
                return Response.Json(200, new { access_token = access, token_type = "Bearer", expires_in = 3600, refresh_token = newRefresh });
            }
            if (grant == "refresh_token" && refreshTokens.Contains(refresh))
            {
                accessTokens.Add(access);
                return Response.Json(200, new { access_token = access, token_type = "Bearer", expires_in = 3600 });
            }
            return Response.Error(400, "invalid_grant");
        }

        // A new file or folder from its metadata (title, mimeType, parents[0].id, description)
        Response Add(JsonElement meta, byte[] data)
        {
            JsonElement value, parents;
            var file = new DriveFile
            {
                Id = NewToken(28),
                Title = meta.TryGetProperty("title", out value) ? value.GetString() : "Untitled",
                MimeType = meta.TryGetProperty("mimeType", out value) ? value.GetString() : "application/octet-stream",
                Description = meta.TryGetProperty("description", out value) ? value.GetString() : null,
                Parent = meta.TryGetProperty("parents", out parents) && parents.GetArrayLength() > 0 ? parents[0].GetProperty("id").GetString() : "root",
                Data = data
            };
            if (file.Parent != "root" && !files.Any(f => f.Id == file.Parent && f.MimeType == FolderType))
                return Response.Error(404, "File not found: " + file.Parent);
            files.Add(file);
            return Response.Json(200, Resource(file));
        }

        static object Resource(DriveFile f)
        {
            return new
            {
                kind = "drive#file", id = f.Id, title = f.Title, mimeType = f.MimeType, description = f.Description,
                parents = new[] { new { id = f.Parent, isRoot = f.Parent == "root" } },
                labels = new { trashed = f.Trashed }, fileSize = f.Data == null ? null : f.Data.Length.ToString()
            };
        }

        // The query language's clauses joined by "and": title = '…', mimeType = '…', '…' in parents, trashed = true|false.
        // Null for anything else.
        static Func<DriveFile, bool> Query(string q)
        {
            // Drive's query language also has contains, or, not, parentheses and more fields; any
            // of those gives a 400 here instead of a file list.
            Func<DriveFile, bool> all = f => true;
            foreach (string clause in q.Split(new[] { " and " }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()))
            {
                Func<DriveFile, bool> before = all, test;
                string quoted = Quoted(clause);
                if (clause.StartsWith("title =") && quoted != null) test = f => f.Title == quoted;
                else if (clause.StartsWith("mimeType =") && quoted != null) test = f => f.MimeType == quoted;
                else if (clause.EndsWith(" in parents") && quoted != null) test = f => f.Parent == quoted;
                else if (clause == "trashed = false" || clause == "trashed = true") test = f => f.Trashed == clause.EndsWith("true");
                else return null;
                all = f => before(f) && test(f);
            }
            return all;
        }

        static string Quoted(string clause)
        {
            int a = clause.IndexOf('\''), b = clause.LastIndexOf('\'');
            return a >= 0 && b > a ? clause.Substring(a + 1, b - a - 1).Replace("\\'", "'") : null;
        }
    }
}
