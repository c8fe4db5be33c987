// Stand-in for the Upsight analytics SDK (native plug-in, absent here): events are logged through Debug.Log and kept in Upsight.Recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Upsight
{
    // Stand-in only: every event recorded, as "name {props}", in order.
    public static readonly List<string> Recorded = new List<string>();

    // Stand-in only: set by init().
    public static bool Initialized { get; private set; }

    // A host reset (Engine.Reset) starts a new run: nothing recorded, not initialized.
    static Upsight()
    {
        Engine.OnReset += () =>
        {
            lock (Recorded) Recorded.Clear();
            Initialized = false;
        };
    }

    public static void init()
    {
        Initialized = true;
        Debug.Log("Upsight: init");
    }

    public static void recordAnalyticsEvent(string eventName, Dictionary<string, object> properties = null)
    {
        string line = eventName + " " + Describe(properties);
        lock (Recorded) Recorded.Add(line);
        Debug.Log("Upsight: " + line);
    }

    static string Describe(object value)
    {
        if (value == null) return "{}";
        StringBuilder sb = new StringBuilder();
        Append(sb, value);
        return sb.ToString();
    }

    static void Append(StringBuilder sb, object value)
    {
        if (value == null) { sb.Append("null"); return; }
        if (value is string s) { sb.Append('"').Append(s.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"'); return; }
        if (value is bool b) { sb.Append(b ? "true" : "false"); return; }
        if (value is IDictionary dict)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry e in dict)
            {
                if (!first) sb.Append(", ");
                first = false;
                Append(sb, e.Key.ToString());
                sb.Append(": ");
                Append(sb, e.Value);
            }
            sb.Append('}');
            return;
        }
        if (value is IEnumerable list)
        {
            sb.Append('[');
            bool first = true;
            foreach (object item in list)
            {
                if (!first) sb.Append(", ");
                first = false;
                Append(sb, item);
            }
            sb.Append(']');
            return;
        }
        if (value is IFormattable f) { sb.Append(f.ToString(null, CultureInfo.InvariantCulture)); return; }
        sb.Append(value);
    }
}
