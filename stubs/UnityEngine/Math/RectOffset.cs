// Stand-in for UnityEngine.RectOffset (Unity engine, absent here).
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's RectOffset, this stub has no four-argument constructor, Add or Remove.
    /// </summary>
    public class RectOffset
    {
        public RectOffset() { }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
        }
    }
}
