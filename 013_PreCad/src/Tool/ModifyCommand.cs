/*
 * Commands that apply a change to the drawing through a DrawController. By default the base draws
 * whatever GetNewShape returns and adds no temporary snap points. Both concrete commands add one
 * shape: one uses a given layer or else the current layer, the other a layer found or created by
 * name. When the shape is added and a selection list is passed, the shape and its layer are
 * appended to that list.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Snap;
using PreCad.Tool.Helper;
using PreCad.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PreCad.Tool
{
	public abstract class ModifyCommand
	{
		/// <summary>
		/// 図形を作成する必要があるコマンドは、それを返却するようにする
		/// </summary>
		public virtual CadShape? GetNewShape() { return null; }

		/// <summary>
		///  図形をキャンバスに反映させる
		/// </summary>
		internal abstract void DoUpdate(DrawController dc, List<HitShape>? selectedShapes);

		/// <summary>
		/// 描画処理
		/// </summary>
		internal virtual void OnDraw(Graphics g, DrawContext d)
		{
			var s = GetNewShape();
			s?.OnDraw(g, d);
		}

		/// <summary>
		/// 一時的なスナップ点を追加する
		/// </summary>
		internal virtual void AddTemporarySnapPoints(List<SnapPoint> sa, DrawContext d)
		{
		}
	}

	/// <summary>
	/// 図形を追加するコマンド
	/// </summary>
	public class NewShapeCommand : ModifyCommand
	{
		public CadShape Shape { get; }
		public CadLayer Layer { get; }

		public NewShapeCommand(CadShape shape, CadLayer? layer = null)
		{
			Shape = shape;
			Layer = layer;
		}
		public override CadShape GetNewShape()
		{
			return Shape;
		}

		internal override void DoUpdate(DrawController dc, List<HitShape>? selectedShapes)
		{
			// A null Layer means the document's current layer at update time; if there is none,
			// nothing is added.
			var layer = Layer == null ? dc.DocumentViewModel.CurrentLayer : Layer;
			if (layer == null)
				return;
			if (dc.AddShape(layer, Shape))
				selectedShapes?.Add(new HitShape(Shape, layer));
		}

		internal override void AddTemporarySnapPoints(List<SnapPoint> sa, DrawContext d)
		{
			// Offers the shape's own temporary snap points for the given context.
			sa.AddRange(Shape.GetTemporarySnapPoints(d));
		}
	}

	/// <summary>
	/// レイヤー名を指定して図形を追加するコマンド
	/// </summary>
	public class NewShapeLayerNameCommand : ModifyCommand
	{
		public CadShape Shape { get; }
		public string LayerName { get; }
		public NewShapeLayerNameCommand(CadShape shape, string layerName)
		{
			Shape = shape;
			LayerName = layerName;
		}
		public override CadShape GetNewShape()
		{
			return Shape;
		}

		internal override void DoUpdate(DrawController dc, List<HitShape>? selectedShapes)
		{
			var vm = dc.DocumentViewModel;
			var layer = vm.GetLayer(LayerName);
			// An unknown name creates and adds a new layer first; an invalid name throws before
			// any shape is added.
			if (layer == null)
			{
				if (!vm.IsNewLayerNameValid(LayerName))
					throw new Exception("NewShapeLayerNameCommand.DoUpdate(): layer name is invalid.(" + LayerName + ")");
				layer = vm.CreateNewLayer(LayerName);
				vm.AddLayer(layer, false);
			}
			if (dc.AddShape(layer, Shape))
				selectedShapes?.Add(new HitShape(Shape, layer));
		}
		internal override void AddTemporarySnapPoints(List<SnapPoint> sa, DrawContext d)
		{
			sa.AddRange(Shape.GetTemporarySnapPoints(d));
		}
	}
}
