// Stand-in helper (no Unity counterpart): formats numbers in the math types' ToString as Unity's Mono runtime prints them.
using System.Globalization;

namespace UnityEngine
{
    internal static class UnityFormat
    {
        // Invariant culture; a value that rounds to zero prints without a minus sign ("0.0", not "-0.0").
        internal static string F(float value, string format)
        {
            string s = value.ToString(format, CultureInfo.InvariantCulture);
            if (s.Length > 1 && s[0] == '-' && s.IndexOfAny(new[] { '1', '2', '3', '4', '5', '6', '7', '8', '9' }) < 0 && !float.IsNaN(value)) s = s.Substring(1);
            return s;
        }
        internal static string F1(float value) { return F(value, "F1"); }
    }
}
