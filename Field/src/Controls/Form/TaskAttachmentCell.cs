/*
 * Form cell that lists a task attachment entry's attachments and offers an add button when there
 * are none. It listens to the entry's ValueChanged event and rebuilds its child views from each
 * new collection. Taps on the button and on each attachment go to the actions the entry exposes.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Common.Controls;

namespace Field.Controls.Form
{
    public partial class TaskAttachmentCell : ExtendedViewCell
    {
        private TaskAttachmentEntry Entry;

        public TaskAttachmentCell(TaskAttachmentEntry entry)
        {
            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;

            InitializeComponent();
            AddAttachmentButton.Text = Entry.Label;
            UpdateValues(Entry.Value);
        }

        private void Entry_ValueChanged(object sender, System.Collections.ObjectModel.ObservableCollection<TaskAttachmentData> e)
        {
            UpdateValues(e);
        }

        /// <summary>
        /// Rebuilds from scratch rather than updating in place: old views are cleared and one
        /// TaskAttachment is made per item. The add button shows only for an empty collection, so
        /// with two attachments two views appear and the button is hidden.
        /// </summary>
        private void UpdateValues(System.Collections.ObjectModel.ObservableCollection<TaskAttachmentData> values)
        {
            AttachmentContainer.Children.Clear();

            foreach (var attachment in values)
            {
                var taskData = new TaskAttachment(Entry, attachment);
                AttachmentContainer.Children.Add(taskData);
            }

            AddAttachmentButton.IsVisible = !values.Any();
        }

        private void AddAttachment_Tapped(object sender, EventArgs e)
        {
            // If the owner has assigned no action, tapping the button does nothing.
            if (Entry.AddTaskAttachment != null)
            {
                Entry.AddTaskAttachment();
            }
        }
    }
}
