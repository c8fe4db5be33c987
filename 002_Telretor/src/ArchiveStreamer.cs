/*
 * Packs named byte buffers into one zip file in a Temp folder and serves the result. WriteArchive
 * writes each extras pair, then each ArchiveEntry's data, into a GUID-named archive. GetArchive
 * calls WriteArchive, reads the file back into memory and deletes it. ArchiveDownloadHandler sends
 * those bytes as an HTTP attachment.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnifiedIO;

public class ArchiveStreamer : Transmitter
{
    protected ArchiveEntry[] entries;
    /// <summary>
    /// Optional map of entry names to raw bytes, written ahead of the entries; it may be null.
    /// </summary>
    protected Dictionary<string,byte[]> extras;
	private Action<int> bytesCallback;

    public ArchiveStreamer(ArchiveEntry[] entries, Dictionary<string,byte[]> extras)
    {
        this.entries = entries;
        this.extras = extras;
    }

    public void WriteArchive(out string filePath)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        System.Text.StringBuilder directorySb = new System.Text.StringBuilder();
		
		directorySb.Append("Temp" + UnifiedIO.Directory.PathDelimiter);

        string path = directorySb.ToString();

        // Make sure directory exists
        if (!UnifiedIO.Directory.Exists(path))
        {
            UnifiedIO.Directory.Create(path);
        }

        sb.Append(path);
        // A new GUID on each call gives every archive its own file name.
        sb.Append(System.Guid.NewGuid().ToString());
        sb.Append(".zip");
        string relativeFileName = sb.ToString();

        filePath = relativeFileName;

        try
        {
            int totalLength = 0;
            if (extras != null)
            {
                totalLength = extras.Count;            
            }
            // Extras take the first indices and entries follow: with 2 extras and 3 entries, i
            // runs from 0 to 4, i 0 and 1 read extras, and i 2 to 4 read entries[0] to entries[2].
            for (int i = 0; i < entries.Length + totalLength; ++i)
            {
                string entryName;
                byte[] buffer;
                if (i < totalLength && extras != null)
                {
                    // Keys and Values of an unchanged Dictionary enumerate in the same order, so
                    // index i pairs each name with its own bytes.
                    entryName = "" + extras.Keys.ElementAt(i);
                    buffer = extras.Values.ElementAt(i);
                }
                else
                {
                    ArchiveEntry entry = entries[i-totalLength];
                    entryName = entry.entryName;
                    buffer = entry.GetData();
                    
                    // A null result skips the entry, so it is neither written nor reported to the
                    // callback.
                    if (buffer == null)
                    {
                        Debug.Log("Skiping entry: " + entryName + ", no data returned");
                        continue;
                    }
                }

                // Every entry is written to the same path under the persistent data folder, while
                // filePath keeps the relative form.
                lzip.buffer2File(
                    9, // Compression level 9 (best)
                    Const.PersistentDataPath + UnifiedIO.Directory.PathDelimiter + relativeFileName,
                    entryName,
                    buffer,
                    true
                );
                if (bytesCallback != null)
                {
                    bytesCallback(buffer.Length);
                }
            }
        }
        catch (Exception ex)
        {
            // A null filePath marks a failed write for the caller.
            filePath = null;
            Debug.Log("Exception creating/pushing ZIP file: " + ex);
        }
    }

    public byte [] GetArchive()
    {
        string filePath;
        WriteArchive(out filePath);

        byte[] raw = null;
        using (Stream fileStream = UnifiedIO.File.GetReadStream(filePath))
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                int count;
                // Copies the file in 16 KB chunks until Read returns 0 at the end of the stream.
                byte[] buffer = new byte[0x4000];

                while ((count = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    memStream.Write(buffer, 0, count);
                }

                raw = memStream.ToArray();
            }
        }

        // A failed delete is only logged, and the archive bytes are still returned.
        try
        {
            UnifiedIO.File.Delete(filePath);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not delete file for some reason: " + e.Message);
        }

        return raw;
    }
    
    /// <summary>
    /// The callback receives the uncompressed byte count of each entry as it is written.
    /// </summary>
    public void SetBytesSendCallback(Action<int> cb)
    {
        bytesCallback = cb;
    }
}

[Serializable]
public class ArchiveDownloadHandler : ArchiveStreamer
{
    public ArchiveDownloadHandler(ArchiveEntry[] entries, Dictionary<string,byte[]> extras) : base (entries, extras)
    {}

    public override void Handle(Http request, string fileName)
    {
        try {
            byte[] zipRaw = GetArchive();

            // Content-Length is the zip's byte count. If any exception is thrown, it is only
            // logged and no response is sent.
            request.SendMessage(
                "HTTP/1.1 200 OK\r\n" +
                "Content-Type: application/zip\r\n" +
                "Content-Length: " + zipRaw.Length + "\r\n" +
                "content-disposition: attachment; filename=\"" + fileName + "\"\r\n" +
                "connection: close\r\n\r\n",
                zipRaw
        );
        
        } catch (Exception e) {
            Debug.Log("Exception handling request for file " + fileName + ": " + e);
        }

    }
}
