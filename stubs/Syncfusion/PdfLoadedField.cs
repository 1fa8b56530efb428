// Stand-in for the Syncfusion PDF library (not served here): the form fields of a loaded PDF, over
// the field dictionaries of its AcroForm: text boxes (/FT /Tx), combo and list boxes (/FT /Ch), and
// any other kind as a plain PdfLoadedField.
using System.Collections.Generic;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedField : PdfField
    {
        internal PdfLoadedField(PdfLoadedForm form, PdfFieldNode node)
        {
            Form = form;
            Node = node;
        }

        internal PdfLoadedForm Form { get; }
        internal PdfFieldNode Node { get; }

        public override string Name => Node.Name;
    }

    public class PdfLoadedTextBoxField : PdfLoadedField
    {
        internal PdfLoadedTextBoxField(PdfLoadedForm form, PdfFieldNode node) : base(form, node)
        {
        }

        /// <summary>
        /// The field's value (/V); empty when it has none. Setting it drops the field's stored
        /// appearance and asks viewers to draw it anew (/NeedAppearances).
        /// </summary>
        public string Text
        {
            get
            {
                var value = Form.File.Resolve(Node.Dict.Get("V"));
                return value is PdfString s ? s.Text : value is PdfName n ? n.Value : string.Empty;
            }
            set => Form.SetValue(Node, PdfString.FromText(value ?? string.Empty));
        }
    }

    public class PdfLoadedComboBoxField : PdfLoadedField
    {
        internal PdfLoadedComboBoxField(PdfLoadedForm form, PdfFieldNode node) : base(form, node)
        {
        }
    }

    public class PdfLoadedListBoxField : PdfLoadedField
    {
        internal PdfLoadedListBoxField(PdfLoadedForm form, PdfFieldNode node) : base(form, node)
        {
        }
    }

    /// <summary>
    /// Where a terminal field's dictionary sits in the file, so it can be changed and written back.
    /// </summary>
    internal sealed class PdfFieldNode
    {
        public string Name;
        public Dictionary<string, object> Dict;
        /// <summary>
        /// The indirect object holding Dict.
        /// </summary>
        public int Owner;
        /// <summary>
        /// The /Fields or /Kids array listing the field, the entry in it, and the object holding it.
        /// </summary>
        public List<object> Container;
        public object Entry;
        public int ContainerOwner;
        /// <summary>
        /// The field's widget annotations (the field itself when it has no kids), with their objects.
        /// </summary>
        public List<(Dictionary<string, object> Dict, int Owner)> Widgets = new List<(Dictionary<string, object>, int)>();
    }
}
