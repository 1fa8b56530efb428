/*
 * Record and form entry for attaching tasks to a form. The entry's value is an observable
 * collection of attachment records, and it hands out TaskAttachmentCell instances that display
 * that collection. It also exposes two actions, which the owning code assigns, to handle adding an
 * attachment and tapping an existing one.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using Common.Controls.Form;
using Common.ViewModels;

namespace Field.Controls.Form
{
    public class TaskAttachmentData
    {
        public const int DEFAULT_COLOR = 0xFFFFFF;

        public int TaskID { get; set; }

        public string IdentificationField { get; set; }
        public Color StrokeColor { get; set; }
        public string IconColor { get; set; }
    }

    public class TaskAttachmentEntry : FormEntry<ObservableCollection<TaskAttachmentData>>
    {
        public Action AddTaskAttachment;
        public Action<TaskAttachmentData> AttachmentClicked;

        public TaskAttachmentEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "") : base(bindingContext, propertyName, visiblePropertyName)
        {
        }

        /// <summary>
        /// Each call makes a new cell bound to this entry, and each such cell subscribes to
        /// ValueChanged.
        /// </summary>
        public override Cell GetCell()
        {
            var cell = new TaskAttachmentCell(this);
            SetAccessoryType(cell);

            return cell;
        }
    }
}
