/*
 * Holds one drawing layer's name, visibility, print and edit flags, colour, line type and line
 * width, and reports changes to listeners. Each setter compares against the stored field and
 * raises PropertyChanged with the property's name only when the value differs, so assigning the
 * same value is silent. CopyProperties goes through these setters, so listeners on the destination
 * hear one event per property that actually changed. StyleSummary is computed from Color, LineType
 * and LineWidth and raises no event of its own.
 */
using PreCad.Shape.Style;
using PreCad.Utility;
using System.ComponentModel;

namespace PreCad.Document
{
    public class CadLayer : INotifyPropertyChanged
    {
        private float lineWidth;
        private string name = "";
        private int color = unchecked((int)0xFF000000);
        private bool visible = true;
        private bool printable = true;
        private bool editable = true;
        /// <summary>
        /// New layers take the first entry of LineTypeManager.LineTypeList as their line type.
        /// </summary>
        private LineType lineType = LineTypeManager.LineTypeList[0];

        public CadLayer()
        {
        }

        /// <summary>
        /// The line type is not a parameter here, so it keeps the field's default of the first
        /// listed line type.
        /// </summary>
        internal CadLayer(string name, bool visible, int color, float lineWidth, bool printable, bool editable)
        {
            this.name = name;
            this.visible = visible;
            this.color = color;
            this.lineWidth = lineWidth;
            this.printable = printable;
            this.editable = editable;
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public bool Editable
        {
            get { return editable; }
            set
            {
                if (editable != value)
                {
                    editable = value;
                    OnPropertyChanged("Editable");
                }
            }
        }

        public bool Printable
        {
            get { return printable; }
            set
            {
                if (printable != value)
                {
                    printable = value;
                    OnPropertyChanged("Printable");
                }
            }
        }

        public int Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnPropertyChanged("Color");
                }
            }
        }

        public LineType LineType
        {
            get { return lineType; }
            set
            {
                if (lineType != value)
                {
                    lineType = value;
                    OnPropertyChanged("LineType");
                }
            }
        }

        public float LineWidth
        {
            get { return lineWidth; }
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    OnPropertyChanged("LineWidth");
                }
            }
        }

        /// <summary>
        /// Formats as colour text, line type display name and width joined by ", ". Because it is
        /// computed, views bound to it get no notice when Color, LineType or LineWidth change.
        /// </summary>
        public string StyleSummary
        {
            get
            {
                return $"{ColorHelper.ColorToHtml(Color)}, {LineType.DisplayName}, {LineWidth}";
            }
        }

        /// <summary>
        /// Returns the name, which defaults to an empty string when the layer is never named.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        #region INotifyPropertyChanged メンバー

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Copies values only, and never the PropertyChanged subscribers. Because each assignment
        /// uses a setter, dst raises events for the values that differ, in this order: name,
        /// visibility, printability, editability, colour, width, line type.
        /// </summary>
        public static void CopyProperties(CadLayer dst, CadLayer src)
        {
            dst.Name = src.Name;
            dst.Visible = src.Visible;
            dst.Printable = src.Printable;
            dst.Editable = src.Editable;
            dst.Color = src.Color;
            dst.LineWidth = src.LineWidth;
            dst.LineType = src.LineType;
        }
    }
}
