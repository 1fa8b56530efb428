// Stand-in for the Syncfusion PDF library (not served here): the interactive form (AcroForm) of a
// loaded PDF: its terminal fields, read from /Fields and their /Kids, and the changes to write back.
using System.Collections.Generic;
using System.Linq;
using Syncfusion.Pdf.Interactive;

namespace Syncfusion.Pdf.Parsing
{
    public class PdfLoadedForm
    {
        private const int ComboFlag = 1 << 17;

        private readonly List<PdfField> fields = new List<PdfField>();
        private readonly Dictionary<string, object> acroForm;
        private readonly int acroFormOwner;
        private bool valuesChanged;

        internal PdfLoadedForm(PdfFile file)
        {
            File = file;
            int catalogOwner = file.CatalogNumber;
            var reference = file.Catalog.Get("AcroForm");
            acroFormOwner = reference is PdfRef r ? r.Number : catalogOwner;
            acroForm = file.Dict(reference);
            var list = acroForm.Get("Fields");
            var array = file.Array(list);
            if (array != null)
                Walk(array, list is PdfRef lr ? lr.Number : acroFormOwner, null, null, 0, new HashSet<int>());
        }

        internal PdfFile File { get; }

        /// <summary>
        /// The terminal fields, in the order of the form.
        /// </summary>
        public IReadOnlyList<PdfField> Fields => fields;

        private void Walk(List<object> array, int arrayOwner, string parentName, string type, int flags, HashSet<int> seen)
        {
            foreach (var entry in array)
            {
                if (entry is PdfRef r && !seen.Add(r.Number))
                    continue;
                var dict = File.Dict(entry);
                if (dict == null)
                    continue;
                int owner = entry is PdfRef er ? er.Number : arrayOwner;
                var partial = (File.Resolve(dict.Get("T")) as PdfString)?.Text;
                var name = partial == null ? parentName : parentName == null ? partial : parentName + "." + partial;
                var fieldType = (dict.Get("FT") as PdfName)?.Value ?? type;
                var fieldFlags = File.Resolve(dict.Get("Ff")) is double ff ? (int)ff : flags;
                var kidsValue = dict.Get("Kids");
                var kids = File.Array(kidsValue);
                int kidsOwner = kidsValue is PdfRef kr ? kr.Number : owner;
                if (kids != null && kids.Count == 0)
                    continue; // all its fields were flattened away
                if (kids != null && kids.Any(k => File.Dict(k)?.ContainsKey("T") == true))
                {
                    Walk(kids, kidsOwner, name, fieldType, fieldFlags, seen);
                    continue;
                }
                var node = new PdfFieldNode { Name = name, Dict = dict, Owner = owner, Container = array, Entry = entry, ContainerOwner = arrayOwner };
                if (kids == null)
                    node.Widgets.Add((dict, owner));
                else
                    foreach (var kid in kids)
                        if (File.Dict(kid) is Dictionary<string, object> widget)
                            node.Widgets.Add((widget, kid is PdfRef wr ? wr.Number : kidsOwner));
                // Only text and choice fields get their own classes in this stub. Check boxes,
                // radio buttons, push buttons and signatures all become a plain PdfLoadedField,
                // whereas Syncfusion gives each of them its own loaded field class.
                fields.Add(fieldType == "Tx" ? new PdfLoadedTextBoxField(this, node)
                    : fieldType == "Ch" && (fieldFlags & ComboFlag) != 0 ? new PdfLoadedComboBoxField(this, node)
                    : fieldType == "Ch" ? new PdfLoadedListBoxField(this, node)
                    : new PdfLoadedField(this, node));
            }
        }

        internal void SetValue(PdfFieldNode node, object value)
        {
            node.Dict["V"] = value;
            File.MarkChanged(node.Owner);
            foreach (var (widget, owner) in node.Widgets)
            {
                if (widget.Remove("AP"))
                    File.MarkChanged(owner);
            }
            valuesChanged = true;
        }

        /// <summary>
        /// Before saving: flattened fields leave the form; changed values ask for new appearances.
        /// </summary>
        internal void Apply()
        {
            foreach (var field in fields.OfType<PdfLoadedField>().Where(f => f.Flatten))
            {
                if (field.Node.Container.Remove(field.Node.Entry))
                    File.MarkChanged(field.Node.ContainerOwner);
            }
            if (valuesChanged && acroForm != null)
            {
                acroForm["NeedAppearances"] = true;
                File.MarkChanged(acroFormOwner);
            }
        }
    }
}
