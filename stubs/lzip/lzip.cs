// Stand-in for lzip (native zip/unzip plug-in for Unity, absent here): buffer2File writes a byte buffer as an entry of a zip file through System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

public class lzip
{
    // Writes buffer as entry entryName of the zip at zipPath (level 0-9). append: add to an existing archive
    // (an entry of the same name is replaced); otherwise the archive is created anew. Returns false on failure.
    public static bool buffer2File(int levelOfCompression, string zipArchive, string arc_filename, byte[] buffer, bool append = false)
    {
        if (zipArchive == null || arc_filename == null || buffer == null) return false;
        try
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(zipArchive));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            bool update = append && File.Exists(zipArchive);
            using (FileStream fs = new FileStream(zipArchive, update ? FileMode.Open : FileMode.Create, FileAccess.ReadWrite))
            using (ZipArchive zip = new ZipArchive(fs, update ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                if (update)
                {
                    ZipArchiveEntry old = zip.GetEntry(arc_filename);
                    if (old != null) old.Delete();
                }
                ZipArchiveEntry entry = zip.CreateEntry(arc_filename, Level(levelOfCompression));
                using (Stream es = entry.Open()) es.Write(buffer, 0, buffer.Length);
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    static CompressionLevel Level(int level)
    {
        if (level <= 0) return CompressionLevel.NoCompression;
        if (level <= 3) return CompressionLevel.Fastest;
        if (level <= 8) return CompressionLevel.Optimal;
        return CompressionLevel.SmallestSize;
    }
}
