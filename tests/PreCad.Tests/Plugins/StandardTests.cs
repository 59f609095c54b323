using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tests.Hosts;
using PreCad.Tests.Model;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard;
using Xunit;

namespace PreCad.Tests.Plugins
{
	/// <summary>
	/// One 005_Standard tool on the program's tool host (ToolHost = PluginTool over the document): a fresh
	/// document with one page, the tool initialised, activated (OnActivating, OnActivated, as DrawTool.Activate
	/// runs them) and driven through ToolHost's mouse helpers, which follow DrawTool.OnMouseEvent. What PluginTool
	/// forwards (SetPoint -> OnSetPoint, selection -> IsShapeSelectable/OnShapeSelected, OnRButtonUp, OnCommand
	/// -> GetContextMenuActions, cancel) is the code between the editor and each call here.
	/// </summary>
	internal sealed class ToolScope : IDisposable
	{
		private readonly DocumentScope mScope = new();

		public ToolScope(IToolPlugin tool, bool activate = true)
		{
			Pages.CurrentPage = Pages.AddNewPage();
			Host = new ToolHost(tool);
			if (activate)
			{
				tool.OnActivating();
				tool.OnActivated();
			}
		}

		public ToolHost Host { get; }

		public PageManager Pages => mScope.Document.PageManager;

		public CadLayer Layer => Pages.CurrentLayer!;

		/// <summary>
		/// The shapes of the current sheet's current layer.
		/// </summary>
		public CadShapeArray Shapes => Pages.CurrentSheet!.GetShapes(Layer);

		public T Add<T>(T shape) where T : CadShape
		{
			Pages.CurrentSheet!.InsertShape(-1, Layer, shape);
			return shape;
		}

		/// <summary>
		/// A click on the shape in select mode, at p.
		/// </summary>
		public void Pick(CadShape shape, CadPoint p) => Host.Pick(shape, Layer, p);

		/// <summary>
		/// The option item with that tag the tool put on the option panel.
		/// </summary>
		public T Option<T>(string tag) where T : OptionItem => Host.OptionItems.OfType<T>().Single(o => o.Tag == tag);

		public void Dispose() => mScope.Dispose();
	}

	internal static class Geo
	{
		public static CadPoint P(double x, double y) => new(x, y);

		public static LineShape Line(double x0, double y0, double x1, double y1)
		{
			var l = new LineShape();
			l.P0.Set(x0, y0);
			l.P1.Set(x1, y1);
			return l;
		}

		public static CircleShape Circle(double x, double y, double r)
		{
			var c = new CircleShape();
			c.P0.Set(x, y);
			c.Radius = r;
			return c;
		}

		public static ArcShape Arc(double x, double y, double r, double start, double sweep)
		{
			var a = new ArcShape();
			a.P0.Set(x, y);
			a.Radius = r;
			a.StartAngle = start;
			a.SweepAngle = sweep;
			return a;
		}

		public static void Near(double expected, double actual) => Assert.True(Math.Abs(expected - actual) < 1e-6, $"expected {expected}, got {actual}");

		public static void Near(CadPoint expected, CadPoint actual)
			=> Assert.True(CadPoint.PointEQ(expected, actual), $"expected ({expected.X}, {expected.Y}), got ({actual.X}, {actual.Y})");

		public static void Near(double x, double y, CadPoint actual) => Near(P(x, y), actual);

		public static void Points(IEnumerable<CadPoint> actual, params double[] xy)
		{
			var list = actual.ToList();
			Assert.Equal(xy.Length / 2, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				Near(P(xy[i * 2], xy[i * 2 + 1]), list[i]);
			}
		}
	}

	/// <summary>
	/// Loading 005_Standard as PluginManager.LoadPlugins and InitPlugin do it (the exported IPreCadPluginInfo class
	/// and IPlugin classes, each tool initialised with its PluginTool and registered with
	/// ToolManager.AddTool(tool, ToolCategory, DisplayName, Icon, ToolTip)); ToolManager itself builds the
	/// program's WPF-backed tools, so the registration's arguments are checked here.
	/// </summary>
	[Collection("Document")]
	public class StandardLoadTests
	{
		/// <summary>
		/// The category each tool registers in, as the program's ToolCategory names it.
		/// </summary>
		/// <summary>
		/// Tools whose DimensionShapeOptions builds a WPF control (DimensionToleranceControl) when the tool is made:
		/// they cannot be made here. They register in ToolCategory.DIMENSION.
		/// </summary>
		private static readonly string[] MadeWithWpf = { "Angle2LineTool", "ArcDimensionTool", "LineDimensionTool" };

