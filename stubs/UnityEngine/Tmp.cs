namespace UnityEngine { public static class PlayerPrefs { public static string GetString(string k, string d){return d;} public static void SetString(string k,string v){} } }
