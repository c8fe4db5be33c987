using System;
using UnityEngine;

/// <summary>
/// Where the outside services are reached. Each host the app names (www.dropbox.com, api-content.dropbox.com,
/// accounts.google.com, www.googleapis.com) is reached over TLS at its own name, unless PlayerPrefs
/// "service_address:&lt;host&gt;" gives another address, e.g. http://127.0.0.1:5001 for a server on this machine
/// (a plain connection when its scheme is http).
/// </summary>
public static class ServiceAddress
{
	public const string KEY_PREFIX = "service_address:";

	// "https://www.googleapis.com", or the address set for the host; no trailing slash
	public static string Url(string host)
	{
		return PlayerPrefs.GetString(KEY_PREFIX + host, "https://" + host).TrimEnd('/');
	}

	// Connects http to the host's address: TLS for https, a plain connection for http
	public static Http Connect(Http http, string host, int timeout)
	{
		Uri uri = new Uri(Url(host));
		return uri.Scheme == Uri.UriSchemeHttps ? http.SSLConnect(uri.Host, uri.Port, timeout) : http.Connect(uri.Host, uri.Port, timeout);
	}
}
