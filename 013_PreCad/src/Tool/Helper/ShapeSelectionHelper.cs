/*
 * Builds one rectangle that covers all selected shapes, from either their cached extents or their
 * extents with extra, and returns null when nothing is selected.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.ViewModel;


namespace PreCad.Tool.Helper
{
	static class ShapeSelectionHelper
	{
		public static CadRect? CreateSelectedShapeExtent(DrawController dc, List<HitShape> selectedShapes)
		{
			if (selectedShapes.Count == 0) {
				return null;
			}

			// The result of Spread is unused, so Spread must widen rc itself, starting from the
			// first shape's extent.
			var rc = selectedShapes[0].Hit.Shape.GetCachedExtent(dc.DrawContext).Copy();
			for (int i = 1; i < selectedShapes.Count; ++i) {
				rc.Spread(selectedShapes[i].Shape.GetCachedExtent(dc.DrawContext));
			}

			return rc;
		}

		public static CadRect? CreateSelectedShapeExtentWithExtra(DrawController dc, List<HitShape> selectedShapes)
		{
			if (selectedShapes.Count == 0) {
				return null;
			}

			var rc = selectedShapes[0].Hit.Shape.GetExtentWithExtra(dc.DrawContext).Copy();
			for (int i = 1; i < selectedShapes.Count; ++i) {
				rc.Spread(selectedShapes[i].Shape.GetExtentWithExtra(dc.DrawContext));
			}

			return rc;
		}
	}
}
