using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace PreCad.Tests
{
	/// <summary>
	/// The projects under test were compiled against System.Drawing.Common 10.0; on Linux the 6.0 copy beside the
	/// tests (the last with Unix support) is handed to the loader instead.
	/// </summary>
	internal static class DrawingLoader
	{
		[ModuleInitializer]
		internal static void Init()
		{
			AssemblyLoadContext.Default.Resolving += (c, n) => n.Name == "System.Drawing.Common"
				? c.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "System.Drawing.Common.dll"))
				: null;
		}
	}
}
