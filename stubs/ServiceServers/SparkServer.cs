// Stands in for the Spark REST API (absent here), under /api/v1: guest and member tokens (client credentials, the
// sign-in page's code, refresh), members, file uploads, assets (made, given their files as sources, published), the
// public assets made through the app, and each source's file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ServiceServers
{
    public sealed class SparkServer : ServiceServer
    {
        const string Base = "/api/v1";

        public sealed class Asset
        {
            public int Id, MemberId;
            public string Title, Description, Tags;
            public bool Published;
            public List<string> FileIds = new List<string>();
        }

        public sealed class StoredFile
        {
            public string Id, Name;
            public bool Public;
            public byte[] Data;
        }

        readonly HashSet<string> guestTokens = new HashSet<string>();
        readonly Dictionary<string, int> memberTokens = new Dictionary<string, int>(), refreshTokens = new Dictionary<string, int>(), codes = new Dictionary<string, int>();
        readonly Dictionary<string, StoredFile> files = new Dictionary<string, StoredFile>();
        readonly List<Asset> assets = new List<Asset>();

        /// <summary>The member who signs in on the sign-in page</summary>
        public int MemberId = 1001;
        public string MemberName = "Spark Member";

        /// <summary>"http://127.0.0.1:port/api/v1", the API's base address</summary>
        public string ApiBase { get { return Address + Base; } }

        public Asset[] Assets { get { lock (Gate) return assets.ToArray(); } }

        public byte[] FileData(string id) { lock (Gate) return files[id].Data; }

        /// <summary>Another member's model published through the app, as the gallery shows it</summary>
        public int Publish(int memberId, string fileName, byte[] data)
        {
            lock (Gate)
            {
                var file = new StoredFile { Id = NewToken(16), Name = fileName, Public = true, Data = data };
                files[file.Id] = file;
                var asset = new Asset { Id = 5000 + assets.Count, MemberId = memberId, Title = fileName, Tags = "telretorassets", Published = true };
                asset.FileIds.Add(file.Id);
                assets.Add(asset);
                return asset.Id;
            }
        }

        protected override Response Handle(Request r)
        {
            if (!r.Path.StartsWith(Base + "/")) return Response.Error(404, "Not Found");
            string path = r.Path.Substring(Base.Length).TrimEnd('/');
            string[] p = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (r.Method == "GET" && path == "/oauth/authorize")
            {
                string redirect;
                if (!r.Query.TryGetValue("redirect_uri", out redirect) || r.Query.GetValueOrDefault("response_type") != "code")
                    return Response.Error(400, "invalid_request");
                string code = NewToken(20);
                codes[code] = MemberId;
                // The code follows a literal "?", so a redirect_uri that already has a query gets
                // a second "?", and any state is not sent back; an OAuth 2.0 server keeps the
                // query and returns state.
                return Response.Redirect(redirect + "?code=" + code);
            }
            if (r.Method == "POST" && (path == "/oauth/accesstoken" || path == "/oauth/refreshtoken"))
                return Token(r);

            int member;
            bool isMember = r.Bearer != null && memberTokens.TryGetValue(r.Bearer, out member);
            if (!isMember && (r.Bearer == null || !guestTokens.Contains(r.Bearer)))
                return Response.Error(401, "Invalid access token");
            member = isMember ? memberTokens[r.Bearer] : 0;

            if (r.Method == "GET" && p.Length == 2 && p[0] == "members")
                return int.Parse(p[1]) == MemberId ? Response.Json(200, new { id = MemberId, name = MemberName, screen_name = MemberName }) : Response.Error(404, "No such member");
            if (r.Method == "GET" && path == "/assets")
            {
                var shown = assets.Where(a => a.Published && (r.Query.GetValueOrDefault("app_only") != "true" || a.Tags == "telretorassets")).ToArray();
                return Response.Json(200, new { count = shown.Length, limit = shown.Length, offset = 0, assets = shown.Select(Resource).ToArray() });
            }
            if (r.Method == "GET" && p.Length == 3 && p[0] == "members" && p[2] == "assets")
            {
                string q = r.Query.GetValueOrDefault("q", "");
                var mine = assets.Where(a => a.MemberId == int.Parse(p[1]) && (q == "" || a.Tags.Split(',').Contains(q))).ToArray();
                return Response.Json(200, new { count = mine.Length, limit = mine.Length, offset = 0, assets = mine.Select(Resource).ToArray() });
            }
            Asset asset = p.Length >= 2 && p[0] == "assets" ? assets.FirstOrDefault(a => a.Id.ToString() == p[1]) : null;
            if (r.Method == "GET" && p.Length == 3 && p[2] == "sources" && asset != null && (asset.Published || asset.MemberId == member))
                return Response.Json(200, new { sources = asset.FileIds.Select(id => Source(files[id])).ToArray() });
            if (r.Method == "GET" && p.Length == 2 && p[0] == "files" && files.ContainsKey(p[1]))
                return files[p[1]].Public || isMember ? Response.Bytes(files[p[1]].Data) : Response.Error(403, "Not public");
            if (!isMember)
                return Response.Error(403, "A member's access token is needed");

            if (r.Method == "POST" && path == "/files/upload")
            {
                var stored = r.Parts.Where(part => part.FileName != null).Select(part => new StoredFile
                {
                    Id = NewToken(16), Name = part.FileName, Data = part.Data, Public = r.Form.GetValueOrDefault("public", "false").ToLowerInvariant() == "true"
                }).ToList();
                if (stored.Count == 0) return Response.Error(400, "No file");
                foreach (StoredFile f in stored) files[f.Id] = f;
                return Response.Json(201, new { files = stored.Select(f => new { name = f.Name, file_id = f.Id, md5sum = Md5(f.Data), public_url = "" }).ToArray() });
            }
            if (r.Method == "POST" && path == "/assets")
            {
                if (!r.Form.ContainsKey("title")) return Response.Error(400, "title is needed");
                asset = new Asset { Id = 5000 + assets.Count, MemberId = member, Title = r.Form["title"], Description = r.Form.GetValueOrDefault("description"), Tags = r.Form.GetValueOrDefault("tags", "") };
                assets.Add(asset);
                return Response.Json(201, new { asset_id = asset.Id, _link = "/assets/" + asset.Id });
            }
            if (asset == null || asset.MemberId != member)
                return Response.Error(404, "No such asset of this member");
            if (r.Method == "POST" && p.Length == 3 && p[2] == "sources")
            {
                string[] ids = r.Query.GetValueOrDefault("file_ids", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (ids.Length == 0 || ids.Any(id => !files.ContainsKey(id))) return Response.Error(400, "Unknown file_ids");
                asset.FileIds.AddRange(ids);
                return Response.Json(201, new { asset_id = asset.Id, sources = asset.FileIds.Select(id => Source(files[id])).ToArray() });
            }
            if (r.Method == "PUT" && p.Length == 2)
            {
                if (r.Form.GetValueOrDefault("publish") == "true")
                {
                    asset.Published = true;
                    foreach (string id in asset.FileIds) files[id].Public = true;
                }
                return Response.Json(200, Resource(asset));
            }
            return Response.Error(404, "Not Found");
        }

        Response Token(Request r)
        {
            string auth = r.Headers.GetValueOrDefault("Authorization", "");
            // The Basic credentials only need to decode and contain a colon, so any key and secret
            // pass, where a real OAuth 2.0 server checks them against the registered application.
            if (!auth.StartsWith("Basic ") || !Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Contains(':'))
                return Response.Error(401, "Application credentials are needed");
            string grant = r.Form.GetValueOrDefault("grant_type"), access = NewToken(28);
            int member;
            if (grant == "client_credentials")
            {
                guestTokens.Add(access);
                return Response.Json(200, new { access_token = access, token_type = "Bearer", expires_in = 3600, grant_type = grant });
            }
            // The code is not tied to a redirect_uri here, so none is compared at the exchange,
            // which OAuth 2.0 requires when the authorize request named one.
            if (grant == "authorization_code" && codes.TryGetValue(r.Form.GetValueOrDefault("code", ""), out member))
                codes.Remove(r.Form["code"]);
            else if (grant == "refresh_token" && refreshTokens.TryGetValue(r.Form.GetValueOrDefault("refresh_token", ""), out member))
                refreshTokens.Remove(r.Form["refresh_token"]);
            else
                return Response.Error(400, "invalid_grant");
            string refresh = NewToken(28);
            memberTokens[access] = member;
            refreshTokens[refresh] = member;
            return Response.Json(200, new { access_token = access, refresh_token = refresh, token_type = "Bearer", expires_in = 3600, spark_member_id = member, grant_type = grant });
        }

        static object Resource(Asset a)
        {
            return new { asset_id = a.Id, asset_name = a.Title, artist_id = a.MemberId, is_gallery_asset = a.Published, _link = "/assets/" + a.Id };
        }

        static object Source(StoredFile f)
        {
            return new { file_id = f.Id, file_name = f.Name, size = f.Data.Length, md5sum = Md5(f.Data), file_type = "bin", _link = "/files/" + f.Id };
        }

        static string Md5(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }
    }
}
