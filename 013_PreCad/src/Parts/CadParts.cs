/*
 * Holds one reusable drawing part: a set of shapes with a name, the scale they are stored at,
 * their bounds and an origin. CreateGroupShape copies the shapes into a group, rescaled from the
 * part's Scale to a sheet's scale. Preview draws the shapes fitted and centred in a rectangle.
 * Write and Read store and restore the same fields as a "parts" body. Changing Name raises
 * PropertyChanged so listeners see the new name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CadMath2D;
using PreCad.UI.UIControl;
using PreCad.Shape;
using PreCad.Document.Serialize;
using PreCad.Document.Serialize.ParSerialize;

namespace PreCad.Parts
{
    /// <summary>
    /// 部品情報
    /// </summary>
    public class CadParts : IImagePreviewable, INotifyPropertyChanged
    {
        /// <summary>
        /// Margin, in drawing units, added on every side of Bounds before Preview fits the part
        /// into its rectangle.
        /// </summary>
        private const int PADDING = 8;

        string mName = "";
        public string Name
        {
            get => mName;
            set
            {
                // PropertyChanged is raised on every assignment, even when the new name equals the
                // old one.
                mName = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Scale the stored shapes are at; CreateGroupShape divides the target sheet scale by it.
        /// </summary>
        public double Scale { get; set; } = 1;
        public CadRect Bounds { get; set; } = new CadRect();
        public CadPoint Origin { get; set; } = new CadPoint();
        public CadShapeArray Shapes { get; } = new CadShapeArray();

        #region 公開
        public CadParts()
        {
        }

        /// <summary>
        /// シート上に貼り付けるグループ図形を生成
        /// </summary>
        /// <param name="sheetScale"></param>
        /// <returns></returns>
        public GroupShape CreateGroupShape(double sheetScale)
        {
            // Both scales must be positive, since the ratio below divides the sheet scale by
            // Scale.
            if (sheetScale <= 0 || Scale <= 0)
            {
                throw new ApplicationException($"Parts::CreateGroupShape(): scale < 0: {sheetScale} / {Scale}");
            }
            // Ratio from the part's scale to the sheet's: sheetScale 2 with Scale 1 gives 2, so
            // each clone is scaled by 2 in x and y around Origin; a ratio equal to 1 within
            // FloatEQ tolerance skips scaling.
            double scale = sheetScale / Scale;
            bool isScale = !CadMath.FloatEQ(scale, 1);
            var gs = new GroupShape();
            foreach (var shape in Shapes)
            {
                // Clones go into the group, so the part's own Shapes stay unchanged.
                var clone = shape.Clone();
                if (isScale)
                {
                    clone.ScaleWithParameter(Origin, scale, scale);
                }
                gs.Add(clone);
            }
            return gs;
        }
        #endregion

        #region IPreviewable

        // IImagePreviewable
        public void Preview(Graphics g, System.Drawing.Rectangle extent)
        {
            DrawContext dc = DrawContext.CreatePreviewDC(Bounds);
            // The fit factor is the smaller of the width and height fits over the padded bounds,
            // capped at 10: extent 300×100 with bounds 84×34 gives 300/100 = 3 and 100/50 = 2, so
            // 2.
            float scale = (float)(extent.Width / (Bounds.Width() + PADDING*2));
            float y = (float)(extent.Height / (Bounds.Height() + PADDING * 2));
            if (y < scale) scale = y;
            if (scale > 10) scale = 10;

            var gs = g.Save();
            g.ScaleTransform(scale, scale);
            g.TranslateTransform(-(float)Bounds.Left + PADDING, +(float)Bounds.Top + PADDING);
            // Centres the padded box in the leftover space at that scale: (300/2 − 100)/2 = 25
            // horizontally and (100/2 − 50)/2 = 0 vertically.
            double left2 = (extent.Width / scale - (Bounds.Width() + PADDING * 2)) / 2;
            double top2 = (extent.Height / scale - (Bounds.Height() + PADDING * 2)) / 2;
            g.TranslateTransform((float)left2, (float)top2);
            foreach (var shape in Shapes)
            {
                shape.OnDraw(g, dc);
            }
            // Restoring the saved state hands the Graphics back to the caller with its original
            // transform.
            g.Restore(gs);
        }
        #endregion

        #region 内部クラス
        /// <summary>
        /// 部品情報を格納した、半透明のデータ形式。
        /// Windows では、ドラッグデータ形式にユーザー登録しなければならないので。。
        /// </summary>
        internal const string DRAG_DATA_FMT = "PreCad.CadParts";

        internal void Write(ParSerializeWriter w)
        {
            w.WriteBody("parts", pw => {
                pw.WriteString("name", this.Name);
                pw.WriteDouble("scale", this.Scale);
                pw.WriteRect("bounds", this.Bounds);
                pw.WritePoint("origin", this.Origin);
                pw.Ln();
                var sc = new SerializeContext();
                Shapes.Write(pw, "shapes", sc);
            }, true);
        }

        internal void Read(ParSerializeReader r)
        {
            r.ReadTags(new Dictionary<string, Action<ParSerializeReader>>{
                        { "name", x => Name = x.ReadString() },
                        { "scale", x => Scale = x.ReadDouble() },
                        { "bounds", x => Bounds = x.ReadRect() },
                        { "origin", x => Origin = x.ReadPoint() },
                        { "shapes", x => {
                            // Each parts body gets its own SerializeContext, matching Write.
                            var sc = new SerializeContext();
                            Shapes.Read(r, sc);
                        } },
                    });
        }
        #endregion


        #region INotifyPropertyChanged の実装

        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the System.ComponentModel.INotifyPropertyChanged.PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
