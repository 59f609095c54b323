namespace Standard
{
    /// <summary>
    /// A sheet's drawing scale (Sheet.GetScale(): document length per paper length), as MeasureShapeTool
    /// takes it from the current sheet.
    /// </summary>
    internal readonly struct SheetScale
    {
        public SheetScale(double scale)
        {
            Scale = scale;
        }

        public double Scale { get; }

        public static implicit operator SheetScale(double scale) => new(scale);

        public static implicit operator double(SheetScale scale) => scale.Scale;

        public override string ToString() => Scale.ToString();
    }
}
