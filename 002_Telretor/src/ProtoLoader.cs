using System;
using System.IO;
using UnityEngine;
using ProtoBuf.Meta;

/// <summary>
/// Reads and writes the app's protobuf data (TelretorData: models, scenes, poses, the selector state) through the
/// TelretorDataSerializer model, as UserSettings does. Paths are relative to Application.persistentDataPath.
/// </summary>
public static class ProtoLoader
{
	private static TypeModel serializer;

	private static TypeModel Serializer {
		get {
			if (serializer == null)
				serializer = (TypeModel)Activator.CreateInstance("TelretorDataSerializer", "TelretorDataSerializer").Unwrap();
			return serializer;
		}
	}

	// Null (default) when the file is missing.
	public static T loadObjectFromPath<T>(string path)
	{
		if (!UnifiedIO.File.Exists(path))
			return default(T);
		return deserializeProtoObject<T>(UnifiedIO.File.ReadBytes(path));
	}

	public static void saveObjectToPath<T>(string path, T obj)
	{
		UnifiedIO.File.WriteBytes(path, serializeProtoObject(obj));
	}

	// From the bytes of a TextAsset in Resources.
	public static T loadObjectFromResources<T>(string path)
	{
		return deserializeProtoObject<T>(Resources.Load<TextAsset>(path).bytes);
	}

	public static byte[] serializeProtoObject<T>(T obj)
	{
		using (MemoryStream stream = new MemoryStream()) {
			Serializer.Serialize(stream, obj);
			return stream.ToArray();
		}
	}

	public static T deserializeProtoObject<T>(byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data)) {
			return (T)Serializer.Deserialize(stream, null, typeof(T));
		}
	}
}
