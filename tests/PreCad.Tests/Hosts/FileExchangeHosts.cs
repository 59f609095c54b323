using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using Xunit;

namespace PreCad.Tests.Hosts
{
	/// <summary>
	/// The program's own import host (PluginFileReader) over CadDocument.GetInstance(), with the members that
	/// reach DrawController answered from the document instead. Tests using it belong to the "Document"
	/// collection.
	/// </summary>
	internal class ImportHost : PluginFileReader, IImportPluginHost
	{
		public ImportHost(IImportPlugin plugin) : base(plugin, FileExchangeHost.CreateDllInfo(plugin))
		{
			plugin.Initialize(this);
		}

		public new CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
			=> FileExchangeHost.GetObjectArea(Document.PageManager, drawContext, excludeNotVisible, excludeNotPrintable);

		public new DrawContext GetDrawContext(Sheet sheet, CadLayer layer) => FileExchangeHost.GetDrawContext(this, Document, sheet, layer);

		/// <summary>
		/// As DocumentViewModel.CurrentSheet/CurrentLayer, which hand the choice to the page manager.
		/// </summary>
		public new void SetCurrentSheet(Sheet sheet) => Document.PageManager.CurrentSheet = sheet;

		public new void SetCurrentLayer(CadLayer layer) => Document.PageManager.CurrentLayer = layer;
	}

	/// <summary>
	/// The program's own export host (PluginFileWriter) over CadDocument.GetInstance(), with the members that
	/// reach DrawController answered from the document instead. Tests using it belong to the "Document"
	/// collection.
	/// </summary>
	internal class ExportHost : PluginFileWriter, IExportPluginHost
	{
		public ExportHost(IExportPlugin plugin) : base(plugin, FileExchangeHost.CreateDllInfo(plugin))
		{
			plugin.Initialize(this);
		}

		public new CadRect GetObjectArea(DrawContext drawContext, bool excludeNotVisible, bool excludeNotPrintable)
			=> FileExchangeHost.GetObjectArea(Document.PageManager, drawContext, excludeNotVisible, excludeNotPrintable);

		public new DrawContext GetDrawContext(Sheet sheet, CadLayer layer) => FileExchangeHost.GetDrawContext(this, Document, sheet, layer);

		/// <summary>
		/// As DocumentViewModel.GetPrintArea: the document's print area.
		/// </summary>
		public new CadRect PrintArea => Document.PrintInfo.GetPrintArea();
	}

	/// <summary>
	/// An ExportHost for plug-ins that render the drawing: its IImageCreator members are answered as
	/// DocumentViewModel answers them, on the document: CreateBitmap (DocumentViewModel.CreateBitmap =
	/// DocumentHelper.CreateBitmap) and CreateMetafile (as FileExchangePluginBase: DocumentHelper.CreateMetafile).
	/// Their Bitmap and Metafile are System.Drawing.Common 10's, which test code cannot name (it compiles against
	/// 6.0: CS1705), so the class overriding them is emitted at run time and hands them to Render. Tests using it
	/// belong to the "Document" collection.
	/// </summary>
	internal static class ImageExportHost
	{
		private static readonly Lazy<Type> HostType = new(BuildHostType);

		/// <summary>
		/// The arguments of the last CreateBitmap or CreateMetafile call.
		/// </summary>
		public static object?[] LastRequest { get; private set; } = Array.Empty<object?>();

		/// <summary>
		/// The host of plugin, which is initialized with it; also the writer that CadDocument.Save runs.
		/// </summary>
		public static ExportHost Create(IExportPlugin plugin) => (ExportHost)Activator.CreateInstance(HostType.Value, plugin)!;

		/// <summary>
		/// DocumentHelper's method of that name on the document, with the host method's arguments.
		/// </summary>
		public static object Render(string name, object?[] args)
		{
			LastRequest = args;
			var method = typeof(DocumentHelper).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic)!;
			return method.Invoke(null, new object?[] { CadDocument.GetInstance() }.Concat(args).ToArray())!;
		}

