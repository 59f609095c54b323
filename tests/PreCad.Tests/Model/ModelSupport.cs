using CadMath2D;
using CadMath2D.Path;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Snap;
using System.Reflection;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// A fresh folder under the temp folder, deleted with all it holds on Dispose.
	/// </summary>
	internal sealed class TempDir : IDisposable
	{
		public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "PreCadTests", Guid.NewGuid().ToString("N"));

		public TempDir()
		{
			Directory.CreateDirectory(Path);
		}

		public string this[string name] => System.IO.Path.Combine(Path, name);

		public void Dispose()
		{
			if (Directory.Exists(Path))
			{
				Directory.Delete(Path, true);
			}
		}
	}

	/// <summary>
	/// The process-wide CadDocument, emptied with default paper, grid and print settings; emptied again on
	/// Dispose. Tests using it belong to the "Document" collection.
	/// </summary>
	internal sealed class DocumentScope : IDisposable
	{
		public CadDocument Document { get; } = CadDocument.GetInstance();

		public DocumentScope()
		{
			Reset();
		}

		private void Reset()
		{
			Document.ClearDocument();
			Document.Grid.Set(new Grid());
			Document.PrintInfo.Set(new PrintInfo());
			Document.PaperSize = PaperSizeManager.PapaerSize_A4;
		}

		/// <summary>
		/// A new document as CadDocument.NewDocument makes it (one empty page, the current one); its pages.
		/// </summary>
		public PageManager NewDocument()
		{
			Document.NewDocument();
			return Document.PageManager;
		}

		public void Dispose()
		{
			Reset();
		}
	}

	/// <summary>
	/// Opaque colours as the program keeps them: ARGB in an int.
	/// </summary>
	internal static class Argb
	{
		public const int Black = unchecked((int)0xFF000000);
		public const int White = unchecked((int)0xFFFFFFFF);
		public const int Red = unchecked((int)0xFFFF0000);
		public const int Green = unchecked((int)0xFF00FF00);
		public const int Blue = unchecked((int)0xFF0000FF);
		public const int Cyan = unchecked((int)0xFF00FFFF);
		public const int Magenta = unchecked((int)0xFFFF00FF);
	}

	internal static class NonPublic
	{
		/// <summary>
		/// Runs the object's non-public instance method of that name, as the object's own code (a button handler,
		/// the step after a dialog) runs it.
		/// </summary>
		public static object? Invoke(object target, string method, params object[] args)
			=> target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, args);
	}

	/// <summary>
	/// A page content with every kind of shape, non-default styles, two sheets and two layers.
	/// </summary>
	internal static class SampleDrawing
	{
		/// <summary>
		/// The first bytes of a PNG file: enough for ImageShape, which keeps the bytes and decodes them
		/// only to draw.
		/// </summary>
		public static readonly byte[] ImageBytes = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3, 4, 5 };

		public const string TextWithEscapes = "line 1\n\"quoted\" \\ tab\there";

		/// <summary>
		/// Replaces the sheets and layers of pm's current page: layers "Base" (plain) and "Notes"
		/// (hidden, red, 0.5 wide, dashed), sheets "Main" (scale 1) and "Detail" (1:2, not printable);
		/// "Detail" and "Notes" are current.
		/// </summary>
		public static void Fill(PageManager pm)
		{
			pm.Sheets.Clear();
			pm.Layers.Clear();
			var baseLayer = pm.CreateNewLayer("Base");
			var notes = pm.CreateNewLayer("Notes");
			notes.Visible = false;
			notes.Color = unchecked((int)0xFFFF0000);
			notes.LineWidth = 0.5f;
			notes.LineType = LineTypeManager.LineTypeDashed;
			pm.InsertLayer(-1, baseLayer);
			pm.InsertLayer(-1, notes);

			var main = pm.CreateNewSheet("Main");
			var detail = pm.CreateNewSheet("Detail");
			detail.SetScale(0.5, true);
			detail.Printable = false;
			pm.InsertSheet(-1, main);
			pm.InsertSheet(-1, detail);

			main.GetShapes(baseLayer).AddRange(CreateShapes());
			detail.GetShapes(notes).AddRange(CreateDimensions());
			pm.CurrentSheet = detail;
			pm.CurrentLayer = notes;
		}

		private static IEnumerable<CadShape> CreateShapes()
		{
			var red = new LineStyle(unchecked((int)0xFFFF0000), 0.35f, LineTypeManager.LineTypeCenter, 0);
			var line = new LineShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(10, 5) };
			line.LineStyle = red;
			line.EndArrowStyle = new ArrowStyle(ArrowType.FilledArrow, 2.5f);
			yield return line;

			var poly = new PolylineShape { IsClosed = true };
			poly.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(20, 0), new CadPoint(20, 10) });
			poly.LineStyle = new LineStyle { IsColorByLayer = true, IsTypeByLayer = true, Width = 0.18f };
			poly.FillStyle = FillStyle.CreateSolidFillStyle(unchecked((int)0x8000FF00));
			yield return poly;

			yield return new CircleShape { P0 = new CadPoint(30, 30), Radius = 5 };

			var arc = new ArcShape { P0 = new CadPoint(40, 40), Radius = 8, StartAngle = 30, SweepAngle = -120 };
			arc.StartArrowStyle = new ArrowStyle(ArrowType.Circle, 1.5f);
			yield return arc;

			var ellipse = new CircleShape { P0 = new CadPoint(50, 20), Radius = 10, Flatness = 0.5, Angle = 30 };
			ellipse.FillStyle = new FillStyle(new LinearGradient(new[]
			{
				new Gradient.GradientStop(0, unchecked((int)0xFF0000FF)),
				new Gradient.GradientStop(1, unchecked((int)0xFFFFFFFF)),
			}, 45));
			yield return ellipse;

			var text = new TextShape { Text = TextWithEscapes, P0 = new CadPoint(5, 60), Angle = 15, Basis = ShapeBasis.Center };
			text.TextStyle.FontHeight = 3.5f;
			text.TextStyle.FontName = "Serif";
			text.TextStyle.IsFontBold = true;
			text.TextStyle.TextAlign = TextAlign.Center;
			yield return text;

			var group = new GroupShape();
			group.Add(new LineShape { P0 = new CadPoint(1, 1), P1 = new CadPoint(2, 2), LineStyle = new LineStyle { Width = 1 } });
			group.Add(new MarkerShape { P0 = new CadPoint(3, 3), MarkerStyle = new MarkerStyle(MarkerStyle.MarkerNameCircle, 4) });
			yield return group;

			var spline = new SplineShape { IsClosed = false };
			spline.AddPoints(new[] { new CadPoint(0, 0), new CadPoint(5, 8), new CadPoint(10, 0), new CadPoint(15, 8) });
			yield return spline;

			var bezier = new BezierShape();
			bezier.AddPoint(new CadPoint(0, 0));
			bezier.AddCurve(new CadPoint(2, 5), new CadPoint(8, 5), new CadPoint(10, 0));
			yield return bezier;

			var leader = new LeaderShape { Text = "leader" };
			leader.Points.AddRange(new[] { new CadPoint(60, 60), new CadPoint(70, 70), new CadPoint(80, 70) });
			leader.LeaderStyle.LeaderBasis = LeaderBasis.Under;
			leader.LeaderStyle.ArrowStyle.Set(new ArrowStyle(ArrowType.FilledBox, 2));
			yield return leader;

			var balloon = new BalloonShape { Text = "12" };
			balloon.Points.AddRange(new[] { new CadPoint(90, 90), new CadPoint(100, 95) });
			balloon.BalloonStyle.Radius = 7;
			yield return balloon;

			yield return new ImageShape { Bytes = ImageBytes, P0 = new CadPoint(120, 50), Width = 30, Height = 20, Angle = 10 };

			yield return new MarkerShape { P0 = new CadPoint(7, 7), Angle = 45 };

			var path = new PathShape();
			var l = new LinePathElement();
			l.Points.Add(new CadPoint(10, 0));
			var b = new BezierPathElement();
			b.Points.AddRange(new[] { new CadPoint(12, 5), new CadPoint(8, 10), new CadPoint(0, 10) });
			path.AddPath(new IPathElement[] { new StartPathElement(new CadPoint(0, 0)), l, b, new EndPathElement(true) });
			yield return path;
		}

		private static IEnumerable<CadShape> CreateDimensions()
		{
			var dim = new DimensionShape { P0 = new CadPoint(0, 0), P1 = new CadPoint(40, 0), ExtensionLine0 = 5, ExtensionLine1 = 6, Text = "" };
			dim.Tolerance = new DimensionTolerance(DimensionToleranceType.TwoLines, 0.1, -0.2);
			dim.DimensionStyle.FormatStyle = new DimensionFormat(2, true, "L=", "mm");
			yield return dim;
			yield return new RadiusShape { P0 = new CadPoint(10, 10), P1 = new CadPoint(20, 10) };
			yield return new DiameterShape { P0 = new CadPoint(0, 30), P1 = new CadPoint(20, 30), Text = "D" };
			yield return new AngleShape { P0 = new CadPoint(50, 50), Radius = 15, StartAngle = 10, SweepAngle = 70, ExtensionLine0 = 3, ExtensionLine1 = 4 };
			yield return new ArcDimensionShape { P0 = new CadPoint(80, 20), ArcRadius = 10, Radius = 14, StartAngle = 20, SweepAngle = 100 };
		}
	}
}
