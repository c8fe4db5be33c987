using System;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// Sends the app's log lines, as they are logged, to a log host over TCP, one line each ("Type: message"). The settings
/// pane switches it on with the magic port -1; the host and port are the PlayerPrefs values under HOST_KEY and PORT_KEY.
/// </summary>
public class RemoteLogger
{
	public const string HOST_KEY = "remote_log_host";
	public const string PORT_KEY = "remote_log_port";

	private SimplePool sender = new SimplePool(1);
	private TcpClient connection = null;
	private string host;
	private int port;

	public void Start()
	{
		host = PlayerPrefs.GetString(HOST_KEY, string.Empty);
		port = PlayerPrefs.GetInt(PORT_KEY, 0);
		if (host == string.Empty || port <= 0) {
			Debug.Log("No remote log host set, not uploading the log");
			return;
		}
		sender.Start(Send);
		Application.logMessageReceivedThreaded += LogReceived;
	}

	public void Stop()
	{
		Application.logMessageReceivedThreaded -= LogReceived;
		sender.StopThreads(true);
		if (connection != null)
			connection.Close();
		connection = null;
	}

	private void LogReceived(string condition, string stackTrace, LogType type)
	{
		sender.EnqueueTask(type + ": " + condition + (string.IsNullOrEmpty(stackTrace) ? string.Empty : "\n" + stackTrace) + "\n");
	}

	// Runs on the sender thread; logs nothing, as that would come back here
	private void Send(object line)
	{
		try {
			if (connection == null)
				connection = new TcpClient(host, port);
			byte[] data = Encoding.UTF8.GetBytes((string)line);
			connection.GetStream().Write(data, 0, data.Length);
		} catch (Exception) {
			// The line is lost; the next one connects again
			if (connection != null)
				connection.Close();
			connection = null;
		}
	}
}
