/*
 * Lists an entry's task attachments as thumbnails, with an "add" area that calls the entry's
 * AddTaskAttachment action. The thumbnail row is rebuilt from the collection on binding and on
 * every ValueChanged event. A tap on a thumbnail is passed on to the entry's AttachmentClicked
 * action.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Field.Controls.Form;
using System.Collections.ObjectModel;
using Common.Controls.Form;
using Common.Droid.Utilities;

namespace Field.Droid.Controls.FormEntries
{
    public class TaskAttachmentEntry_Android : LinearLayout, IFormViewEntry
    {
        TaskAttachmentEntry Entry;
        TextView AddLabel;
        LinearLayout TaskContainer;
        LinearLayout AddContainer;

        public TaskAttachmentEntry_Android(Context context, TaskAttachmentEntry entry) : base(context)
        {
            Init();
            SetEntry(entry);
        }

        void Init()
        {
            Orientation = Orientation.Vertical;
            Inflate(Context, Resource.Layout.form_entry_taskattachment, this);
            AddLabel = FindViewById<TextView>(Resource.Id.buttonLabel);
            TaskContainer = FindViewById<LinearLayout>(Resource.Id.taskContainer);
            AddContainer = FindViewById<LinearLayout>(Resource.Id.addTaskContainer);
            // Wired before any entry is bound, which is why AddTask_Tapped checks Entry for null.
            AddContainer.Click += AddTask_Tapped;
        }

        public void SetEntry(TaskAttachmentEntry entry)
        {
            Entry = entry;
            Entry.ValueChanged += Entry_ValueChanged;
            AddLabel.Text = entry.Label;
            UpdateValues(entry.Value);
        }

        void Entry_ValueChanged(object sender, ObservableCollection<TaskAttachmentData> e)
        {
            UpdateValues(e);
        }

        /// <summary>
        /// Rebuilds the thumbnails from scratch. With an empty collection the add label shows and
        /// the container is hidden. With two attachments the label is hidden and the container
        /// holds two thumbnails in collection order.
        /// </summary>
        void UpdateValues(ObservableCollection<TaskAttachmentData> values)
        {
            AddLabel.Visibility = values.Any() ? ViewStates.Gone : ViewStates.Visible;
            TaskContainer.RemoveAllViews();
            TaskContainer.Visibility = !values.Any() ? ViewStates.Gone : ViewStates.Visible;
            foreach (TaskAttachmentData task in values)
            {
                TaskThumbnailView taskAttachmentThumbnailView = new TaskThumbnailView(Context, task);
                // Forwards whatever the thumbnail passes to AttachmentClicked, and does nothing
                // when no action is set.
                taskAttachmentThumbnailView.Tapped = e => { Entry.AttachmentClicked?.Invoke(e); };
                TaskContainer.AddView(taskAttachmentThumbnailView);
            }
        }

        void AddTask_Tapped(object sender, EventArgs e)
        {
            Entry?.AddTaskAttachment?.Invoke();
        }

        public void DisposeFormEntryView()
        {
            Entry.ValueChanged -= Entry_ValueChanged;
        }
    }
}
