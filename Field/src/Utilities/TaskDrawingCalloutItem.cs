/*
 * Builds a drawing callout for a cached task, with its identification field as the text, its title
 * as the detail and its status color made opaque. It also attaches a more command made by a
 * factory the caller passes in.
 */
using System;
using System.Windows.Input;
using Common.Controls;
using Common.Utilities;
using Field.Service;
using Xamarin.Forms;

namespace Field.Utilities
{
    public class TaskDrawingCalloutItem : DrawingCalloutItem
    {
        public TaskCompactItem Task;

        public TaskDrawingCalloutItem(TaskCompactItem task, Func<DrawingCalloutItem, ICommand> moreCommand)
        {
            Task = task;
            ID = task.TaskID;
            Text = task.IdentificationField;
            Detail = task.TaskTitle;
            Icon = "RegistrationDot.png";
            TintColor = Color.FromUint(task.StatusColor | 0xFF000000);
            TypeID = task.TypeID;

            // The factory is called last and receives this callout, so it sees the callout with
            // its ID, text and type already set.
            MoreCommand = moreCommand(this);
        }
    }
}
