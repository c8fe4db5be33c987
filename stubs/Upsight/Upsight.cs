// Stand-in for the Upsight analytics SDK (native plug-in, absent here): events are logged through Debug.Log and kept in Upsight.Recorded.
using System.Collections.Generic;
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

    static string Describe(Dictionary<string, object> properties)
    {
        return properties == null ? "{}" : MiniJSON.Json.Serialize(properties);
    }
}
