/*
 * Android view for one registration-item row in a form: a title, status icons, and one editor
 * picked from the item's data (segmented control, list/date button, text field or red/green
 * counter). Init inflates the layout and finds the child views. SetEntry then binds a
 * RegistrationItemFormEntry, renders its value and subscribes to ValueChanged, so later model
 * changes come back through UpdateValues. Each editor is built only on the first UpdateValues;
 * later calls just refresh its contents. User edits leave through the entry's callbacks, and
 * DisposeFormEntryView detaches the model subscription.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Field.Controls.Form;
using Common.Controls;
using Common.Controls.Form;
using Common.DependencyServices;
using Common.Droid.Controls;
using Common.Droid.Utilities;
using Common.Models;
using Common.Utilities;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text.Method;
using Xamarin.Forms.Platform.Android;

using ContrastColors = Common.Utilities.ColorHelpers.ContrastColors;
using Application = Android.App.Application;
using Path = System.IO.Path;

namespace Field.Droid.Controls.FormEntries
{
    /// <summary>
    /// Implements the editor-action listener so that Done or Enter in the email and number editors
    /// commits the text; each instance is bound to one entry through SetEntry.
    /// </summary>
    public class RegistrationItemFormEntry_Android : LinearLayout, TextView.IOnEditorActionListener, IFormViewEntry
    {
        /// <summary>
        /// Converts the entry's MinHeight from dp to pixels each time it is read; every editor type
        /// uses it as its minimum height.
        /// </summary>
        private int QuickFieldHeight => Utils.PixelsFromDp((int)RegistrationItemFormEntry.MinHeight);
        private int QuickFieldHorizontalPadding => Utils.PixelsFromDp(10);
        private int QuickFieldVerticalPadding => Utils.PixelsFromDp(5);
        /// <summary>
        /// Passed with ComplexUnitType.Sp, so this is in sp, unlike the padding values above, which
        /// are already pixels.
        /// </summary>
        private int QuickFieldTextSize => 14;

        #region Private Fields

        /// <summary>
        /// Null until SetEntry runs, and nearly every method dereferences it, so SetEntry must come
        /// before any update or click handling.
        /// </summary>
        RegistrationItemFormEntry Entry;
        /// <summary>
        /// Set at the end of the first UpdateValues; each Setup method returns early once it is
        /// true, so no editor is added to the container twice.
        /// </summary>
        bool editorSetupDone;
        TextView TitleLabel;
        EditorContainerLayout EditorContainer;
        ImageView AsteriskImage;
        ImageView PhotoImage;
        ImageView TaskImage;
        ImageView CommentImage;
        ImageView InfoImage;
        ImageView DisclosureImage;
        ImageView PhotoRequiredImage;
        ImageView DocumentImage;

        /// <summary>
        /// Only the editor matching the first rendered value is created; the other three editor
        /// fields stay null.
        /// </summary>
        EditText TextEditor;
        SegmentedControl SegmentedControlEditor;
        TextView ButtonEditor;
        RedGreenCounter_Android CounterEditor;
        #endregion

        #region Constructors

        /// <summary>
        /// Every constructor calls Init so the child view fields are filled before anything else
        /// touches them.
        /// </summary>
        public RegistrationItemFormEntry_Android(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        public RegistrationItemFormEntry_Android(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public RegistrationItemFormEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public RegistrationItemFormEntry_Android(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        public RegistrationItemFormEntry_Android(Context context) : base(context)
        {
            Init();
        }

        /// <summary>
        /// Convenience constructor that inflates the layout and binds the entry in one step.
        /// </summary>
        public RegistrationItemFormEntry_Android(Context context, RegistrationItemFormEntry entry) : base(context)
        {
            Init();
            SetEntry(entry);
        }

        #endregion

        #region Initialization

        void Init()
        {
            Orientation = Orientation.Vertical;
            // Passing this as the root attaches the inflated children directly to this
            // LinearLayout, which is why FindViewById below can find them.
            Inflate(Context, Resource.Layout.form_entry_registrationitem, this);
            TitleLabel = FindViewById<TextView>(Resource.Id.titleLabel);
            EditorContainer = FindViewById<EditorContainerLayout>(Resource.Id.editorContainer);
            AsteriskImage = FindViewById<ImageView>(Resource.Id.asteriskImage);
            PhotoImage = FindViewById<ImageView>(Resource.Id.photoImage);
            TaskImage = FindViewById<ImageView>(Resource.Id.taskImage);
            CommentImage = FindViewById<ImageView>(Resource.Id.commentImage);
            InfoImage = FindViewById<ImageView>(Resource.Id.infoImage);
            DisclosureImage = FindViewById<ImageView>(Resource.Id.disclosureIcon);
            PhotoRequiredImage = FindViewById<ImageView>(Resource.Id.photoRequiredImage);
            DocumentImage = FindViewById<ImageView>(Resource.Id.documentImage);
            // Makes the editor container fill the row's width so each editor added later stretches
            // across it.
            EditorContainer.LayoutParameters = new LayoutParams(LinearLayout.LayoutParams.MatchParent, LayoutParams.WrapContent);
            // Need to set this so the event is captured, else the parent layout will consume the touch
            EditorContainer.Clickable = true;
        }

        public void SetEntry(RegistrationItemFormEntry entry)
        {
            Entry = entry;
            // Renders the current value first; only changes raised after this point arrive through
            // Entry_ValueChanged.
            UpdateValues(Entry.Value);
            Entry.ValueChanged += Entry_ValueChanged;
            Click += Cell_Clicked;
            Clickable = true;
            // Navigable rows get the theme's selectable background so taps show feedback; other
            // rows get a plain white background and no disclosure arrow.
            if (Entry.Value.CanNavigate)
            {
                TypedValue outValue = new TypedValue();
                Context.Theme.ResolveAttribute(Android.Resource.Attribute.SelectableItemBackground, outValue, true);
                SetBackgroundResource(outValue.ResourceId);
            }
            else
            {
                // Disable the clickable background if the list button is not clickable
                DisclosureImage.Visibility = ViewStates.Gone;
                SetBackgroundColor(Color.White);
            }
            // Read-only rows dim to 60% opacity, and the container intercepts every touch so its
            // editors can't be used; the row's own click handler stays attached.
            if (Entry.IsReadOnly)
            {
                EditorContainer.CancelAllTouches = true;
                Alpha = 0.6f;
            }
        }

        #endregion

        #region Events/Lifecycle Methods

        /// <summary>
        /// Any exception from the refresh is caught and dropped, so a failed refresh leaves the
        /// previous display in place.
        /// </summary>
        void Entry_ValueChanged(object sender, RegistrationItemData e)
        {
            try
            {
                UpdateValues(e);
            }
            catch {}
        }

        /// <summary>
        /// The editor is chosen from the data argument, while the icon and title updates below read
        /// Entry.Value and Entry directly.
        /// </summary>
        void UpdateValues(RegistrationItemData data)
        {
            // Add correct editor for each type
            if (data.ShowSegmentedControl)
            {
                SetupSegmentedControl();
                UpdateSegmentedControl();
            }
            else
            {
                // A type not listed here gets no editor; only the shared icons and title below are
                // updated.
                switch (data.Type)
                {
                    case RegistrationItemData.ValueType.List:
                    case RegistrationItemData.ValueType.Date:
                    case RegistrationItemData.ValueType.DateTime:
                        SetupListButton();
                        UpdateListButton();
                        break;
                    case RegistrationItemData.ValueType.String:
                    case RegistrationItemData.ValueType.Email:
                    case RegistrationItemData.ValueType.Number:
                        SetupText(data.Type);
                        UpdateText();
                        break;
                    case RegistrationItemData.ValueType.Counter:
                        SetupCounter();
                        UpdateCounter();
                        break;
                }
            }

            // Update all shared values and states
            AsteriskImage.Visibility = Entry.IsRequired ? ViewStates.Visible : ViewStates.Invisible;
            // The icons use Gone, so hidden ones take no space, whereas the asterisk above uses
            // Invisible and keeps its slot.
            PhotoImage.Visibility = Entry.Value.HasPhoto ? ViewStates.Visible : ViewStates.Gone;
            TaskImage.Visibility = Entry.Value.HasTask ? ViewStates.Visible : ViewStates.Gone;
            CommentImage.Visibility = Entry.Value.HasComment ? ViewStates.Visible : ViewStates.Gone;
            InfoImage.Visibility = Entry.Value.HasHelpTextOrDocument ? ViewStates.Visible : ViewStates.Gone;
            // Shown only while a required photo is still missing; once HasPhoto is true this hides
            // and PhotoImage shows instead.
            PhotoRequiredImage.Visibility = (Entry.IsImageRequired && !Entry.Value.HasPhoto) ? ViewStates.Visible : ViewStates.Gone;
            DocumentImage.Visibility = Entry.Value.HasDocumentAttachment ? ViewStates.Visible : ViewStates.Gone;
            TitleLabel.Text = Entry.Label;
            // Set even when no editor was created, so a type with no matching case never gets one
            // on later updates.
            editorSetupDone = true;
        }

        void SetupListButton()
        {
            if (editorSetupDone) return;
            // A TextView styled like the text field serves as the button, so list and date rows
            // match text rows in size and look.
            ButtonEditor = new TextView(Context)
            {
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            ButtonEditor.SetBackgroundResource(Resource.Drawable.registration_item_entry_quick_field_background);
            ButtonEditor.TextAlignment = TextAlignment.TextStart;
            ButtonEditor.Gravity = GravityFlags.CenterVertical;
            ButtonEditor.SetTextColor(RegistrationItemFormEntry.TextColor.ToAndroid());
            ButtonEditor.SetTextSize(ComplexUnitType.Sp, QuickFieldTextSize);
            ButtonEditor.SetPadding(QuickFieldHorizontalPadding, QuickFieldVerticalPadding, QuickFieldHorizontalPadding, QuickFieldVerticalPadding);
            ButtonEditor.SetMinHeight(QuickFieldHeight);
            ButtonEditor.Click += ButtonEditor_Click;
            EditorContainer.AddView(ButtonEditor);
        }

        void ButtonEditor_Click(object sender, EventArgs e)
        {
            // Date and DateTime values open the native pickers here; List values hand the click to
            // the entry.
            if (Entry.Value.Type == RegistrationItemData.ValueType.Date || Entry.Value.Type == RegistrationItemData.ValueType.DateTime)
            {
                ShowDateDialog();
            }
            else
            {
                Entry.OnListButtonClicked();
            }
        }

        void UpdateListButton()
        {
            // Needed because UpdateValues may reach here before any list button exists for this
            // row.
            if (ButtonEditor == null) return;
            var hasValue = !string.IsNullOrWhiteSpace(Entry.Value.Value);
            // Empty or whitespace values show the localized "No value" in the outline color as a
            // placeholder.
            ButtonEditor.Text = hasValue ? Entry.Value.Value : L.T("No value");
            ButtonEditor.SetTextColor(hasValue ? RegistrationItemFormEntry.TextColor.ToAndroid() : RegistrationItemFormEntry.OutlineColor.ToAndroid());
        }

        void ShowDateDialog()
        {
            // With no stored date the picker starts on today. Month is reduced by one because
            // DatePickerDialog takes zero-based months, so March (3) is passed as 2.
            var currentDate = Entry.Value.DateValue ?? DateTime.Now;
            var dialog = new DatePickerDialog(Context, DialogDateSet, currentDate.Year, currentDate.Month -1, currentDate.Day);
            var min = Entry.GetMinimumDate?.Invoke();
            var max = Entry.GetMaximumDate?.Invoke();
            if (min != null)
            {
                // DatePicker limits are milliseconds since the Unix epoch, hence the conversion
                // through DateTimeOffset.
                dialog.DatePicker.MinDate = new DateTimeOffset(min.Value).ToUnixTimeMilliseconds();
            }
            if (max != null)
            {
                dialog.DatePicker.MaxDate = new DateTimeOffset(max.Value).ToUnixTimeMilliseconds();
            }
            // The third (neutral) button clears the value through SetDate(null).
            dialog.SetButton3(L.T("No date"), DialogClearDate);
            dialog.Show();
        }

        void ShowTimeDialog()
        {
            var currentDate = Entry.Value.DateValue ?? DateTime.Now;
            // The final true selects the 24-hour time picker.
            var dialog = new TimePickerDialog(Context, DialogTimeSet, currentDate.Hour, currentDate.Minute, true);
            dialog.Show();
        }

        void DialogDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // For DateTime the picked day is stored with the previous time, or the current time if
            // none, and then the time dialog opens; SetDate is called only after a time is
            // accepted.
            if (Entry.Value.Type == RegistrationItemData.ValueType.DateTime)
            {
                Entry.Value.DateValue = new DateTime(e.Date.Year, e.Date.Month, e.Date.Day, Entry.Value.DateValue?.Hour ?? DateTime.Now.Hour, Entry.Value.DateValue?.Minute ?? DateTime.Now.Minute, 0);
                ShowTimeDialog();
            }
            else
            {
                // Date-only values are stored at midnight.
                SetDate(new DateTime(e.Date.Year, e.Date.Month, e.Date.Day, 0, 0, 0));
            }
        }

        void DialogClearDate(object sender, EventArgs e)
        {
            SetDate(null);
        }

        void DialogTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Relies on DialogDateSet having stored DateValue before opening this dialog, so the
            // value is present here.
            var date = Entry.Value.DateValue.Value;
            var newDate = new DateTime(date.Year, date.Month, date.Day, e.HourOfDay, e.Minute, 0);
            var min = Entry.GetMinimumDate?.Invoke();
            var max = Entry.GetMaximumDate?.Invoke();
            // Comparing with a null bound is always false, so a missing minimum or maximum never
            // rejects a time. Example: minimum 08:00 on the picked day and a picked 07:30 gives
            // underMinimum true and the "after" message.
            var underMinimum = newDate < min;
            var overMaximum = newDate > max;
            if (underMinimum || overMaximum)
            {
                var message = $"{(underMinimum ? string.Format(L.T("The date must be after {0}"), CalbedexUtil.FormatDate(min, true)) : string.Format(L.T("The date must be before {0}"), CalbedexUtil.FormatDate(max, true)))}";
                // Pressing OK reopens the time dialog, keeping the picked day, so the user can
                // choose a valid time.
                Utils.DisplayAlert(message, null, new AlertButton(L.T("OK"), AlertButton.Type.Default, ShowTimeDialog));
            }
            else
            {
                SetDate(newDate);
            }
        }

        void SetDate(DateTime? date)
        {
            // The entry's callback is told of the new date before DateValue is stored, and the
            // button text is then refreshed from the stored value.
            Entry.DateChanged.Invoke(date);
            Entry.Value.DateValue = date;
            UpdateListButton();
        }

        void SetupSegmentedControl()
        {
            if (editorSetupDone) return;
            // Starts on the stored value. RedGreenBoolean items get equal segment widths, other
            // types size segments to their content, and IsDeselectable lets a tap on the selected
            // segment clear it.
            SegmentedControlEditor = new SegmentedControl()
            {
                SelectedOptionID = Entry.Value.Value,
                Children = Entry.Value.ListOptions,
                TintColor = RegistrationItemFormEntry.OutlineColor,
                ApportionsSegmentWidthsByContent = !(Entry.Value.Type == RegistrationItemData.ValueType.RedGreenBoolean),
                IsDeselectable = true
            };
            SegmentedControlEditor.ValueChanged += SegmentedControl_ValueChanged;
            // The Android wrapper draws the shared SegmentedControl model; taps update
            // SegmentedControlEditor, which raises the ValueChanged handled below.
            var segmentedControl = new SegmentedControl_Android(Context, SegmentedControlEditor);
            segmentedControl.SetMinimumHeight(QuickFieldHeight);
            EditorContainer.AddView(segmentedControl);
        }

        void UpdateSegmentedControl()
        {
            if (SegmentedControlEditor == null) return;
            SegmentedControlEditor.SelectedOptionID = Entry.Value.Value;
        }

        void SegmentedControl_ValueChanged(object sender, EventArgs e)
        {
            // Sends the selected ID and its data as a new option; nothing happens when the entry
            // has no handler.
            var option = new SegmentedControlOption(SegmentedControlEditor.SelectedOptionID)
            {
                Data = SegmentedControlEditor.SelectedData
            };
            Entry.SegmentedControlValueChanged?.Invoke(option);
        }

        void SetupCounter()
        {
            if (editorSetupDone) return;
            CounterEditor = new RedGreenCounter_Android(Context);
            CounterEditor.ValueChanged += CounterEditor_ValueChanged;
            EditorContainer.AddView(CounterEditor);
        }

        void UpdateCounter()
        {
            // Expects SetupCounter to have created CounterEditor, which happens only for Counter
            // items.
            CounterEditor.CounterValue = Entry.Value.CounterValue;
        }

        void CounterEditor_ValueChanged(object sender, EventArgs args)
        {
            // Copies the two counts into a new value object before handing it to the entry.
            var value = new RedGreenCounterValue(CounterEditor.CounterValue.RedCountValue, CounterEditor.CounterValue.GreenCountValue);
            Entry.RedGreenCounterValueChanged?.Invoke(value);
            // Update the counter as it might be no longer focused if just entered the new number
            UpdateCounter();
        }

        void UpdateText()
        {
            // Assigning Text raises TextChanged, so a model refresh also reports an uncompleted
            // text change back to the entry.
            TextEditor.Text = Entry.Value.Value;
            // Places the cursor after the last character; null text gives position 0.
            TextEditor.SetSelection(TextEditor.Text?.Length ?? 0);
        }

        void SetupText(RegistrationItemData.ValueType type)
        {
            if (editorSetupDone) return;
            // Layout
            TextEditor = new EditText(Context)
            {
                LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent),
                Gravity = GravityFlags.CenterVertical | GravityFlags.Left,
                Hint = L.T("No value"),
            };
            // String editors are multi-line and grow up to 30 lines; Email and Number editors take
            // single-line input and use this class as their editor-action listener.
            switch (type)
            {
                case RegistrationItemData.ValueType.String:
                    // Make editor resizeable
                    TextEditor.SetRawInputType(Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapSentences | Android.Text.InputTypes.TextFlagMultiLine);
                    TextEditor.SetMaxLines(30);
                    TextEditor.SetMinLines(1);
                    TextEditor.HorizontalScrollBarEnabled = false;
                    TextEditor.VerticalScrollBarEnabled = false;
                    break;
                case RegistrationItemData.ValueType.Email:
                    TextEditor.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationEmailAddress;
                    TextEditor.SetOnEditorActionListener(this);
                    break;
                case RegistrationItemData.ValueType.Number:
                    // The key listener accepts only digits, the minus sign and both separator
                    // characters. SetRawInputType then picks the numeric keyboard without
                    // replacing that listener.
                    TextEditor.KeyListener = DigitsKeyListener.GetInstance("0123456789-" + CalbedexUtil.DecimalSeparator + CalbedexUtil.InvalidDecimalSeperator);
                    TextEditor.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal);
                    TextEditor.SetOnEditorActionListener(this);
                    break;
            }
            TextEditor.SetPadding(QuickFieldHorizontalPadding, QuickFieldVerticalPadding, QuickFieldHorizontalPadding, QuickFieldVerticalPadding);
            TextEditor.SetMinHeight(QuickFieldHeight);
            TextEditor.SetTextSize(ComplexUnitType.Sp, QuickFieldTextSize);
            TextEditor.SetHintTextColor(RegistrationItemFormEntry.OutlineColor.ToAndroid());
            TextEditor.SetTextColor(RegistrationItemFormEntry.TextColor.ToAndroid());
            TextEditor.SetBackgroundResource(Resource.Drawable.registration_item_entry_quick_field_background);
            TextEditor.TextChanged += TextEditor_TextChanged;
            TextEditor.FocusChange += TextEditor_OnFocusChange;
            EditorContainer.AddView(TextEditor);
        }

        /// <summary>
        /// When focus leaves after real edits, the text is sent once more as completed and the edit
        /// flag is reset.
        /// </summary>
        void TextEditor_OnFocusChange(object sender, FocusChangeEventArgs e)
        {
            if (!e.HasFocus)
            {
                if (IsEditingText)
                {
                    // user tapped somewhere else and just stopped editing
                    TextChanged(true);
                    this.IsEditingText = false;
                }
            }
        }

        /// <summary>
        /// True once a text change has altered the length; reset after each completed commit.
        /// </summary>
        private bool IsEditingText;

        void TextEditor_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            TextChanged();
            // Stays true once set. A change sets it only when the lengths differ, so typing one
            // character (0 → 1) sets it, but swapping one character for another (1 → 1) does not.
            IsEditingText = IsEditingText ? true : e.AfterCount != e.BeforeCount;
        }

        public bool OnEditorAction(TextView v, [GeneratedEnum] Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
        {
            // Enter counts only as a key-up Enter event arriving with ImeNull, which covers
            // keyboards that send raw key events instead of Done.
            var enterKeyPressed = actionId == Android.Views.InputMethods.ImeAction.ImeNull && e != null && e.KeyCode == Keycode.Enter && e != null && e.Action == KeyEventActions.Up;
            if (actionId == Android.Views.InputMethods.ImeAction.Done || enterKeyPressed)
            {
                // A value was accepted
                Utils.HideKeyboard(TextEditor);
                TextChanged(true);
                this.IsEditingText = false;
            }
            // Returning true consumes every editor action, not only the ones that commit.
            return true;
        }

        void TextChanged(bool textIsCompleted = false)
        {
            // Every keystroke sends TextIsCompleted false; only focus loss and Done or Enter send
            // true.
            Entry.OnTextChanged(new RegistrationItemTextData{ NewTextValue = TextEditor.Text, TextIsCompleted = textIsCompleted });
        }

        void Cell_Clicked(object sender, EventArgs eventArgs)
        {
            Entry.OnClicked();
        }

        /// <summary>
        /// Detaches this view from the model's ValueChanged, plus the counter handler when a
        /// counter exists; the other handlers are on objects this view owns.
        /// </summary>
        public void DisposeFormEntryView()
        {
            Entry.ValueChanged -= Entry_ValueChanged;
            if (CounterEditor != null)
            {
                CounterEditor.ValueChanged -= CounterEditor_ValueChanged;
            }
        }

        #endregion
    }

    /// <summary>
    /// Holds the row's editor and can block touches from reaching it.
    /// </summary>
    public class EditorContainerLayout : LinearLayout
    {
        public bool CancelAllTouches { get; set; }

        protected EditorContainerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public EditorContainerLayout(Context context) : base(context)
        {
        }

        public EditorContainerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditorContainerLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public EditorContainerLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Intercepting returns true for every event, so child editors never receive touches
            // while CancelAllTouches is set, as SetEntry does for read-only entries.
            if (CancelAllTouches) return true;
            return base.OnInterceptTouchEvent(ev);
        }
    }
}
