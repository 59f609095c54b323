using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using CadMath2D;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Snap;

namespace PreCad.Shape
{
    /// <summary>
    /// A raster image (PNG, JPEG, BMP ... as its file bytes) stretched over a rectangle of Width ×
    /// Height paper units centred at P0 and turned by Angle degrees. In a document file the bytes
    /// go to the document's media folder when the writer has one, otherwise into the file.
    /// </summary>
    public class ImageShape : CadShape
    {
        private byte[]? mBytes;
        private Image? mImage;
        private bool mImageLoaded;
        // Name of the media file the bytes were read from or written to, reused while the bytes
        // stay the same.
        private string? mMediaName;

        public override string Name => "Image";
        public override string ShortName => "Img";

        /// <summary>
        /// The image file's bytes.
        /// </summary>
        public byte[]? Bytes
        {
            get => mBytes;
            set
            {
                mBytes = value;
                mMediaName = null;
                ResetImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Centre of the image.
        /// </summary>
        public CadPoint P0 { get; set; } = new();

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Direction of the image's bottom edge in degrees.
        /// </summary>
        public double Angle { get; set; }

        public override string ToString()
        {
            return $"Image(p0({P0})w({Width})h({Height})a({Angle}))";
        }

        public override CadShape Create()
        {
            return new ImageShape();
        }

        public override CadShape Clone()
        {
            var s = new ImageShape
            {
                Width = Width,
                Height = Height,
                Angle = Angle,
            };
            // The bytes are never changed in place, so the clone can share them.
            s.mBytes = mBytes;
            s.mMediaName = mMediaName;
            s.P0.Set(P0);
            return s;
        }

        private void ResetImage()
        {
            mImage?.Dispose();
            mImage = null;
            mImageLoaded = false;
        }

        /// <summary>
        /// The decoded image, or null when there are no bytes or they are not an image.
        /// </summary>
        private Image? GetImage()
        {
            if (!mImageLoaded)
            {
                mImageLoaded = true;
                if (mBytes != null && mBytes.Length > 0)
                {
                    try
                    {
                        using var ms = new MemoryStream(mBytes);
                        // The bitmap is copied so it does not depend on the stream.
                        using var img = Image.FromStream(ms);
                        mImage = new Bitmap(img);
                    }
                    catch (ArgumentException)
                    {
                        mImage = null;
                    }
                }
            }
            return mImage;
        }

        /// <summary>
        /// Corners of the image: bottom-left, bottom-right, top-right, top-left.
        /// </summary>
        private CadPoint[] GetCorners()
        {
            double rad = CadMath.DegToRad(Angle);
            double hw = Width * 0.5, hh = Height * 0.5;
            var corners = new[]
            {
                new CadPoint(-hw, -hh),
                new CadPoint(hw, -hh),
                new CadPoint(hw, hh),
                new CadPoint(-hw, hh),
            };
            foreach (var c in corners)
            {
                c.Rotate(rad);
                c.Offset(P0);
            }
            return corners;
        }

        public override bool IsValid(DrawContext d)
        {
            if (!P0.IsFinite() || !double.IsFinite(Width) || !double.IsFinite(Height) || !double.IsFinite(Angle))
            {
                return false;
            }
            if (CadMath.FloatEQ(Width, 0) || CadMath.FloatEQ(Height, 0))
            {
                return false;
            }
            return mBytes != null && mBytes.Length > 0;
        }

        public override void OnDraw(Graphics g, DrawContext d)
        {
            if (!IsVisibleOnDisplay(d))
            {
                return;
            }
            var c = GetCorners();
            var pts = new PointF[4];
            for (int i = 0; i < 4; i++)
            {
                pts[i] = DrawContext.PaperToCanvas(c[i]);
            }
            var img = GetImage();
            // Hit tests take the whole rectangle, transparent pixels included; bone and gray
            // modes show the outline only.
            if (d.Mode == DrawContext.DrawMode.HitTest)
            {
                using var b = new SolidBrush(Color.Black);
                g.FillPolygon(b, pts);
                return;
            }
            if (img == null || d.Mode == DrawContext.DrawMode.Bone || d.Mode == DrawContext.DrawMode.Gray)
            {
                using var pen = new Pen(d.Mode == DrawContext.DrawMode.Gray ? Color.Gray : Color.Black, 0);
                g.DrawPolygon(pen, pts);
                return;
            }
            // DrawImage takes the destination's top-left, top-right and bottom-left corners.
            g.DrawImage(img, new[] { pts[3], pts[2], pts[0] });
        }

        protected override CadRect GetExtent(DrawContext d)
        {
            return CadRect.GetBounds(GetCorners());
        }

        /// <summary>
        /// An image has no lines to break into, so it always passes whole (exporters that keep
        /// images, such as SakraCad's, take it; the others skip it).
        /// </summary>
        public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
        {
            shapes.Add(Clone());
            return 1;
        }

        /// <summary>
        /// The outline of the image as a closed polyline.
        /// </summary>
        public override PolylineShape? GetPolyline(DrawContext d)
        {
            var shape = new PolylineShape();
            shape.AddPoints(GetCorners());
            shape.IsClosed = true;
            return shape;
        }

        protected override IReadOnlyList<SnapPoint> GetSnapPointArray(DrawContext d)
        {
            var c = GetCorners();
            return new[]
            {
                new SnapPoint(c[0], SnapFlag.Vertex),
                new SnapPoint(c[1], SnapFlag.Vertex),
                new SnapPoint(c[2], SnapFlag.Vertex),
                new SnapPoint(c[3], SnapFlag.Vertex),
                new SnapPoint(P0, SnapFlag.Center),
            };
        }

        /// <summary>
        /// The image follows the transform: the centre moves, the sides scale by how the matrix
        /// stretches them and the bottom edge keeps its direction; a shear is not kept.
        /// </summary>
        public override void Transform(TransformMatrix m)
        {
            var m2 = m.ToMatrix2D();
            double rad = CadMath.DegToRad(Angle);
            var u = m2 * CadPoint.Pole(rad);
            var v = m2 * CadPoint.Pole(rad + Math.PI / 2);
            P0 = m * P0;
            Width *= u.Hypot();
            Height *= v.Hypot();
            if (!u.IsZero())
            {
                Angle = u.GetAngle360();
            }
            Invalidate();
        }

        public override void Offset(CadPoint dp)
        {
            P0.Offset(dp);
            Invalidate();
        }

        public override void Rotate(CadPoint p0, double rad)
        {
            P0.Rotate(p0, rad);
            Angle = CadMath.NormalizeAngle360(Angle + CadMath.RadToDeg(rad));
            Invalidate();
        }

        /// <summary>
        /// File extension for the image format the bytes start with, or null when unknown.
        /// </summary>
        private static string? GetExtension(byte[] b)
        {
            if (b.Length >= 4 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G') return "png";
            if (b.Length >= 2 && b[0] == 0xFF && b[1] == 0xD8) return "jpg";
            if (b.Length >= 2 && b[0] == 'B' && b[1] == 'M') return "bmp";
            if (b.Length >= 3 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return "gif";
            return null;
        }

        internal override void Write(ParSerializeWriter w, SerializeContext ctx)
        {
            w.WriteBody(SerializeName, pw =>
            {
                pw.WritePoint("p0", P0);
                pw.WriteDouble("w", Width);
                pw.WriteDouble("h", Height);
                pw.WriteDouble("a", Angle, 0.0);
                if (mBytes != null)
                {
                    var name = pw.WriteMediaFile(mMediaName, mBytes, GetExtension(mBytes));
                    if (name != null)
                    {
                        mMediaName = name;
                        pw.WriteString("m", name);
                    }
                    else
                    {
                        pw.WriteBytes("d", mBytes);
                    }
                }
            });
        }

        internal override void Read(ParSerializeReader r, SerializeContext ctx)
        {
            r.ReadTags2((x, tag) =>
            {
                switch (tag)
                {
                    case "p0": x.ReadPoint(P0); break;
                    case "w": case "width": Width = x.ReadDouble(); break;
                    case "h": case "height": Height = x.ReadDouble(); break;
                    case "a": case "angle": Angle = x.ReadDouble(); break;
                    case "m":
                    case "media":
                        {
                            var name = x.ReadString();
                            Bytes = x.ReadMediaFile(name);
                            mMediaName = name;
                        }
                        break;
                    case "d": case "data": Bytes = x.ReadBytes(); break;
                    default: return false;
                }
                return true;
            });
            Invalidate();
        }
    }
}
