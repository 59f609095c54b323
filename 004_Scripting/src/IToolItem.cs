/*
 * A previewable tool item that also exposes a description text.
 */
using PreCad.UI.UIControl;

namespace Scripting {
    public interface IToolItem : IImagePreviewable{
        string Description { get; }
    }
}
