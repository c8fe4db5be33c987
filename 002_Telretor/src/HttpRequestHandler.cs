using System;
using System.Net.Sockets;

/// <summary>
/// Listens on an address and port and hands each HTTP request arriving there, as an Http connection, to a handler
/// delegate on the accepting thread, until StopListening().
/// </summary>
public class HttpRequestHandler
{
	private WrapListenerSocket listener;

	public HttpRequestHandler(string ip, int port, Action<Http> handler)
	{
		listener = new WrapListenerSocket(ip, port, (s) => handler(new Http((TcpClient)s, 20000)));
	}

	public void StopListening()
	{
		if (listener != null)
			listener.Close();
		listener = null;
	}
}