		/// <summary>
		/// class ImageExportHost : ExportHost, IImageCreator { ctor(IExportPlugin p) : base(p); each IImageCreator
		/// method M(args) => (ReturnType)Render("M", args) }.
		/// </summary>
		private static Type BuildHostType()
		{
			var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PreCad.Tests.ImageExportHost"), AssemblyBuilderAccess.Run);
			foreach (var friend in new[] { "PreCad", "PreCad.Tests" })
			{
				assembly.SetCustomAttribute(new CustomAttributeBuilder(typeof(IgnoresAccessChecksToAttribute).GetConstructor(new[] { typeof(string) })!, new object[] { friend }));
			}
			var type = assembly.DefineDynamicModule("ImageExportHost").DefineType("ImageExportHost", TypeAttributes.Public | TypeAttributes.Class,
				typeof(ExportHost), new[] { typeof(IImageCreator) });

			var ctor = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, new[] { typeof(IExportPlugin) });
			var il = ctor.GetILGenerator();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Call, typeof(ExportHost).GetConstructor(new[] { typeof(IExportPlugin) })!);
			il.Emit(OpCodes.Ret);

			var render = typeof(ImageExportHost).GetMethod(nameof(Render))!;
			foreach (var im in typeof(IImageCreator).GetMethods())
			{
				var parameters = im.GetParameters().Select(p => p.ParameterType).ToArray();
				var m = type.DefineMethod(im.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
					im.ReturnType, parameters);
				il = m.GetILGenerator();
				il.Emit(OpCodes.Ldstr, im.Name);
				il.Emit(OpCodes.Ldc_I4, parameters.Length);
				il.Emit(OpCodes.Newarr, typeof(object));
				for (int i = 0; i < parameters.Length; i++)
				{
					il.Emit(OpCodes.Dup);
					il.Emit(OpCodes.Ldc_I4, i);
					il.Emit(OpCodes.Ldarg, i + 1);
					if (parameters[i].IsValueType)
					{
						il.Emit(OpCodes.Box, parameters[i]);
					}
					il.Emit(OpCodes.Stelem_Ref);
				}
				il.Emit(OpCodes.Call, render);
				il.Emit(OpCodes.Castclass, im.ReturnType);
				il.Emit(OpCodes.Ret);
				type.DefineMethodOverride(m, im);
			}
			return type.CreateType();
		}
	}

	internal static class FileExchangeHost
	{
		public static PluginDllInfo CreateDllInfo(IPlugin plugin)
			=> new(plugin.GetType().Assembly.GetName().Name!, "test", plugin.GetType().Assembly.Location, null!);

		/// <summary>
		/// Shift-JIS (code page 932), in which the Japanese formats are written; its code pages provider is
		/// registered first.
		/// </summary>
		public static Encoding ShiftJis { get; } = GetShiftJis();

		private static Encoding GetShiftJis()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			return Encoding.GetEncoding(932);
		}

		/// <summary>
		/// Open as FileController.OpenFileAsync runs it through the plug-in's import host: PreProcess (which must
		/// accept the file), then Load.
		/// </summary>
		public static PageManager Open(IImportPlugin plugin, string path)
		{
			var host = new ImportHost(plugin);
			Assert.True(host.PreProcess(path));
			return Load(host, path);
		}

		/// <summary>
		/// Open for ImportJWC and ImportJww, whose PreProcess only shows the options dialog: its two check boxes go
		/// into the module setting instead, then Load.
		/// </summary>
		public static PageManager OpenJw(IImportPlugin plugin, string path, bool layerNameMatching, bool expandLayerGroup)
		{
			var host = new ImportHost(plugin);
			var ms = host.GetModuleSetting();
			ms.PutBoolean("LayerNameMatching", layerNameMatching);
			ms.PutBoolean("ExpandLayerGroup", expandLayerGroup);
			return Load(host, path);
		}

		/// <summary>
		/// The rest of FileController.OpenFileAsync after PreProcess: CadDocument.Load, then the imported page made
		/// current (Load leaves none current, so the last page is chosen).
		/// </summary>
		public static PageManager Load(ImportHost host, string path)
		{
			var doc = CadDocument.GetInstance();
			doc.Load(host, path, false);
			doc.PageManager.CurrentPage = doc.PageManager.Pages.Last();
			return doc.PageManager;
		}

		/// <summary>
		/// Save As as FileController.SaveFile runs it through the plug-in's export host: PreProcess (which must
		/// accept the path), then CadDocument.Save.
		/// </summary>
		public static void Save(IExportPlugin plugin, string path)
		{
			var host = new ExportHost(plugin);
			Assert.True(host.PreProcess(path));
			CadDocument.GetInstance().Save(host, path);
		}

		/// <summary>
		/// The shapes on the layer of that name in the current page's sheet of that index.
		/// </summary>
		public static CadShapeArray ShapesOf(PageManager pm, string layer, int sheet = 0)
			=> pm.Sheets[sheet].GetShapes(pm.Layers.First(l => l.Name == layer));

		/// <summary>
		/// The shapes on the layer of that name in the current page's sheet of that name.
		/// </summary>
		public static CadShapeArray ShapesOf(PageManager pm, string sheet, string layer)
			=> pm.Sheets.First(s => s.Name == sheet).GetShapes(pm.Layers.First(l => l.Name == layer));

		/// <summary>
		/// As FileExchangePluginBase.GetDrawContext: the host's one file context, pointed at the sheet and layer.
		/// </summary>
		public static DrawContext GetDrawContext(FileExchangePluginBase host, CadDocument doc, Sheet sheet, CadLayer layer)
		{
			var d = host.DrawContext;
			d.VariableManager = doc.VariableManager;
			d.Sheet = sheet;
			d.Layer = layer;
			return d;
		}

		/// <summary>
		/// As DocumentViewModel.GetObjectArea: the extents of the current page's shapes, bottom to top.
		/// </summary>
		public static CadRect GetObjectArea(PageManager pm, DrawContext d, bool excludeNotVisible, bool excludeNotPrintable)
		{
			var ret = new CadRect();
			foreach (var sheet in pm.Sheets)
			{
				if ((excludeNotVisible && !sheet.Visible) || (excludeNotPrintable && !sheet.Printable)) continue;
				d.Sheet = sheet;
				foreach (var layer in pm.Layers)
				{
					if ((excludeNotVisible && !layer.Visible) || (excludeNotPrintable && !layer.Printable)) continue;
					d.Layer = layer;
					foreach (var shape in sheet.GetShapes(layer))
					{
						var e = shape.GetCachedExtent(d);
						if (ret.IsNull()) ret.Set(e); else ret.Spread(e);
					}
				}
			}
			return ret;
		}
	}
}

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Lets an assembly (here the one ImageExportHost emits) use the internal types of the named assembly; the
	/// runtime knows it by name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal sealed class IgnoresAccessChecksToAttribute : Attribute
	{
		public IgnoresAccessChecksToAttribute(string assemblyName)
		{
			AssemblyName = assemblyName;
		}

		public string AssemblyName { get; }
	}
}
