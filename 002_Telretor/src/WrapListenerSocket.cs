using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

/// <summary>
/// A listening TCP socket: the constructor binds and listens (and throws if it can't), then a background thread accepts
/// connections and hands each one, as a TcpClient, to the accept callback until Close().
/// </summary>
public class WrapListenerSocket
{
	private TcpListener listener;
	private Action<object> onAccept;

	public WrapListenerSocket(string ip, int port, Action<object> onAccept)
	{
		this.onAccept = onAccept;
		listener = new TcpListener(IPAddress.Parse(ip), port);
		listener.Start();
		Thread acceptThread = new Thread(AcceptLoop);
		acceptThread.IsBackground = true;
		acceptThread.Start();
	}

	// The port listened on; the one the system picked if 0 was asked for
	public int Port {
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	public void Close()
	{
		listener.Stop();
	}

	private void AcceptLoop()
	{
		while (true) {
			TcpClient client;
			try {
				client = listener.AcceptTcpClient();
			} catch (Exception) {
				return;	// Closed
			}
			try {
				onAccept(client);
			} catch (Exception e) {
				Debug.Log("Exception handling accepted connection: " + e);
				client.Close();
			}
		}
	}
}
