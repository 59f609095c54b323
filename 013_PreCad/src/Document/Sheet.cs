/*
 * Holds one sheet's shapes, grouped per layer, together with its name, visibility, print and edit
 * flags and paper scale. Shape lists sit in a dictionary keyed by layer object. GetShapes creates
 * them on first request, and the insert, remove, hit-test and capture methods all go through it,
 * while Draw and Print only read entries that already exist. A scale change magnifies every shape
 * by the ratio of new to old scale and records the new scale; both scale setters only log while
 * Editable is false. Drawing, hit-testing and capture write this sheet into the DrawContext before
 * handing it to each shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CadMath2D;
using PreCad.Shape;
using PreCad.UI.ShapeEditor;
using PreCad.Utility;

namespace PreCad.Document {
   public class Sheet : INotifyPropertyChanged {
      private string name = "";
      private bool visible = true;
      private bool printable = true;
      private bool editable = true;
      /// <summary>
      /// Keyed by layer instance, not by name. A layer object with the same name but a different
      /// identity gets its own entry, which is why RenewSheet re-keys by name.
      /// </summary>
      private readonly Dictionary<CadLayer, CadShapeArray> shapesMap = new Dictionary<CadLayer, CadShapeArray>();
      /// <summary>
      /// A new sheet starts at the scale PaperScaleManager returns for 1, so the first SetScale or
      /// SetPaperScale magnifies relative to that.
      /// </summary>
      private PaperScale paperScale = PaperScaleManager.GetScale(1);

      internal Sheet(string name = "", bool visible = true, bool printable = true, bool editable = true) {
         this.name = name;
         this.visible = visible;
         this.printable = printable;
         this.editable = editable;
      }

      public string Name {
         get => name;
         set {
            // Only Name skips the notification when the value is unchanged. Visible, Editable and
            // Printable raise PropertyChanged on every assignment.
            if (name == value) return;
            name = value;
            OnPropertyChanged(nameof(Name));
         }
      }

      public bool Visible {
         get => visible;
         set {
            visible = value;
            OnPropertyChanged(nameof(Visible));
         }
      }

      public bool Editable {
         get => editable;
         set {
            editable = value;
            OnPropertyChanged(nameof(Editable));
         }
      }

      public bool Printable {
         get => printable;
         set {
            printable = value;
            OnPropertyChanged(nameof(Printable));
         }
      }

      public PaperScale PaperScale => paperScale;

      public double GetScale() => paperScale.Scale;

      /// <summary>
      /// The old scale must be read before paperScale is replaced, because magni is new over old.
      /// For example, going from 1 to 2 gives magni 2, and every shape is scaled by 2 about a
      /// default CadPoint.
      /// </summary>
      internal void SetPaperScale(PaperScale scale) {
         if (Editable) {
            double gs = GetScale();
            paperScale = scale;
            double magni = GetScale() / gs;

            var c0 = new CadPoint();
            Magnify(c0, magni, magni);

            OnPropertyChanged(nameof(PaperScale));
         } else {
            DebugLog.Log(this, "SetPaperScale() could not change (Editable == false)");
         }
      }

      /// <summary>
      /// With force true the exact requested value drives the magnification. With force false the
      /// value is first snapped to the nearest PaperScaleManager scale, and that snapped scale is
      /// both the ratio's numerator and the stored scale.
      /// </summary>
      public void SetScale(double scale, bool force=true) {
         if (Editable) {
            if (!force) {
               var ps = PaperScaleManager.GetNearScale(scale);
               double magni = ps.Scale / paperScale.Scale;
               var c0 = new CadPoint();
               Magnify(c0, magni, magni);
               paperScale = ps;
            }
            else {
               // The ratio uses the requested number, not whatever GetScale(scale) returns. For
               // example, current 1 and request 2.5 magnifies by 2.5.
               double magni = scale / paperScale.Scale;
               var c0 = new CadPoint();
               Magnify(c0, magni, magni);
               paperScale = PaperScaleManager.GetScale(scale);
            }

            OnPropertyChanged(nameof(PaperScale));
         } else {
            DebugLog.Log(this, "SetScale() could not change (Editable == false)");
         }
      }

      public override string ToString() {
         return Name ?? "";
      }

      /// <summary>
      /// dst.SetScale also magnifies any shapes dst already holds, so copying onto a filled sheet
      /// rescales its contents.
      /// </summary>
      public static void CopyProperties(Sheet dst, Sheet src) {
         dst.Name = src.Name;
         dst.Visible = src.Visible;
         dst.Printable = src.Printable;
         // SetScale only acts while dst is editable, so the scale goes before Editable.
         dst.SetScale(src.GetScale());
         dst.Editable = src.Editable;
      }

      /// <summary>
      /// Builds a fresh sheet for a new layer list, matching old layers to new ones by name with
      /// the first match winning. Shapes on layers whose name is absent from the list are not
      /// carried over. CopyProperties runs while the new sheet is empty, so only the scale value
      /// changes and no shapes are magnified.
      /// </summary>
      internal Sheet RenewSheet(IReadOnlyList<CadLayer> layers) {
         var newSheet = new Sheet();
         CopyProperties(newSheet, this);
         foreach (var ss in shapesMap) {
            var layer = layers.FirstOrDefault(x => x.Name == ss.Key.Name);
            if (layer != null) {
               newSheet.GetShapes(layer).AddRange(ss.Value);
            }
         }
         return newSheet;
      }
      /// <summary>
      /// Creates and stores an empty array for a layer it has not seen, so it never returns null.
      /// Calling it just to look a layer up also adds an entry.
      /// </summary>
      internal CadShapeArray GetShapes(CadLayer layer) {
         if (shapesMap.ContainsKey(layer)) {
            return shapesMap[layer];
         } else {
            var shapes = new CadShapeArray();
            shapesMap[layer] = shapes;
            return shapes;
         }
      }

      /// <summary>
      /// Returns the layer's shapes, or an empty array when the layer had none, and drops the
      /// entry. Callers such as the undo nodes test Count to see whether anything was removed.
      /// </summary>
      internal CadShapeArray RemoveLayer(CadLayer layer) {
         var shapes = GetShapes(layer);
         shapesMap.Remove(layer);
         return shapes;
      }

      /// <summary>
      /// A negative pos or pos equal to Count appends. For example, with 3 shapes and pos -1, the
      /// shape lands at index 3 and 3 is returned. Any other pos inserts there and returns pos.
      /// </summary>
      internal int InsertShape(int pos, CadLayer layer, CadShape shape) {
         var ss = GetShapes(layer);
         if (pos < 0 || pos == ss.Count) {
            ss.Add(shape);
            return ss.Count - 1;
         } else {
            ss.Insert(pos, shape);
            return pos;
         }
      }

      /// <summary>
      /// Returns the index the shape had, or -1 with the list untouched when the layer did not
      /// contain it.
      /// </summary>
      internal int RemoveShape(CadLayer layer, CadShape shape) {
         var ss = GetShapes(layer);
         int rv = ss.IndexOf(shape);
         if (rv >= 0) {
            ss.RemoveAt(rv);
         }
         return rv;
      }

      /// <summary>
      /// A negative pos takes the last shape. Either branch needs at least one shape on the layer,
      /// and a non-negative pos must be within range.
      /// </summary>
      internal CadShape RemoveShapeAt(CadLayer layer, int pos) {
         var ss = GetShapes(layer);
         if (pos < 0) {
            var rvl = ss.Last();
            ss.RemoveAt(ss.Count - 1);
            return rvl;
         } else {
            var rvl = ss[pos];
            ss.RemoveAt(pos);
            return rvl;
         }
      }

      /// <summary>
      /// Replaces oldShape in place and returns its index. When oldShape is absent, newShape is
      /// still appended and -1 is returned, so -1 does not mean nothing changed.
      /// </summary>
      internal int ChangeShape(CadLayer layer, CadShape oldShape, CadShape newShape) {
         var ss = GetShapes(layer);
         int pos = ss.IndexOf(oldShape);
         if (pos >= 0) {
            ss[pos] = newShape;
            return pos;
         } else {
            ss.Add(newShape);
            return -1;
         }
      }

      /// <summary>
      /// Scales the shapes of every layer on this sheet about p0 with independent x and y factors.
      /// </summary>
      internal void Magnify(CadPoint p0, double mx, double my) {
         foreach (var kv in shapesMap) {
            foreach (var shape in kv.Value) {
               shape.ScaleWithParameter(p0, mx, my, false);
            }
         }
      }

      /// <summary>
      /// Uses ContainsKey rather than GetShapes, so printing a layer this sheet has never held
      /// creates no entry and draws nothing.
      /// </summary>
      internal void Print(Graphics g, DrawContext d) {
         if (d.Layer == null) return;
         d.Sheet = this;
         if (!shapesMap.ContainsKey(d.Layer)) return;
         var ss = shapesMap[d.Layer];

         if (ss == null) {
            return;
         }

         d.Mode = DrawContext.DrawMode.Print;
         for (int i=0; i<ss.Count; i++) {
            var s = ss[i];
            // Invalidate is called before and after each shape's OnDraw, so the print pass neither
            // starts from nor leaves behind whatever Invalidate clears.
            s.Invalidate();
            s.OnDraw(g, d);
            s.Invalidate();
         }
      }

      // return value: Draw is not finished or not
      internal bool Draw(Graphics g, DrawContext d, LayerVisibility v) {
         if (d.Layer == null) {
            return true;
         }

         d.Sheet = this;
         if (!shapesMap.ContainsKey(d.Layer)) {
            return true;
         }

         var ss = shapesMap[d.Layer];

         // Only Visible and Gray draw anything; any other visibility returns true without drawing.
         // Cancellation is checked only in the Visible branch, so a Gray pass always runs to the
         // end.
         switch (v) {
            case LayerVisibility.Visible:
               d.Mode = DrawContext.DrawMode.Normal;
               for (int i=0; i<ss.Count; i++) {
                  // Checked before each shape. Returning false tells the caller the layer was left
                  // partly drawn.
                  if (d.IsCanceled) {
                     return false;
                  } else {
                     var s = ss[i];
                     s.OnDraw(g, d);
                     DebugExtentCheck(s, g, d);
                  }
               }
               break;

            case LayerVisibility.Gray:
               d.Mode = DrawContext.DrawMode.Gray;
               for (int i=0; i<ss.Count; i++) {
                  var s = ss[i];
                  s.OnDraw(g, d);
               }
               break;
         }
         return true;
      }

      /// <summary>
      /// Walks from the last shape to the first. Draw paints in index order, so the shape drawn on
      /// top is the one returned when several overlap.
      /// </summary>
      internal ShapePosition? HitTest(DrawContext d, CadPoint p, CadLayer layer) {
         d.Sheet = this;
         d.Layer = layer;

         var ss = GetShapes(layer);
         if (ss == null) {
            return null;
         }

         for (int i=ss.Count-1; i >= 0; i--) {
            var s = ss[i];
            if (s.HitTest(d, p)) {
               return new ShapePosition(s, layer);
            }
         }
         return null;
      }

      /// <summary>
      /// Appends to captured without clearing it, and filter is applied before any geometry test.
      /// With whole true a shape must pass CaptureInRect. Otherwise the rectangle becomes a closed
      /// polyline, and a shape is captured when CaptureInPart reports it touching that outline.
      /// </summary>
      internal void CaptureShape(DrawContext d, List<ShapePosition> captured, CadRect r, bool whole, CadLayer layer, Func<CadShape, bool> filter) {
         d.Layer = layer;
         d.Sheet = this;
         var shapes = GetShapes(layer);
         if (shapes == null) return;

         if (whole) {
            foreach (var s in shapes) {
               if (!filter(s)) continue;
               if (s.CaptureInRect(d, r)) {
                  captured.Add(new ShapePosition(s, layer));
               }
            }
         } else {
            // The corners go top-left, bottom-left, bottom-right, top-right, and IsClosed adds the
            // last edge back to the start.
            var line = new PolylineShape();
            line.AddPoint(r.TopLeft());
            line.AddPoint(r.BottomLeft());
            line.AddPoint(r.BottomRight());
            line.AddPoint(r.TopRight());
            line.IsClosed = true;

            foreach (var s in shapes) {
               if (!filter(s)) continue;
               if (s.CaptureInPart(d, line)) {
                  captured.Add(new ShapePosition(s, layer));
               }
            }
         }
      }

      /// <summary>
      /// Same as the rectangle capture, but a shape is tested with CaptureInPart against a single
      /// segment from p0 to p1.
      /// </summary>
      internal void CaptureShape(DrawContext d, List<ShapePosition> captured, CadPoint p0, CadPoint p1, CadLayer layer, Func<CadShape, bool> filter) {
         d.Layer = layer;
         d.Sheet = this;
         var shapes = GetShapes(layer);
         if (shapes == null) return;

         var line = new LineShape();
         line.P0.Set(p0);
         line.P1.Set(p1);

         foreach (var s in shapes) {
            if (!filter(s)) continue;
            if (s.CaptureInPart(d, line)) {
               captured.Add(new ShapePosition(s, layer));
            }
         }
      }

      /// <summary>
      /// Follows a chain of open polylines from both ends of the target. An end moves on only when
      /// exactly one candidate endpoint touches it. For example, with target A (0,0)-(1,0), B
      /// (1,0)-(1,1) and C (1,1)-(0,0), the first pass adds C and B, both ends reach (1,1) and the
      /// walk stops. A closed or missing target polyline gives an empty result.
      /// </summary>
      internal List<ShapePosition> CaptureConnectedShape(DrawContext d, ShapePosition target, Func<CadShape, bool> filter) {
         var captured = new List<ShapePosition>();

         var layer = target.Layer;
         var shapes = GetShapes(layer);
         d.Layer = layer;
         d.Sheet = this;

         var pl = target.Shape.GetPolyline(d);
         if (shapes == null) return captured;
         if (pl == null || pl.IsClosed) return captured;

         // These points belong to GetPolyline's new polyline, so Set below leaves the target as it is.
         var line = new [] { pl.Points[0], pl.Points.Last() };
         var list = new List<(CadShape shape, CadPoint p0, CadPoint p1)>();

         foreach (var s in shapes) {
            if (s == target.Shape) continue;
            if (!filter(s)) continue;
            var sPL = s.GetPolyline(d);
            if (sPL == null || sPL.IsClosed) continue;
            if (sPL.Points.Count < 2) continue;
            // Only open polylines with two or more points take part, stored as the shape and its
            // two endpoints.
            list.Add((s, sPL.Points[0], sPL.Points.Last()));
         }

         do {
            int c0 = 0;
            int c1 = 0;
            var hit0 = (shape: (CadShape)null, p0: new CadPoint(), p1: new CadPoint());
            var hit1 = (shape: (CadShape)null, p0: new CadPoint(), p1: new CadPoint());
            for (int i = 0; i < list.Count; i++) {
               var item = list[i];
               // c0 and c1 count endpoint matches per end, so a branch point with two or more
               // touching ends gives a count above 1 and that end stops growing.
               if (CadPoint.PointEQ(line[0], item.p0)) { c0++; hit0 = item; }
               if (CadPoint.PointEQ(line[0], item.p1)) { c0++; hit0 = item; }
               if (CadPoint.PointEQ(line[1], item.p0)) { c1++; hit1 = item; }
               if (CadPoint.PointEQ(line[1], item.p1)) { c1++; hit1 = item; }
            }
            if (hit0.shape != null && c0 == 1) {
               if (CadPoint.PointEQ(line[0], hit0.p0)) {
                  // The end jumps to the matched shape's far endpoint, so the next pass searches
                  // from there.
                  line[0].Set(hit0.p1);
               } else {
                  line[0].Set(hit0.p0);
               }

               captured.Add(target.Copy(hit0.shape));
               // Removing the matched entry keeps the same shape from being picked again on a
               // later pass.
               list.RemoveAll(x => x.shape == hit0.shape && x.p0 == hit0.p0 && x.p1 == hit0.p1);
            }
            if (hit1.shape != null && c1 == 1) {
               if (CadPoint.PointEQ(line[1], hit1.p0)) {
                  line[1].Set(hit1.p1);
               } else {
                  line[1].Set(hit1.p0);
               }

               captured.Add(target.Copy(hit1.shape));
               list.RemoveAll(x => x.shape == hit1.shape && x.p0 == hit1.p0 && x.p1 == hit1.p1);
            }

            // The loop ends when neither end found a unique neighbour, or, through the while test,
            // when the two ends meet and the chain has closed.
            if (c0 != 1 && c1 != 1) break;
         } while (!CadPoint.PointEQ(line[0], line[1]));

         return captured;
      }

#region PropertyChanged
      public event PropertyChangedEventHandler? PropertyChanged;

      internal void OnPropertyChanged(string propertyName) {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
#endregion

      /// <summary>
      /// Runs only when DebugConst.DEBUG_SHOW_SHAPE_EXTENT is set. It changes the color, dash style
      /// and width of the shared d.Pen in place, and those settings stay on that pen after the
      /// rectangle is drawn.
      /// </summary>
      private static void DebugExtentCheck(CadShape s, Graphics g, DrawContext d) {
         if (DebugConst.DEBUG_SHOW_SHAPE_EXTENT) {
            var pen = d.Pen;
            var er = DrawContext.PaperToCanvas(s.GetCachedExtent(d));

            pen.Color = Color.Magenta;
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            pen.Width = 0;

            g.DrawRectangle(pen, er.X, er.Y, er.Width, er.Height);
         }
      }
   }
}
