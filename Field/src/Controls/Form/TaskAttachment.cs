/*
 * View for one attached task: it shows the task's identification text inside a frame outlined in
 * the task's stroke colour, and it reports taps back to the owning entry.
 */
using System;
using Common.Controls.Form;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Field.Controls.Form
{
    public partial class TaskAttachment : ContentView
    {
        private TaskAttachmentEntry Entry;

        private TaskAttachmentData TaskData;
        public Color TintColor { get; set; }

        public TaskAttachment(TaskAttachmentEntry entry, TaskAttachmentData attachment)
        {
            Entry = entry;
            TaskData = attachment;
            
            InitializeComponent();
            AttachmentLabel.Text = TaskData.IdentificationField;
            FrameView.BorderColor = TaskData.StrokeColor;

            // TintColor raises no change notice, so it is set before BindingContext is assigned;
            // bindings on this view then read it once, when the context is set.
            TintColor = Color.FromHex(TaskData.IconColor);

            BindingContext = this;
        }

        private void Task_Tapped(object sender, EventArgs e)
        {
            Entry.AttachmentClicked?.Invoke(TaskData);
        }
    }
}