		private static readonly Dictionary<ToolCategory, string> Categories = new()
		{
			[ToolCategory.LINE] = "AngledLineTool BaselineTool BezierTool BreakLineTool CircleCenterTool DoubleLineTool FreeHandTool MiddleLineTool OrthogonalLineTool ParaLineTool SplineTool TangentLine2Tool TangentLineTool",
			[ToolCategory.CIRCLE] = "CircleOn2LineTool CircleOn3LineTool CircleOnLineTool EllipseOn2LineTool HalfCircleTool Oval2PTool OvalTool QuarterCircleTool",
			[ToolCategory.TEXT] = "MultiTextTool OutlineTextTool",
			[ToolCategory.DIMENSION] = "BalloonTool LeaderTool SkewDimensionTool",
			[ToolCategory.TRANSFORM] = "ArrayCopyTool BaselineCopyTool ChamferTool CloudMarkTool CutLineTool DividePointTool EraseLineTool ExtendLineTool FilletTool OperationTool OverlapLineTool RotateTool StretchTool",
			[ToolCategory.COPY] = "CircleCopyTool CrossCopyTool EvenlyCopyTool",
			[ToolCategory.MEASURE] = "MeasureAreaTool MeasureCoordinateTool MeasureShapeTool",
			[ToolCategory.UNCATEGORIZED] = "ImageExportTool MarkerTool",
		};

		[Fact]
		public void EveryToolLoadsAndRegistersInItsCategoryWithItsResources()
		{
			var assembly = typeof(MarkerTool).Assembly;
			var types = ExportedTypes(assembly);
			var info = Array.Find(types, t => t.IsClass && t.IsPublic && !t.IsAbstract && t.GetInterface(typeof(IPreCadPluginInfo).FullName!) != null);
			var plugins = Array.FindAll(types, t => t.IsClass && t.IsPublic && !t.IsAbstract && t.GetInterface(typeof(IPlugin).FullName!) != null);
			Assert.NotNull(info);
			var pluginInfo = (IPreCadPluginInfo)assembly.CreateInstance(info.FullName!)!;
			Assert.Equal(("PreCad standard tools", "Standard drawing and editing tools"), (pluginInfo.Summary, pluginInfo.Description));

			var registered = new Dictionary<ToolCategory, List<string>>();
			foreach (var type in plugins.Where(t => !MadeWithWpf.Contains(t.Name)))
			{
				var tool = Assert.IsAssignableFrom<IToolPlugin>(assembly.CreateInstance(type.FullName!));
				tool.Initialize(new PluginTool(tool, FileExchangeHost.CreateDllInfo(tool)));
				Assert.Equal(type.Name, tool.Name);
				Assert.False(string.IsNullOrEmpty(tool.DisplayName), type.Name);
				// Icon is a Bitmap of System.Drawing.Common 10, which test code cannot name.
				Assert.NotNull(typeof(IToolPlugin).GetProperty("Icon")!.GetValue(tool));
				Assert.NotNull(tool.ToolTip);
				(registered.TryGetValue(tool.ToolCategory, out var list) ? list : registered[tool.ToolCategory] = new()).Add(type.Name);
			}
			// 51 tools; CoordinateFileTool is built from 004_Scripting's copy.
			Assert.Equal(50, plugins.Length);
			Assert.Equal(Categories.Keys.OrderBy(k => k), registered.Keys.OrderBy(k => k));
			foreach (var (category, names) in Categories)
			{
				Assert.Equal(names.Split(' '), registered[category].OrderBy(n => n, StringComparer.Ordinal));
			}
		}

		/// <summary>
		/// Assembly.GetExportedTypes as LoadPlugins calls it, read from the metadata: the real call loads every
		/// exported type, and the plug-in's WPF controls (Standard.UI) cannot be loaded here.
		/// </summary>
		private static Type[] ExportedTypes(System.Reflection.Assembly assembly)
		{
			using var pe = new System.Reflection.PortableExecutable.PEReader(File.OpenRead(assembly.Location));
			var md = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
			return md.TypeDefinitions.Select(md.GetTypeDefinition)
				.Where(td => (td.Attributes & System.Reflection.TypeAttributes.VisibilityMask) == System.Reflection.TypeAttributes.Public)
				.Select(td => md.GetString(td.Namespace) + "." + md.GetString(td.Name))
				.Where(name => !name.StartsWith("Standard.UI."))
				.Select(name => assembly.GetType(name, true)!)
				.ToArray();
		}
	}
}
