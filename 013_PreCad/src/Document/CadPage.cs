/*
 * Describes one page by its title and drawing name, with a dirty flag and change notification for
 * the title. Write emits the "title" and "drawing" tags, and Read maps those same tag names back
 * onto the two properties.
 */
using PreCad.Document.Serialize.ParSerialize;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace PreCad.Document
{
    public class CadPage :INotifyPropertyChanged
    {
        private string? mTitle;

        /// <summary>
        /// Starts true, so a newly created page counts as unsaved until something clears the flag.
        /// </summary>
        public bool IsDirty { get; set; } = true;

        internal CadPage(string title, string drawingName)
        {
            mTitle = title;
            DrawingName = drawingName;
        }

        public string? Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                // Assigning an equal title returns early and raises no event.
                if (mTitle == value)
                {
                    return;
                }
                mTitle = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Can only change through the constructor or Read, and neither raises PropertyChanged.
        /// </summary>
        internal string? DrawingName { get; private set; }

        #region ToString
        public override string ToString()
        {
            return Title ?? "";
        }
        #endregion

        #region INotifyPropertyChanged メンバー

        public event PropertyChangedEventHandler? PropertyChanged;

        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        internal void Write(ParSerializeWriter w)
        {
            w.WriteString("title", Title);
            w.WriteString("drawing", DrawingName);
        }

        internal void Read(ParSerializeReader r)
        {
            // Each tag name maps to a handler that reads the value as a string. The names must
            // match the ones Write uses, or the value is not restored.
            r.ReadTags(new()
                        {
                            { "title", (a)=> Title = a.ReadString() },
                            { "drawing", (b)=> DrawingName = b.ReadString() }
                        });
        }
    }
}
