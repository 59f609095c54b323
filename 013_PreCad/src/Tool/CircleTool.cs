/*
 * Builds a circle from pointer input: the first point fixes the center, and the radius comes from
 * the fixed option value or from the distance to a second point.
 */
using CadMath2D;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.UI.ToolControl;

namespace PreCad.Tool;

class CircleTool : DrawTool
{
    private readonly OptionItemDouble mRadius = new ( "Radius", false, 100, true );

    protected override void OnActivating()
    {
        base.OnActivating();
        DrawController.AddOptionItem( mRadius, Resources.ToolOption_Radius,80 );
    }

    public override string StatusMessageSet => Resources.ToolStatusMessageSet_Circle;

    public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
    {
        var newShape = GetNewShape<CircleShape>( buttonAction == ButtonAction.Down );
        if (newShape == null)
            return false;
        newShape.Invalidate();
        ApplyAttributes(newShape,100,2000);
        if( ProcessCount == 0 ){
            newShape.P0.Set(p);
        }

        // With the radius option checked, the radius is set on the same step as the center, so one
        // point is enough.
        if (mRadius.IsChecked)
        {
            newShape.Radius = DrawController.DocToPaper(mRadius);
            return true;
        }

        if (ProcessCount == 1)
        {
            // The radius is the distance from the center, e.g. center (0,0) and point (3,4) give
            // 5.
            newShape.Radius = ( newShape.P0 - p ).Hypot();
            return true;
        }

        return false;
    }
}
