using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Network helpers for the web servers, the settings pane and the uploaders: the device's LAN address, JSON/REST requests
/// over an Http connection, URL parameters, token obfuscation and byte counts for the user.
/// </summary>
public static class TPNetUtils
{
	// PlayerPrefs key: an address LocalIPAddress answers instead of the device's, e.g. 127.0.0.1 to keep the servers on this machine
	public const string LOCAL_IP_KEY = "local_ip_address";

	// Http.Status shows status codes without their messages (set by the Realizer on small screens)
	public static bool STATUSCODES_ONLY = false;

	private const string MUDDLE_KEY = "ThingMaker Design";
	private static readonly string[] BYTE_UNITS = { "B", "KB", "MB", "GB" };

	// The device's LAN IPv4 address (the first of an interface that is up), or null when offline
	public static string LocalIPAddress()
	{
		// A stored address is returned as it is, without checking that any interface holds it.
		string ip = PlayerPrefs.GetString(LOCAL_IP_KEY, string.Empty);
		if (ip != string.Empty)
			return ip;
		foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
			// Interfaces that are down or loopback are skipped; the first IPv4 address in the
			// order the system lists them wins.
			if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				continue;
			foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses) {
				if (addr.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addr.Address))
					return addr.Address.ToString();
			}
		}
		return null;
	}

	// Splits "a=1&b=2" (a URL's query or fragment) into its parameters; the values stay escaped
	public static Dictionary<string, string> ParseURLParameters(string paramString)
	{
		Dictionary<string, string> args = new Dictionary<string, string>();
		// Each pair splits at its first '=', so a value may contain '='. A pair without one maps
		// to an empty value, a repeated key keeps its last value, and an empty string yields one
		// empty key.
		foreach (string pair in paramString.Split('&')) {
			int eq = pair.IndexOf('=');
			if (eq == -1)
				args[pair] = string.Empty;
			else
				args[pair.Substring(0, eq)] = pair.Substring(eq + 1);
		}
		return args;
	}

	// Obscures (muddle true) or reveals again (muddle false) a token or secret, so stored ones don't read as they are.
	// Each printable ASCII character is rotated by a key that changes with its position.
	public static string Muddle(string s, bool muddle)
	{
		char[] chars = s.ToCharArray();
		for (int i = 0; i < chars.Length; i++) {
			// Only characters 33 to 126 move, within those 94; spaces, controls and non-ASCII
			// stay. Example: c 90 with shift 10 gives 6, and back, 6 - 10 + 94 gives 90. Changing
			// the key or the shift makes stored values unreadable.
			int c = chars[i] - 33;
			if (c < 0 || c >= 94)
				continue;
			int shift = (MUDDLE_KEY[i % MUDDLE_KEY.Length] + i) % 94;
			chars[i] = (char)(33 + (muddle ? c + shift : c - shift + 94) % 94);
		}
		return new string(chars);
	}

	// "512 B", "12.3 KB", "4.5 MB"
	public static string FormatBytes(long bytes)
	{
		double size = bytes;
		int unit = 0;
		// Stops at GB. Below 1024 the count is shown whole; 1536 gives "1.5 KB".
		while (size >= 1024 && unit < BYTE_UNITS.Length - 1) {
			size /= 1024;
			unit++;
		}
		return (unit == 0 ? bytes.ToString() : size.ToString("F1")) + " " + BYTE_UNITS[unit];
	}

	// Sends a request without a body on conn and returns the JSON object replied, or null; conn.statusCode has the status
	public static Dictionary<string, object> JSONRequest(Http conn, string head, int maxLen)
	{
		return RESTRequest(conn, head, null, maxLen);
	}

	public static Dictionary<string, object> RESTRequest(Http conn, string head, int maxLen)
	{
		return RESTRequest(conn, head, null, maxLen);
	}

	// Sends a request with a body on conn and returns the JSON object replied, or null; conn.statusCode has the status.
	// The head ends with its blank line; the body's Content-Length goes in before it.
	public static Dictionary<string, object> RESTRequest(Http conn, string head, string body, int maxLen)
	{
		byte[] data = null;
		if (body != null) {
			data = Encoding.UTF8.GetBytes(body);
			// Drops the last "\r\n", adds Content-Length in UTF-8 bytes rather than characters,
			// and ends the head again, so "...\r\n\r\n" becomes "...\r\nContent-Length:
			// 5\r\n\r\n". The head must end in "\r\n\r\n".
			head = head.Substring(0, head.Length - 2) + "Content-Length: " + data.Length + "\r\n\r\n";
		}
		conn.Request(head, data, 0x10000, maxLen);
		if (conn.responseData == null)
			return null;
		// A reply that isn't a JSON object also gives null.
		return Json.Deserialize(Encoding.UTF8.GetString(conn.responseData, 0, conn.responseBytes)) as Dictionary<string, object>;
	}
}
