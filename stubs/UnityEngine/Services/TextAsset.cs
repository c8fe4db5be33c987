// Stand-in for UnityEngine.TextAsset (Unity engine, absent here).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private byte[] data;
        private string textValue;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            textValue = text ?? "";
            data = Encoding.UTF8.GetBytes(textValue);
        }

        internal TextAsset(byte[] bytes, string assetName)
        {
            data = bytes ?? new byte[0];
            int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
            textValue = Encoding.UTF8.GetString(data, skip, data.Length - skip);
            name = assetName;
        }

        public string text { get { return textValue; } }

        public byte[] bytes { get { return (byte[])data.Clone(); } }

        public override string ToString() { return textValue; }
    }
}
