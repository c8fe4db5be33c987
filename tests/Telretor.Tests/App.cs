using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;

/// <summary>Starts the app as the Player does, and runs frames.</summary>
public static class App
{
	public static string NewDataFolder()
	{
		// A new GUID folder per call, so no two launches share saved models or settings.
		return Path.Combine(Path.GetTempPath(), "telretor-tests", Guid.NewGuid().ToString("N"));
	}

	public static string Start(string data = null)
	{
		data = data ?? NewDataFolder();
		Debug.Echo = false;
		Player.Start(data);
		return data;
	}

	/// <summary>Start, accept the terms, and wait for the main scene.</summary>
	public static string StartMain(string data = null)
	{
		data = Start(data);
		// The terms screen needs these frames before its Accept button can be pressed. The five
		// frames after let the main scene come up.
		Frames(2);
		Player.Press("Accept");
		Frames(5);
		return data;
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
			Engine.Step();
	}

	/// <summary>
	/// Runs a test body as one launch of the app: the app's assemblies are loaded anew, so their static state starts
	/// as in a new process. The body is a public static method of the test class that takes the data folder.
	/// </summary>
	public static void Launch(Type test, string body, string data)
	{
		var context = new LaunchContext();
		// The test assembly is loaded into a new context. Its references resolve through Load
		// below, so the app's assemblies and their statics are fresh, not those of the default
		// context.
		MethodInfo method = context.LoadFromAssemblyPath(test.Assembly.Location).GetType(test.FullName).GetMethod(body);
		try
		{
			method.Invoke(null, new object[] { data });
		}
		catch (TargetInvocationException e)
		{
			// Rethrows the body's own exception with its stack, so a failed assertion shows as
			// itself and not as TargetInvocationException.
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
	}

	private class LaunchContext : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			// Returning null leaves the name to the default context, e.g. framework assemblies not
			// found beside the tests.
			return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
		}
	}
}
