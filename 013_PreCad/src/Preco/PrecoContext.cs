using CadMath2D;
using PreCad.Shape;
using PreCad.Shape.Style;
using static PreCad.Preco.PrecoParser;
using System;
using System.Collections.Generic;

namespace PreCad.Preco
{
    /// <summary>
    /// Holds the parser state for one script: line number, warnings, styles, layer, origin and
    /// group nesting.
    /// </summary>
    public class PrecoContext
    {
        internal bool IsPaperScale = false;
        internal bool IsLineClosed = false;
        internal ShapeBasis TextBasis;
        internal string LayerName;

        /// <summary>
        /// The current line number in preco.
        /// </summary>
        public int LineNumber { get; internal set; }

        /// <summary>
        /// The list of parse errors.
        /// </summary>
        public IReadOnlyList<string> WarningList => mWarningList;
        private readonly List<string> mWarningList = new();

        /// <summary>
        /// These style objects are never replaced; Reset copies values into them with Set.
        /// </summary>
        internal readonly LineStyle LineStyle = new();
        internal readonly FillStyle FillStyle = FillStyle.CreateTransparentFillStyle();
        internal readonly TextStyle TextStyle = new TextStyle();
        internal readonly MarkerStyle MarkerStyle = new();
        internal CadPoint Origin = new CadPoint();
        internal readonly Stack<GroupShape> GroupStack = new();

        private readonly IDocumentListener mDocumentListener;

        internal PrecoContext(IDocumentListener documentListener)
        {
            mDocumentListener = documentListener;
        }

        /// <summary>
        /// Returns null when no group is open; the innermost open group is on top.
        /// </summary>
        internal GroupShape GetCurrentGroup()
        {
            if (GroupStack.Count > 0)
            {
                return GroupStack.Peek();
            }
            else
            {
                return null;
            }
        }

        internal bool IsGrouping()
        {
            return GroupStack.Count > 0;
        }

        /// <summary>
        /// Styles and layer come from the listener on every reset. Until Reset runs, LayerName is
        /// null and the styles keep their constructed values.
        /// </summary>
        internal void Reset()
        {
            LineNumber = 0;
            mWarningList.Clear();

            IsPaperScale = false;

            LineStyle.Set(mDocumentListener.GetCurrentLineStyle(this));
            FillStyle.Set(mDocumentListener.GetCurrentFillStyle(this));
            TextStyle.Set(mDocumentListener.GetCurrentTextStyle(this));
            MarkerStyle.Set(mDocumentListener.GetCurrentMarkerStyle(this));
            LayerName = mDocumentListener.GetCurrentLayerName(this);

            IsLineClosed = false;
            TextBasis = ShapeBasis.BottomLeft;
            Origin = new CadPoint();

            GroupStack.Clear();
        }

        /// <summary>
        /// Sets the warning message into [mWarningList].
        /// </summary>
        /// <param name="message">The message of the warning.</param>
        public void SetWarning(string message)
        {
            // Uses LineNumber as it is at the time of the call, e.g. "Warning: 12: message", so
            // set it before reporting.
            var text = $"Warning: {LineNumber}: {message}";
            mWarningList.Add(text);
        }

        /// <summary>
        /// Creates an exception instance including the line number.
        /// </summary>
        /// <param name="message">the message of the exception instance.</param>
        /// <returns>the created exception instance.</returns>
        public Exception CreateException(string message)
        {
            return new Exception(CreateErrorMessage(message));
        }

        /// <summary>
        /// Creates the error message including the line number.
        /// </summary>
        /// <param name="message">the main message.</param>
        /// <returns>the created message.</returns>
        internal string CreateErrorMessage(string message)
        {
            // Same shape as warnings, e.g. "Error: 12: message".
            return $"Error: {LineNumber}: {message}";
        }
    }
}
