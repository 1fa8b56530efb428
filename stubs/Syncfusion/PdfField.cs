// Stand-in for the Syncfusion PDF library (not served here): a form field of a PDF document.
namespace Syncfusion.Pdf.Interactive
{
    public abstract class PdfField
    {
        /// <summary>
        /// The field's full name: the /T names from the top field down, joined by dots.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// When set, saving the document takes the field out of the form, so it can no longer be
        /// filled in and is no longer among the form's fields when read again. (Its text is not
        /// painted into the page: that would be rendering.)
        /// </summary>
        public bool Flatten { get; set; }
    }
}
