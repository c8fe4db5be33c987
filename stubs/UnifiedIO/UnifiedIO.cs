// Stand-in for UnifiedIO (Asset Store cross-platform file API, absent here): File and Directory with paths relative to Application.persistentDataPath.
using System.IO;
using System.Text;
using IO = System.IO;

namespace UnifiedIO
{
    public static class Directory
    {
        public const string PathDelimiter = "/";

        public static bool Exists(string path)
        {
            return IO.Directory.Exists(Paths.Full(path));
        }

        // Creates the folder and any missing parents.
        public static void Create(string path)
        {
            IO.Directory.CreateDirectory(Paths.Full(path));
        }

        // Names (relative to the folder, not paths) of the files directly in it, in ordinal order.
        public static string[] EnumerateFiles(string path)
        {
            string[] full = IO.Directory.GetFiles(Paths.Full(path));
            string[] names = new string[full.Length];
            for (int i = 0; i < full.Length; i++) names[i] = Path.GetFileName(full[i]);
            System.Array.Sort(names, System.StringComparer.Ordinal);
            return names;
        }
    }

    public static class File
    {
        public static bool Exists(string path)
        {
            return IO.File.Exists(Paths.Full(path));
        }

        // Throws FileNotFoundException when the file is missing.
        public static void Delete(string path)
        {
            string full = Paths.Full(path);
            if (!IO.File.Exists(full)) throw new FileNotFoundException("File not found: " + path, path);
            IO.File.Delete(full);
        }

        // Replaces the destination if it exists.
        public static void Move(string from, string to)
        {
            IO.File.Move(Paths.Full(from), Paths.Full(to), true);
        }

        // Replaces the destination if it exists.
        public static void Copy(string from, string to)
        {
            IO.File.Copy(Paths.Full(from), Paths.Full(to), true);
        }

        public static string ReadText(string path)
        {
            return IO.File.ReadAllText(Paths.Full(path), Encoding.UTF8);
        }

        public static void WriteText(string path, string text)
        {
            IO.File.WriteAllText(Paths.Full(path), text ?? string.Empty, new UTF8Encoding(false));
        }

        public static byte[] ReadBytes(string path)
        {
            return IO.File.ReadAllBytes(Paths.Full(path));
        }

        public static void WriteBytes(string path, byte[] bytes)
        {
            IO.File.WriteAllBytes(Paths.Full(path), bytes ?? new byte[0]);
        }

        public static Stream GetReadStream(string path)
        {
            return new FileStream(Paths.Full(path), FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    static class Paths
    {
        // A path relative to persistentDataPath ('/' or '\' as separators); a rooted path is taken as it is.
        public static string Full(string path)
        {
            string root = UnityEngine.Application.persistentDataPath;
            string rel = (path ?? string.Empty).Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(root, rel));
        }
    }
}
