/*
 * Keeps one process-wide settings object, read from Unity PlayerPrefs on first use and written
 * back on request. Reading Instance runs the Nested static constructor once, which decodes a
 * base64 string into protobuf bytes and deserializes them with a serializer created by reflection;
 * Syncronize runs the reverse path.
 */
using System;
using System.IO;

using UnityEngine;

using ProtoBuf;

[ProtoContract]
public class UserSettings {
    
    public static UserSettings Instance {
        get {
            return Nested.instance;
        }
    }
    
    private static ProtoBuf.Meta.TypeModel Serializer {
        get {
            return Nested.serializer;
        }
    }
    
    private class Nested {
        
        internal static ProtoBuf.Meta.TypeModel _serializer;
        
        internal static readonly UserSettings instance;
        
        static Nested() {
            instance = UserSettings.LoadUserSettings();
        }
        
        internal static ProtoBuf.Meta.TypeModel serializer {
            get {
                if ((_serializer == null)) {
                    // Created once from type and assembly names, both "TelretorDataSerializer",
                    // then cached.
                    _serializer = ((ProtoBuf.Meta.TypeModel)(System.Activator.CreateInstance("TelretorDataSerializer", "TelretorDataSerializer").Unwrap()));
                }
                return _serializer;
            }
        }
    }
    
    private const string PREFS_PLAYER_SETTINGS = "prefs_player_settings_pb";
    
    [ProtoMember(1)]
    public bool OptOutOfTracking {
        get;
        set;
    }
    
    public void Syncronize() {
        MemoryStream stream = new MemoryStream();
        Serializer.Serialize(stream, this);
        string base64 = Convert.ToBase64String(stream.ToArray());
        // Only sets the value; writing PlayerPrefs to disk is left to Unity.
        PlayerPrefs.SetString(PREFS_PLAYER_SETTINGS, base64);
    }
    
    private static UserSettings LoadUserSettings() {
        string base64 = PlayerPrefs.GetString(PREFS_PLAYER_SETTINGS, null);
        // An absent or empty entry yields fresh defaults, so OptOutOfTracking starts false.
        if (!string.IsNullOrEmpty(base64)) {
            //initially load the data
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64))) {
                return ((UserSettings)(Serializer.Deserialize(stream, null, typeof(UserSettings))));
            }
        }
        return new UserSettings();
    }
}
