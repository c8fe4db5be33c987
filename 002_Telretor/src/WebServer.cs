/*
 * Serves named byte blobs over HTTP from inside the app. Start loads every TextAsset under the
 * siteFiles Resources folder into serverFiles as a FileTransmitter. StartServer opens a
 * WrapListenerSocket on the local IP and starts a SimplePool whose workers run RequestHandler.
 * Each accepted client is wrapped in an Http object and queued. A worker then reads the request
 * line and headers, looks up the trimmed path and lets the matching Transmitter reply; otherwise
 * it sends a 404, or a 503 while the server is disabled. The main thread and the workers share
 * serverFiles and use it under serverFilesLock.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Security;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;


public class WebServer : MonoBehaviour {

    public const String DISABLED_MSG = "<HTML><BODY><h1>ThingMaker Design's Local Web Server Halted</h1>\n" +
        "<h3>Your mobile device's ThingMaker Design Web Server is currently not running. Please start the Web server again by touching the round green button on the 3D Printing bar.</h3></BODY></HTML>";
    public string siteFiles = "SiteFiles";

    protected SimplePool threadPool = null;
    protected WrapListenerSocket listener = null;
    /// <summary>
    /// Keys are request paths with their outer slashes removed. The empty key serves requests for
    /// the bare root.
    /// </summary>
    private Dictionary<String, Transmitter> serverFiles = new Dictionary<String, Transmitter>();
    private Mutex serverFilesLock = new Mutex();
    /// <summary>
    /// Workers check this on every request, so setting disabled turns replies into 503 pages
    /// without closing the listener.
    /// </summary>
    private bool isDisabled = false;

    public void SetFile(String fileName, Transmitter handler)
    {
        serverFilesLock.WaitOne();
        serverFiles[fileName] = handler;
        serverFilesLock.ReleaseMutex();
    }

    public void RemoveFile(String fileName)
    {
        serverFilesLock.WaitOne();
        serverFiles.Remove(fileName);
        serverFilesLock.ReleaseMutex();
    }

    /// <summary>
    /// Keys are collected first and removed in a second loop, because a Dictionary can't be changed
    /// while its Keys are enumerated. pred runs under the lock during that enumeration, so it must
    /// not change serverFiles itself.
    /// </summary>
    public void RemoveAllFilesMatching(Func<string,Transmitter,bool> pred) {
        List<string> toRemove = new List<string> ();

        serverFilesLock.WaitOne ();
        foreach (string k in serverFiles.Keys) {
            if(pred(k,serverFiles[k]))
                toRemove.Add (k);
        }
        foreach (string k in toRemove) {
            serverFiles.Remove(k);
            GCHack.Free ();
        }
        serverFilesLock.ReleaseMutex ();
    }

    public void Start()
    {
        TextAsset[] webServerContents = Resources.LoadAll<TextAsset>(this.siteFiles);
        if (webServerContents.Length == 0)
        {
            Debug.Log("Warning: no files found in web server resource folder: " + siteFiles);
        }
    
        for (int i = 0; i < webServerContents.Length; i++)
        {
            String fileName = webServerContents[i].name;
            FileTransmitter transmitter = new FileTransmitter(webServerContents[i].bytes);
            serverFiles[fileName] = transmitter;
            // The match is case-insensitive. The same transmitter is also stored under the empty
            // key, so GET / (trimmed to "") serves the index page.
            if (fileName.ToLower() == "index.html")
            {
                serverFiles[String.Empty] = transmitter;
            }
        }
    }

    /// <summary>
    /// prt must hold a boxed int, or the cast throws. If a listener already exists, the call only
    /// clears disabled and returns true. It returns false, without starting workers, when there is
    /// no local IP or the socket can't be created.
    /// </summary>
    public virtual bool StartServer(object prt, int numWorkers = 1)
    {
        int port = (int)prt;
        isDisabled = false;

        if (listener == null)
        {
            Debug.Log("No listener, starting Web Server on port " + port);

            String ipAddress = TPNetUtils.LocalIPAddress();
            if (ipAddress == null)
            {
                Debug.Log("No network, not starting WebServer");
                return false;
            }

            try
            {
                if (listener != null) 
                    listener.Close();

                listener = new WrapListenerSocket(ipAddress, port, ListenerHandler);
            }
            catch (Exception e)
            {
                Debug.Log("WebServer failed to bind or listen to port " + port + ": " + e);
                return false;
            }

            StartThreads(numWorkers);
        }
        return true;
    }

    public bool IsServerRunning() 
    { 
        return listener != null;
    }

    public bool disabled
    {
        get{ return isDisabled;}
        set{ isDisabled = value;}
    }

    /// <summary>
    /// Does nothing when no listener exists. Otherwise it closes the listener, stops the pool
    /// (waiting for workers if asked) and drops both, so StartServer can start again.
    /// </summary>
    public void StopServer(bool waitForWorkers = true)
    {
        if (listener != null)
        {
            Debug.Log("Shutting down webserver ...");
            listener.Close();
            listener = null;
            threadPool.StopThreads(waitForWorkers);
            threadPool = null;
            Debug.Log("WebServer shutdown complete.");
            listener = null;
        }
    }

    protected void StartThreads(int numWorkers)
    {
        threadPool = new SimplePool(numWorkers);
        threadPool.Start(RequestHandler);
    }

    /// <summary>
    /// Runs once per accepted connection. It only queues the work, and a pool worker does the
    /// reading and replying.
    /// </summary>
    protected void ListenerHandler(object s)
    {
        TcpClient client = (TcpClient)s;
        if (client != null)
        {
            Debug.Log("Enqueueing request for worker");
            threadPool.EnqueueTask(new Http(client, 20000));
        }
        else
        {
            Debug.Log("Unexpected: no socket in ListenerHandler");
        }
    }
  
    /// <summary>
    /// Runs on a pool worker for each Http task. Any exception is caught and logged here, so it
    /// doesn't escape to the worker.
    /// </summary>
    protected virtual void RequestHandler(object task)
    {
        try
        {
            Http request = (Http)task;
            byte[] msgBody = null;
            if (isDisabled)
            {
                Debug.Log("WebServer: Server Halted.");
                msgBody = Encoding.UTF8.GetBytes(DISABLED_MSG);
                request.SendMessage("HTTP/1.1 503 Server was halted by user\r\nContent-Type: text/html\r\nContent-Length: " 
                    + msgBody.Length + "\r\nconnection: close\r\n\r\n", msgBody);
            }
            else
            {    
                String headline = request.ReadLine();
                String[] comps = Http.ParseHeadline(headline, new String[] { "GET" });
            
                request.ReadHeaders();

                // Trim removes only leading and trailing slashes and backslashes. So
                // /img/logo.png/ becomes img/logo.png, while inner separators and anything after a
                // ? stay in the key.
                String fileName = comps[1].Trim('/', '\\');
                Transmitter handler = null;
                // The lock covers only the lookup, so a slow handler doesn't hold up SetFile or
                // RemoveFile.
                serverFilesLock.WaitOne();
                bool found = serverFiles.TryGetValue(fileName, out handler);
                serverFilesLock.ReleaseMutex();
            
                if (found)
                {
                    Debug.Log("Handling request for " + fileName);
                    handler.Handle(request, fileName);                
                }
                else
                {
                    Debug.Log("WebServer File not found: " + fileName);
                    // SecurityElement.Escape turns characters such as < and & in the echoed name
                    // into entities, so they show as text.
                    msgBody = Encoding.UTF8.GetBytes("<HTML><BODY><h1>File " + SecurityElement.Escape(fileName) + " not found</h1>\n" +
                        "<h3>You might want to try reloading this page.</h3></BODY></HTML>");
                    // Content-Length uses the encoded byte count, which differs from the string
                    // length when non-ASCII characters appear.
                    request.SendMessage("HTTP/1.1 404 File not found\r\nContent-Type: text/html\r\nContent-Length: " 
                        + msgBody.Length + "\r\nconnection: close\r\n\r\n", msgBody);
                }
            }
            request.Close();
        }
        catch (Exception e)
        {
            Debug.Log("Exception processing request: " + e);
        }       
    }

    /// <summary>
    /// Serves one fixed byte array. HTML is returned after marker substitution, and anything else
    /// is returned as is.
    /// </summary>
    [System.Serializable]
    public class FileTransmitter : Transmitter 
    {
        private byte[] data;
        public FileTransmitter(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// This is static, so substitutions set through SetSubstitution apply to every
        /// FileTransmitter.
        /// </summary>
        private static Dictionary<string, string> mapStrings = new Dictionary<string, string>();
        private static Mutex mapStringsLock = new Mutex();
        public override void Handle(Http request, String fileName) 
        {
            // The extension is the text after the last dot. Split always yields at least one part,
            // so a name without a dot uses the whole name: readme gives readme. The empty root key
            // gives "", which takes the HTML branch.
            String[] filenameParts = fileName.ToLower().Split('.');
            String extension = null;
            if (filenameParts.Length > 0)
            {
                extension = filenameParts[filenameParts.Length - 1];
            }

            if (!string.IsNullOrEmpty(extension) && extension != "html")
            {
                request.SendMessage("HTTP/1.1 200 OK\r\nContent-Type: " + WebServer.GetMimeType(extension) 
                    + "\r\nContent-Length: " + data.Length + "\r\nconnection: close\r\n\r\n", data);
            }
            else
            {
                String s = Encoding.UTF8.GetString(data, 0, data.Length);
                mapStringsLock.WaitOne();
                // Markers are replaced in dictionary enumeration order, which isn't guaranteed. So
                // a replacement that contains another marker may or may not be replaced as well.
                foreach (string mapStr in mapStrings.Keys)
                {
                    s = s.Replace(mapStr, mapStrings[mapStr]);
                }
                mapStringsLock.ReleaseMutex();

                byte[] body = Encoding.UTF8.GetBytes(s);
                request.SendMessage("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " 
                    + body.Length + "\r\nconnection: close\r\n\r\n", body);
            }

        }

        /// <summary>
        /// Adds or replaces a marker. It affects HTML served after the call, not pages already
        /// sent.
        /// </summary>
        public static void SetSubstitution(string marker, string replacement)
        {
            mapStringsLock.WaitOne();
            mapStrings[marker] = replacement;
            mapStringsLock.ReleaseMutex();
        }
    }

    /// <summary>
    /// html, txt and css map to text/&lt;ext&gt;. Every other extension gets an image/ prefix, so
    /// png gives image/png.
    /// </summary>
    public static string GetMimeType(String extension) 
    {
        if (extension == "html" || extension == "txt" || extension == "css")
        {
            return "text/"+extension;
        }
        return "image/"+extension;
    }
}
