// Stands in for the remote log host (absent here): takes TCP connections on 127.0.0.1 at a free port and keeps the text
// lines they send. It stops when disposed or when its lifetime ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceServers
{
    public sealed class LogServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly Timer lifetime;
        readonly List<string> lines = new List<string>();

        public LogServer(int lifetimeSeconds = 300)
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            lifetime = new Timer(_ => Dispose(), null, lifetimeSeconds * 1000, Timeout.Infinite);
            Task.Run(Accept);
        }

        public int Port { get; private set; }

        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        public void Dispose()
        {
            lifetime.Dispose();
            listener.Stop();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Read(client));
            }
        }

        void Read(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            {
                string line;
                try
                {
                    while ((line = reader.ReadLine()) != null && lines.Count < 100000)
                        lock (lines) lines.Add(line);
                }
                catch (IOException) { }
            }
        }
    }
}
