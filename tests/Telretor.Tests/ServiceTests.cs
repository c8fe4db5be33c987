/*
 * Tests of the app's sign-in, upload, remote log and gallery flows, each run against replacement
 * servers on this machine. Each [Fact] either hands App.Launch the name of a static scenario
 * method and a new data folder, or hands the scenario's name and a prepared structure to
 * BuildTests.Made. A scenario points service hosts at the local servers through PlayerPrefs pairs,
 * then presses buttons or taps screen positions and runs frames. Browse stops at each OAuth
 * redirect and returns its Location, and OpenAppURL hands that URL back to the app as the system
 * would. Results are checked against what the servers recorded and what the app wrote to its
 * settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using ServiceServers;
using TelretorData;
using UnityEngine;
using Xunit;

/// <summary>Sign-in, uploads and the online gallery, each against its replacement server on this machine.</summary>
public class ServiceTests
{
	// Start with these settings (PlayerPrefs) and, when given, this settings file; accept the terms, wait for the main scene
	private static void StartMain(string data, string settingsFile, params string[] prefs)
	{
		// The settings file is written before App.Start. CreateDirectory makes the data folder if
		// it is missing and does nothing if it already exists.
		if (settingsFile != null)
		{
			Directory.CreateDirectory(data);
			File.WriteAllText(Path.Combine(data, "settings"), settingsFile);
		}
		App.Start(data);
		// The prefs are flattened key/value pairs. The bound i + 1 < Length drops an unpaired
		// trailing key, so ("a", "1", "b") sets only "a".
		for (int i = 0; i + 1 < prefs.Length; i += 2)
			PlayerPrefs.SetString(prefs[i], prefs[i + 1]);
		App.Frames(2);
		Player.Press("Accept");
		App.Frames(5);
	}

	// The browser opens the page; the address it is sent on to
	private static string Browse(string url)
	{
		// With redirects off, the 3xx response itself comes back and its Location is read.
		// OriginalString keeps the fragment that carries the token. If the reply has no Location
		// header, the null access throws and the test fails.
		using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
			return client.GetAsync(url).Result.Headers.Location.OriginalString;
	}

	// Frames until the condition holds (at most 10 s)
	private static void Until(Func<bool> done)
	{
		// The condition is checked before each frame, with a 5 ms pause between checks, until 10 s
		// of wall-clock time have passed. The final Assert calls done once more, so a condition
		// with side effects runs one extra time.
		for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; System.Threading.Thread.Sleep(5))
			App.Frames(1);
		Assert.True(done());
	}

	// The system hands the app a URL of its scheme
	private static void OpenAppURL(string url)
	{
		// The assertion fails unless Player.SendMessage reports true for the URL sent to the
		// "Managers" object.
		Assert.True(Player.SendMessage("Managers", "URLInvoked", url));
	}

	[Fact]
	public void URLsReachTheHandlerOfTheirPrefixAndUnknownOnesAreIgnored()
	{
		App.Launch(typeof(ServiceTests), nameof(URLCallbacks), App.NewDataFolder());
	}

	public static void URLCallbacks(string data)
	{
		using (var dropbox = new DropboxServer())
		using (var spark = new SparkServer())
		{
			// The settings file selects Dropbox as the output, and the prefs send Dropbox's host
			// and the Spark API base to the local servers.
			StartMain(data, "{\"outputs\": {\"selected\": \"dropbox\"}}", "service_address:www.dropbox.com", dropbox.Address, Spark.Auth.API_BASE_KEY, spark.ApiBase);
			SettingsPane settings = UnityEngine.Object.FindObjectOfType<SettingsPane>();
			Spark.Auth auth = UnityEngine.Object.FindObjectOfType<Spark.Auth>();
			// A URL with the "other" scheme must not set any token.
			OpenAppURL("thingmakerdesignother://oauth2#access_token=abc");
			Assert.True(string.IsNullOrEmpty(settings.CurrentAuthToken));

			// The authorize request names the Dropbox redirect_uri, so the Location returned is an
			// app URL with the token in its fragment.
			string dropboxReply = Browse(dropbox.Address + "/1/oauth2/authorize?response_type=token&client_id=k&redirect_uri=thingmakerdesigndropbox://oauth2");
			OpenAppURL(dropboxReply);
			// The server's token is the text between "access_token=" and the next '&'. It must
			// equal the app's stored token after Muddle(..., false).
			Assert.Equal(dropboxReply.Split("access_token=")[1].Split('&')[0], TPNetUtils.Muddle(settings.CurrentAuthToken, false));
			Assert.Contains("GET /1/account/info", dropbox.Requests);
			// A Dropbox callback must not sign in to Spark.
			Assert.False(auth.IsAuthenticated);

			// Spark answers with a code rather than a token, and sign-in finishes later, so the
			// test waits with Until.
			OpenAppURL(Browse(spark.ApiBase + "/oauth/authorize?response_type=code&client_id=k&redirect_uri=thingmakerdesignspark://oauth2"));
			Until(() => auth.IsAuthenticated);
			Assert.Equal(spark.MemberName, auth.sparkMemberData.name);
		}
	}

	[Fact]
	public void PortMinusOneInTheSettingsFileSendsTheLogToTheLogHost()
	{
		App.Launch(typeof(ServiceTests), nameof(RemoteLog), App.NewDataFolder());
	}

	public static void RemoteLog(string data)
	{
		using (var host = new LogServer())
		{
			App.Start(data);
			// The log host and port are set after App.Start, and the settings file with localweb
			// port -1 is written before any frame runs.
			PlayerPrefs.SetString(RemoteLogger.HOST_KEY, "127.0.0.1");
			PlayerPrefs.SetInt(RemoteLogger.PORT_KEY, host.Port);
			File.WriteAllText(Path.Combine(data, "settings"), "{\"outputs\": {\"localweb\": {\"port\": -1}}}");
			App.Frames(2);
			Player.Press("Accept");
			App.Frames(5);
			Debug.Log("After the switch");
			// Lines reach the host with a "Log: " prefix. The line logged here proves that lines
			// sent after start-up are forwarded.
			Until(() => host.Lines.Contains("Log: After the switch"));
			Assert.Contains("Log: Log upload enabled", host.Lines);
		}
	}

	/// <summary>
	/// Static because the listener is a static method. The list is never cleared, so later checks
	/// look at the last event received.
	/// </summary>
	private static readonly List<SparkGalleryItemReceivedEvent> galleryItems = new List<SparkGalleryItemReceivedEvent>();
	private static void GalleryItem(SparkGalleryItemReceivedEvent e) { galleryItems.Add(e); }

	[Fact]
	public void SparkGalleryIsFetchedOnEnteringItAndPublishUploadsTheModel()
	{
		App.Launch(typeof(ServiceTests), nameof(SparkGalleryAndPublish), App.NewDataFolder());
	}

	public static void SparkGalleryAndPublish(string data)
	{
		using (var spark = new SparkServer())
		{
			StartMain(data, null, Spark.Auth.API_BASE_KEY, spark.ApiBase);
			Spark.Auth auth = UnityEngine.Object.FindObjectOfType<Spark.Auth>();
			// The guest session must be ready before the gallery or Publish is used.
			Until(() => auth.IsGuestAuthenticated);
			byte[] others = { 8, 1, 18, 3, 65, 66, 67 };
			// Another member's asset with these bytes goes onto the server, so the gallery check
			// can find it by its exact bytes.
			spark.Publish(2002, "others.bin", others);
			EventMessenger.AddListener<SparkGalleryItemReceivedEvent>(GalleryItem);

			// Publish from the start, in the user's gallery: the popup's Log in signs in, then the model is published
			Dictionary<string, byte[]> models = FileControl.SelectorState.ModelGuids.ToDictionary(g => g, g => File.ReadAllBytes(Path.Combine(data, "Models", g + ".bin")));
			Player.Press("Publish");
			// Publish while only a guest brings up the login popup.
			Assert.True(GameObject.Find("SparkPopup").activeSelf);
			Player.Press("SparkLogin");
			OpenAppURL(Browse(Engine.OpenedURLs.Last()));
			// The model is loaded from disk on every call, so polling sees the SparkAsset once the
			// app has saved it.
			Func<string, SparkAsset> published = g => ProtoLoader.loadObjectFromPath<Structure>("Models/" + g + ".bin").SparkAsset;
			Until(() => models.Keys.Any(g => published(g) != null));
			// Single also asserts that exactly one model was published.
			string guid = models.Keys.Single(g => published(g) != null);
			SparkServer.Asset asset = spark.Assets.Single(a => a.MemberId == spark.MemberId);
			Assert.True(asset.Published && published(guid).IsPublic);
			Assert.Equal(asset.Id, published(guid).SparkAssetID);
			Assert.Equal(models[guid], spark.FileData(asset.FileIds.Single()));

			Player.Press("BlueprintGalleryTab");
			// Wait until the latest gallery event is Completed. Any received event may then hold
			// the other member's bytes.
			Until(() => galleryItems.Count > 0 && galleryItems.Last().Completed);
			Assert.Contains(galleryItems, i => others.SequenceEqual(i.StructureBytes));
		}
	}

	// A model made earlier, a torso and a head (green: a plate for each colour)
	private static void Model(string body, string headPaint = "")
	{
		// A torso at the origin and a head 0.9 above it, with the joints and sockets arrays passed
		// as given.
		Part torso = ModelFiles.FilePart(Kit.Torso, Vector3.zero, joints: new[] { 1, -1, -1, -1, -1 }), head = ModelFiles.FilePart(Kit.Head, new Vector3(0f, 0.9f, 0f), sockets: new[] { 0 });
		head.PaintMaterial = headPaint;
		BuildTests.Made(typeof(ServiceTests), body, new Structure { Category = Structure.StructureCategory.CHARACTER, Parts = { torso, head } });
	}

	// The model opened from the selector and shown in the print view, with the services at these addresses; the print
	// settings opened
	private static SettingsPane OpenPrintSettings(string data, params string[] prefs)
	{
		// The local IP pair goes first, so the caller's key/value pairs stay aligned.
		PrintTests.EnterPrint(data, new[] { TPNetUtils.LOCAL_IP_KEY, "127.0.0.1" }.Concat(prefs).ToArray());
		// This is the same position as the Settings field below.
		BuildTests.Tap(new Vector2(840f, 50f));
		return UnityEngine.Object.FindObjectOfType<SettingsPane>();
	}

	// The output list opened and the choice made: 1 Dropbox, 2 Google Drive
	private static void ChooseOutput(int output)
	{
		BuildTests.Tap(new Vector2(667f, 594f));
		// Rows are 40 apart going up from 544: output 1 taps y 504 and output 2 taps y 464.
		BuildTests.Tap(new Vector2(667f, 544f - 40f * output));
	}

	/// <summary>
	/// Connect toggles: tapping it while connected disconnects, and the saved token becomes "".
	/// </summary>
	private static readonly Vector2 Connect = new Vector2(667f, 524f);

	private static Dictionary<string, object> Saved(string data, string output)
	{
		// The casts throw if "outputs" or the named output is not a JSON object.
		var settings = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(data, "settings")));
		return (Dictionary<string, object>)((Dictionary<string, object>)settings["outputs"])[output];
	}

	[Fact]
	public void ConnectingDropboxAndGoogleDriveSavesTheirTokensAndDisconnectClearsThem()
	{
		Model(nameof(ConnectAndDisconnect));
	}

	public static void ConnectAndDisconnect(string data)
	{
		using (var dropbox = new DropboxServer())
		using (var google = new GoogleServer())
		{
			SettingsPane settings = OpenPrintSettings(data, "service_address:www.dropbox.com", dropbox.Address,
				"service_address:accounts.google.com", google.Address, "service_address:www.googleapis.com", google.Address);
			ChooseOutput(1);
			Assert.Equal("Connect ThingMaker Design to your Dropbox account to upload your build plates there.", settings.CurrentMessage);
			BuildTests.Tap(Connect);
			string reply = Browse(Engine.OpenedURLs.Last());
			OpenAppURL(reply);
			App.Frames(5);
			Assert.Equal("ThingMaker Design is connected to your Dropbox account.", settings.CurrentMessage);
			Assert.Equal(dropbox.DisplayName, Saved(data, "dropbox")["username"]);
			// The saved token, passed through Muddle, must appear in the redirect followed by '&',
			// so the whole token matched.
			Assert.Contains("access_token=" + TPNetUtils.Muddle((string)Saved(data, "dropbox")["token"], false) + "&", reply);
			BuildTests.Tap(Connect);
			Assert.Equal("", Saved(data, "dropbox")["token"]);

			ChooseOutput(2);
			BuildTests.Tap(Connect);
			// Google signs in inside a web view rather than through Engine.OpenedURLs. Its
			// redirect target is fetched over HTTP and must answer with success.
			UniWebView web = UnityEngine.Object.FindObjectOfType<UniWebView>();
			Assert.True(web.Shown);
			using (var client = new HttpClient())
				client.GetAsync(Browse(web.LoadedUrl)).Result.EnsureSuccessStatusCode();
			Until(() => settings.CurrentMessage == "ThingMaker Design is connected to your Google Drive account.");
			// Once connected, the web view must be hidden again.
			Assert.False(web.Shown);
			Assert.Equal(google.DisplayName, Saved(data, "googledrive")["username"]);
			Assert.NotEqual("", Saved(data, "googledrive")["refreshToken"]);
			BuildTests.Tap(Connect);
			Assert.Equal("", Saved(data, "googledrive")["refreshToken"]);
		}
	}

	/// <summary>
	/// Screen positions of the Close, Make!, Cancel and Settings controls.
	/// </summary>
	private static readonly Vector2 Close = new Vector2(772f, 594f), Make = new Vector2(940f, 50f), Cancel = new Vector2(512f, 294f), Settings = new Vector2(840f, 50f);

	// The upload pane's text
	private static string UploadText { get { return GameObject.Find("UploadPane").GetComponentsInChildren<GUIText>().First(t => t.name == "Text").text; } }

	// A browser's download, the frames running meanwhile (the plates' files are made as they are asked for)
	private static byte[] Download(string url)
	{
		// The download runs as a task while Until runs frames, because the app only makes each
		// plate's file when it is requested.
		using (var client = new HttpClient())
		{
			var get = client.GetByteArrayAsync(url);
			Until(() => get.IsCompleted);
			return get.Result;
		}
	}

	// Each zip's entries, name and bytes, in name order
	private static string[] Entries(IEnumerable<byte[]> zips)
	{
		// Every entry becomes "name:base64 bytes" and all entries are sorted together, so results
		// from different zips compare regardless of order.
		return zips.SelectMany(z => new System.IO.Compression.ZipArchive(new MemoryStream(z)).Entries.Select(e =>
		{
			var bytes = new MemoryStream();
			e.Open().CopyTo(bytes);
			return e.Name + ":" + Convert.ToBase64String(bytes.ToArray());
		})).OrderBy(e => e).ToArray();
	}

	// Make!, and the frames run until the upload pane says it is done
	private static List<string> MakeAndUpload()
	{
		var shown = new List<string>();
		BuildTests.Tap(Make);
		// Every text polled is recorded, repeats included, so progress messages seen in passing
		// can be checked afterwards.
		Until(() => { shown.Add(UploadText); return UploadText.StartsWith("Uploaded"); });
		return shown;
	}

	[Fact]
	public void MakeUploadsEachPlatesZipToDropboxAndGoogleDriveAsTheWebOutputServesIt()
	{
		Model(nameof(MakeUploads), PrintTests.Green);
	}

	public static void MakeUploads(string data)
	{
		// Listening on port 0 gets a free port from the OS. That port is written as localweb's
		// port, then the listener stops so the app can bind it.
		var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		File.WriteAllText(Path.Combine(data, "settings"), "{\"outputs\": {\"localweb\": {\"port\": " + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "}}}");
		probe.Stop();
		using (var dropbox = new DropboxServer())
		using (var google = new GoogleServer())
		{
			SettingsPane settings = OpenPrintSettings(data, "service_address:www.dropbox.com", dropbox.Address, "service_address:api-content.dropbox.com", dropbox.Address,
				"service_address:accounts.google.com", google.Address, "service_address:www.googleapis.com", google.Address);
			string web = "http://127.0.0.1:" + settings.fieldPort + "/";
			BuildTests.Tap(Close);
			BuildTests.Tap(Make);
			string index = System.Text.Encoding.UTF8.GetString(Download(web));
			// Each .zip href in the index is fetched relative to the web root. Together the zips
			// must hold 4 entries.
			string[] served = Entries(System.Text.RegularExpressions.Regex.Matches(index, "href=\"([^\"]+\\.zip)\"").Select(m => Download(web + m.Groups[1].Value)));
			Assert.Equal(4, served.Length);
			BuildTests.Tap(Cancel);

			BuildTests.Tap(Settings);
			ChooseOutput(1);
			BuildTests.Tap(Connect);
			OpenAppURL(Browse(Engine.OpenedURLs.Last()));
			BuildTests.Tap(Close);
			List<string> shown = MakeAndUpload();
			// Progress must at some point read "... build plate ... of 2".
			Assert.Contains(shown, t => t.Contains(" build plate ") && t.Contains(" of 2"));
			Assert.Equal(2, dropbox.Files.Length);
			// Both plate files must share one folder, and their entries must match what the web
			// output served.
			Assert.Single(dropbox.Files.Select(f => Path.GetDirectoryName(f.Key)).Distinct());
			Assert.Equal(served, Entries(dropbox.Files.Select(f => f.Value)));
			BuildTests.Tap(Cancel);

			BuildTests.Tap(Settings);
			ChooseOutput(2);
			BuildTests.Tap(Connect);
			using (var client = new HttpClient())
				client.GetAsync(Browse(UnityEngine.Object.FindObjectOfType<UniWebView>().LoadedUrl)).Result.EnsureSuccessStatusCode();
			Until(() => settings.CurrentMessage.Contains("connected"));
			BuildTests.Tap(Close);
			MakeAndUpload();
			// Uploads go to one folder under "root", a subfolder inside it, and the plates inside
			// that subfolder.
			GoogleServer.DriveFile root = google.Files.Single(f => f.Parent == "root");
			GoogleServer.DriveFile folder = google.Files.Single(f => f.Parent == root.Id);
			Assert.Equal(GoogleServer.FolderType, folder.MimeType);
			Assert.Equal(served, Entries(google.Files.Where(f => f.Parent == folder.Id).Select(f => f.Data)));
			// Skip(1) drops the first /drive/ request. The rest must be one list, two folder
			// creates and two uploads, in that order.
			Assert.Equal(new[] { "GET /drive/v2/files", "POST /drive/v2/files", "POST /drive/v2/files", "POST /upload/drive/v2/files", "POST /upload/drive/v2/files" },
				google.Requests.Where(r => r.Contains("/drive/")).Skip(1));

			// The next Make! after the access token expired: the account is disconnected and the settings ask to connect again
			BuildTests.Tap(Cancel);
			// Expiring the tokens makes the next Make! fail with a 401 and reopen the settings.
			google.ExpireAccessTokens();
			BuildTests.Tap(Make);
			Until(() => settings.open);
			Assert.StartsWith("ThingMaker Design can no longer reach your Google Drive account (401", settings.CurrentMessage);
		}
	}

	// The print settings on a Dropbox stand-in, Dropbox chosen and connected, the settings closed
	private static SettingsPane ConnectDropbox(string data, DropboxServer dropbox)
	{
		SettingsPane settings = OpenPrintSettings(data, "service_address:www.dropbox.com", dropbox.Address, "service_address:api-content.dropbox.com", dropbox.Address);
		ChooseOutput(1);
		BuildTests.Tap(Connect);
		OpenAppURL(Browse(Engine.OpenedURLs.Last()));
		BuildTests.Tap(Close);
		return settings;
	}

	[Fact]
	public void AnExpiredTokenDisconnectsAndAsksToConnectAgainAndCancelStopsTheUpload()
	{
		Model(nameof(ExpiredAndCancel), PrintTests.Green);
	}

	public static void ExpiredAndCancel(string data)
	{
		using (var dropbox = new DropboxServer())
		{
			SettingsPane settings = ConnectDropbox(data, dropbox);
			// With the token revoked, Make! must reopen the settings, clear the saved token and
			// upload nothing.
			dropbox.RevokeTokens();
			BuildTests.Tap(Make);
			Until(() => settings.open);
			Assert.StartsWith("ThingMaker Design can no longer reach your Dropbox account (401", settings.CurrentMessage);
			Assert.Equal("", Saved(data, "dropbox")["token"]);
			Assert.Empty(dropbox.Files);

			BuildTests.Tap(Connect);
			OpenAppURL(Browse(Engine.OpenedURLs.Last()));
			BuildTests.Tap(Close);
			BuildTests.Tap(Cancel);
			// The PUTs made before this Make! are counted, so only the new ones are compared.
			int puts = dropbox.Requests.Count(r => r.StartsWith("PUT"));
			// With Hold set, a PUT is recorded on arrival. Cancel is tapped before Hold is
			// cleared.
			dropbox.Hold = true;
			BuildTests.Tap(Make);
			Until(() => dropbox.Requests.Count(r => r.StartsWith("PUT")) > puts);
			BuildTests.Tap(Cancel);
			dropbox.Hold = false;
			Until(() => dropbox.Files.Length == 1);
			// Sixty frames give the app time to start any further upload. After them exactly one
			// file and one new PUT must exist, and the upload pane must be closed.
			App.Frames(60);
			Assert.False(UnityEngine.Object.FindObjectOfType<RealizerPane>().GetComponentsInChildren<SlidePane>(true).First(p => p.name == "UploadPane").open);
			Assert.Single(dropbox.Files);
			Assert.Equal(puts + 1, dropbox.Requests.Count(r => r.StartsWith("PUT")));
		}
	}

	[Fact]
	public void MakeAgainWhileACancelledUploadIsStillUnderWayUploadsEachPlateOnce()
	{
		Model(nameof(CancelAndMakeAgain), PrintTests.Green);
	}

	public static void CancelAndMakeAgain(string data)
	{
		using (var dropbox = new DropboxServer())
		{
			ConnectDropbox(data, dropbox);
			dropbox.Hold = true;
			BuildTests.Tap(Make);
			Until(() => dropbox.Requests.Any(r => r.StartsWith("PUT")));
			BuildTests.Tap(Cancel);
			BuildTests.Tap(Make);
			dropbox.Hold = false;
			Until(() => UploadText.StartsWith("Uploaded"));
			// Skip(1) drops the held PUT from the cancelled Make!. The second Make! must send two
			// PUTs, each to a different request line.
			string[] again = dropbox.Requests.Where(r => r.StartsWith("PUT")).Skip(1).ToArray();
			Assert.Equal(2, again.Length);
			Assert.Equal(again.Distinct(), again);
		}
	}
}
