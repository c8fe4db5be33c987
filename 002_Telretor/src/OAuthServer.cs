using System;
using System.Net;
using System.Text;
using UnityEngine;

/// <summary>
/// Receives an OAuth provider's redirect (Google's sign-in sends the browser to http://localhost:port/?code=…): a web
/// server on a port of this machine that the system picks, handing the URL of each request with parameters to the
/// callback given to StartServer, on its worker thread.
/// </summary>
public class OAuthServer : WebServer
{
	private const string DONE_MSG = "<HTML><BODY><h1>ThingMaker Design</h1>\n<h3>Sign-in received, you can return to the app.</h3></BODY></HTML>";

	private Action<string> callback = null;

	// prt is the callback receiving the redirect URL
	public override bool StartServer(object prt, int numWorkers)
	{
		callback = (Action<string>)prt;
		if (listener == null) {
			try {
				listener = new WrapListenerSocket(IPAddress.Loopback.ToString(), 0, ListenerHandler);
			} catch (Exception e) {
				Debug.Log("OAuthServer failed to bind or listen: " + e);
				return false;
			}
			StartThreads(numWorkers);
		}
		return true;
	}

	public int ListeningPort()
	{
		return listener != null ? listener.Port : -1;
	}

	protected override void RequestHandler(object task)
	{
		try {
			Http request = (Http)task;
			String[] comps = Http.ParseHeadline(request.ReadLine(), new String[] { "GET" });
			request.ReadHeaders();
			String url = "http://" + request.headers["host"] + comps[1];

			byte[] msgBody = Encoding.UTF8.GetBytes(DONE_MSG);
			request.SendMessage("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: "
				+ msgBody.Length + "\r\nconnection: close\r\n\r\n", msgBody);
			request.Close();

			if (comps[1].Contains("?"))
				callback(url);
		} catch (Exception e) {
			Debug.Log("Exception processing OAuth redirect: " + e);
		}
	}
}
