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
		if (settingsFile != null)
		{
			Directory.CreateDirectory(data);
			File.WriteAllText(Path.Combine(data, "settings"), settingsFile);
		}
		App.Start(data);
		for (int i = 0; i + 1 < prefs.Length; i += 2)
			PlayerPrefs.SetString(prefs[i], prefs[i + 1]);
		App.Frames(2);
		Player.Press("Accept");
		App.Frames(5);
	}

	// The browser opens the page; the address it is sent on to
	private static string Browse(string url)
	{
		using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
			return client.GetAsync(url).Result.Headers.Location.OriginalString;
	}

	// Frames until the condition holds (at most 10 s)
	private static void Until(Func<bool> done)
	{
		for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; System.Threading.Thread.Sleep(5))
			App.Frames(1);
		Assert.True(done());
	}

	// The system hands the app a URL of its scheme
	private static void OpenAppURL(string url)
	{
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
			StartMain(data, "{\"outputs\": {\"selected\": \"dropbox\"}}", "service_address:www.dropbox.com", dropbox.Address, Spark.Auth.API_BASE_KEY, spark.ApiBase);
			SettingsPane settings = UnityEngine.Object.FindObjectOfType<SettingsPane>();
			Spark.Auth auth = UnityEngine.Object.FindObjectOfType<Spark.Auth>();
			OpenAppURL("thingmakerdesignother://oauth2#access_token=abc");
			Assert.True(string.IsNullOrEmpty(settings.CurrentAuthToken));

			string dropboxReply = Browse(dropbox.Address + "/1/oauth2/authorize?response_type=token&client_id=k&redirect_uri=thingmakerdesigndropbox://oauth2");
			OpenAppURL(dropboxReply);
			Assert.Equal(dropboxReply.Split("access_token=")[1].Split('&')[0], TPNetUtils.Muddle(settings.CurrentAuthToken, false));
			Assert.Contains("GET /1/account/info", dropbox.Requests);
			Assert.False(auth.IsAuthenticated);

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
			PlayerPrefs.SetString(RemoteLogger.HOST_KEY, "127.0.0.1");
			PlayerPrefs.SetInt(RemoteLogger.PORT_KEY, host.Port);
			File.WriteAllText(Path.Combine(data, "settings"), "{\"outputs\": {\"localweb\": {\"port\": -1}}}");
			App.Frames(2);
			Player.Press("Accept");
			App.Frames(5);
			Debug.Log("After the switch");
			Until(() => host.Lines.Contains("Log: After the switch"));
			Assert.Contains("Log: Log upload enabled", host.Lines);
		}
	}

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
			Until(() => auth.IsGuestAuthenticated);
			byte[] others = { 8, 1, 18, 3, 65, 66, 67 };
			spark.Publish(2002, "others.bin", others);
			EventMessenger.AddListener<SparkGalleryItemReceivedEvent>(GalleryItem);
			Player.Press("BlueprintGalleryTab");
			Until(() => galleryItems.Count > 0 && galleryItems.Last().Completed);
			Assert.Equal(others, galleryItems.Last().StructureBytes);

			Player.Press("UserGalleryTab");
			App.Frames(30);
			Dictionary<string, byte[]> models = FileControl.SelectorState.ModelGuids.ToDictionary(g => g, g => File.ReadAllBytes(Path.Combine(data, "Models", g + ".bin")));
			Player.Press("Publish");
			Assert.True(GameObject.Find("SparkPopup").activeSelf);
			Player.Press("SparkLogin");
			OpenAppURL(Browse(Engine.OpenedURLs.Last()));
			Func<string, SparkAsset> published = g => ProtoLoader.loadObjectFromPath<Structure>("Models/" + g + ".bin").SparkAsset;
			Until(() => models.Keys.Any(g => published(g) != null));
			string guid = models.Keys.Single(g => published(g) != null);
			SparkServer.Asset asset = spark.Assets.Single(a => a.MemberId == spark.MemberId);
			Assert.True(asset.Published && published(guid).IsPublic);
			Assert.Equal(asset.Id, published(guid).SparkAssetID);
			Assert.Equal(models[guid], spark.FileData(asset.FileIds.Single()));
		}
	}
}
