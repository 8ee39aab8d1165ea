using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
	// .NET Framework 4.8 lacks it; the compiler only needs the name
	[AttributeUsage(AttributeTargets.Method)]
	sealed class ModuleInitializerAttribute : Attribute { }
}

namespace mimeRia.Tests
{
	static class TestMachine
	{
		/// <summary>
		/// Runs when the test assembly loads, before any test: the tests' registry (MONO_REGISTRY_PATH) is a store
		/// of their own beside the test assembly, unless the caller set one; Mono reads it at the first registry use.
		/// </summary>
		[ModuleInitializer]
		internal static void KeepStateApart()
		{
			if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
				Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",
					Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry"));
		}
	}
}
