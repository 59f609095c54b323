using System;
using System.Collections.Generic;
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;

namespace PreCad.Snap;

/// <summary>
/// The document's grid: main spacing on paper, the number of sub divisions of one spacing, the
/// origin and the rotation (degrees). IsScaled only says whether the size is shown in document
/// units (scaled by the sheet) or in plain paper units; the size itself is always on paper.
/// </summary>
public class Grid
{
    public double GridSizeOnPaper { get; set; } = 10.0;

    public int GridDiv { get; set; } = 2;

    public CadPoint Origin { get; set; } = new CadPoint();

    public double Angle { get; set; } = 0.0;

    public bool IsScaled { get; set; } = false;

    public void Set(Grid src)
    {
        GridSizeOnPaper = src.GridSizeOnPaper;
        GridDiv = src.GridDiv;
        Origin = src.Origin.Copy();
        Angle = src.Angle;
        IsScaled = src.IsScaled;
    }

    internal void Write(ParSerializeWriter w, string tag)
    {
        w.WriteBody(tag, x =>
        {
            x.WriteDouble("size", GridSizeOnPaper);
            x.WriteInt("div", GridDiv);
            x.WritePoint("origin", Origin);
            x.WriteDouble("angle", Angle);
            x.WriteBoolean("scaled", IsScaled);
        }, false, false);
    }

    /// <summary>
    /// Reads the body written by Write; a tag that is absent keeps its current value.
    /// </summary>
    internal void Read(ParSerializeReader r)
    {
        r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>
        {
            { "size", x => GridSizeOnPaper = x.ReadDouble() },
            { "div", x => GridDiv = x.ReadInt() },
            { "origin", x => Origin = x.ReadPoint() },
            { "angle", x => Angle = x.ReadDouble() },
            { "scaled", x => IsScaled = x.ReadBoolean() },
        });
    }
}
