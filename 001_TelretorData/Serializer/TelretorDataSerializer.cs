using System;
using System.Reflection;

using ProtoBuf;
using ProtoBuf.Meta;

/// <summary>
/// The protobuf-net model for the TelretorData types, loaded by name (UserSettings, ProtoLoader).
/// The shipped app had it precompiled; this one hands each call on to protobuf-net's runtime model,
/// keeping that model's keys so that nested messages resolve through this model as well.
/// </summary>
public sealed class TelretorDataSerializer : TypeModel
{
    private static readonly RuntimeTypeModel runtime = RuntimeTypeModel.Create();

    private readonly Func<Type, int> getKey;
    private readonly Action<int, object, ProtoWriter> serialize;
    private readonly Func<int, object, ProtoReader, object> deserialize;

    public TelretorDataSerializer()
    {
        getKey = Bind<Func<Type, int>>("GetKeyImpl");
        serialize = Bind<Action<int, object, ProtoWriter>>("Serialize");
        deserialize = Bind<Func<int, object, ProtoReader, object>>("Deserialize");
    }

    private static T Bind<T>(string name) where T : Delegate
    {
        Type[] args = Array.ConvertAll(typeof(T).GetMethod("Invoke").GetParameters(), p => p.ParameterType);
        MethodInfo method = typeof(RuntimeTypeModel).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, args, null);
        return (T)Delegate.CreateDelegate(typeof(T), runtime, method);
    }

    protected override int GetKeyImpl(Type key)
    {
        return getKey(key);
    }

    protected override void Serialize(int key, object value, ProtoWriter dest)
    {
        serialize(key, value, dest);
    }

    protected override object Deserialize(int key, object value, ProtoReader source)
    {
        return deserialize(key, value, source);
    }
}
