// Stand-in for the Syncfusion SfPdfViewer (not served here): the viewer settings the app sets. They
// are only kept; nothing is drawn.
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>
    /// Only None is defined in this stub, while the Syncfusion AnnotationMode enum also has modes
    /// such as Highlight and Ink.
    /// </summary>
    public enum AnnotationMode
    {
        None
    }

    public enum PageViewMode
    {
        Continuous
    }

    public class Toolbar
    {
        public bool Enabled { get; set; } = true;
    }

    public class TextSelectionSettings
    {
        public bool ShowContextMenu { get; set; }
        public Color TextSelectionColor { get; set; }
        public Color TextSelectionHandleColor { get; set; }
        public TextSelectionMenuOptions MenuOptions { get; } = new TextSelectionMenuOptions();
    }

    public class TextSelectionMenuOptions
    {
        public TextSelectionMenuItem Copy { get; } = new TextSelectionMenuItem();
        public TextSelectionMenuItem Highlight { get; } = new TextSelectionMenuItem();
        public TextSelectionMenuItem Strikethrough { get; } = new TextSelectionMenuItem();
        public TextSelectionMenuItem Underline { get; } = new TextSelectionMenuItem();
    }

    public class TextSelectionMenuItem
    {
        public bool IsVisible { get; set; } = true;
    }
}
