/*
 * Form entry whose value is a user's name, email and badge flag, shown by UserProfileCell. Besides
 * the view-model-bound constructor, it can be built from a fixed Data value or left empty. GetCell
 * wires the cell's tap and long-press gestures to the Clicked and LongPressed actions.
 */
using System;
using Common.Controls.Form;
using Common.ViewModels;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public class UserProfileEntry : FormEntry<UserProfileEntry.Data>
    {
        public Action Clicked;
        public Action LongPressed;

        public UserProfileEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "") : base(bindingContext, propertyName, visiblePropertyName)
        {
        }

        public UserProfileEntry(Data value)
        {
            Value = value;
        }

        public UserProfileEntry()
        {
        }

        public override Cell GetCell()
        {
            // The null-conditional calls skip unassigned actions, so gestures on a cell whose
            // entry has no handlers are ignored.
            var cell = new UserProfileCell(this);
            cell.Tapped += (e, s) =>
            {
                Clicked?.Invoke();
            };
            cell.LongPressing += (e, s) =>
            {
                LongPressed?.Invoke();
            };
            SetAccessoryType(cell);

            return cell;
        }

        public class Data
        {
            public string Name;
            public string Email;
            public bool ShowBadge;
        }
    }
}
