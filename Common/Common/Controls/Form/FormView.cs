using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// A grouped list of form sections. Each visible section is a group with its title as header,
    /// each visible entry a row showing the entry's own cell.
    /// </summary>
    public class FormView : ListView
    {
        public static readonly BindableProperty HasMarginProperty =
            BindableProperty.Create(nameof(HasMargin), typeof(bool), typeof(FormView), true);

        public static readonly BindableProperty IntentProperty =
            BindableProperty.Create(nameof(Intent), typeof(TableIntent), typeof(FormView), TableIntent.Form);

        public static readonly BindableProperty HasFabProperty =
            BindableProperty.Create(nameof(HasFab), typeof(bool), typeof(FormView), false,
                propertyChanged: (b, o, n) => ((FormView)b).Footer = (bool)n ? new BoxView { HeightRequest = 80, Color = Color.Transparent } : null);

        /// <summary>
        /// Space around the sections.
        /// </summary>
        public bool HasMargin
        {
            get => (bool)GetValue(HasMarginProperty);
            set => SetValue(HasMarginProperty, value);
        }

        public TableIntent Intent
        {
            get => (TableIntent)GetValue(IntentProperty);
            set => SetValue(IntentProperty, value);
        }

        /// <summary>
        /// Leaves room below the last row for a floating button.
        /// </summary>
        public bool HasFab
        {
            get => (bool)GetValue(HasFabProperty);
            set => SetValue(HasFabProperty, value);
        }

        /// <summary>
        /// While false, entries and sections changing visibility do not rebuild the list; call
        /// NotifyItemsChanged afterwards.
        /// </summary>
        public bool IsVisibleChangedHandlerEnabled { get; set; } = true;

        List<FormSection> items;
        readonly List<FormSection> watchedSections = new List<FormSection>();
        readonly List<FormEntry> watchedEntries = new List<FormEntry>();

        public FormView() : base(ListViewCachingStrategy.RetainElement)
        {
            IsGroupingEnabled = true;
            HasUnevenRows = true;
            ItemTemplate = new EntryTemplateSelector();
            GroupHeaderTemplate = new DataTemplate(CreateGroupHeaderCell);
            ItemSelected += (s, e) =>
            {
                // Rows act on tap; they stay unselected.
                if (e.SelectedItem != null)
                    SelectedItem = null;
            };
        }

        public List<FormSection> Items
        {
            get => items;
            set
            {
                items = value;
                NotifyItemsChanged();
            }
        }

        /// <summary>
        /// Every entry of every section, shown or not.
        /// </summary>
        public IEnumerable<FormEntry> AllEntries =>
            (items ?? new List<FormSection>()).SelectMany(s => s.Children ?? new List<FormEntry>()).ToList();

        /// <summary>
        /// Rebuilds the rows from Items, taking in added, removed and shown or hidden entries.
        /// </summary>
        public void NotifyItemsChanged()
        {
            Watch();

            var groups = new List<Group>();
            foreach (var section in items ?? new List<FormSection>())
            {
                if (section == null || !section.Visible)
                    continue;
                groups.Add(new Group(section, (section.Children ?? new List<FormEntry>()).Where(e => e != null && e.Visible)));
            }
            ItemsSource = groups;
        }

        /// <summary>
        /// Takes the entry with this UID out of its section; the rows change on NotifyItemsChanged.
        /// </summary>
        public void RemoveEntry(string uid)
        {
            foreach (var section in items ?? new List<FormSection>())
                section.Children?.RemoveAll(e => e?.UID == uid);
        }

        /// <summary>
        /// Inserts entries into the section with this UID at the index; the rows change on
        /// NotifyItemsChanged.
        /// </summary>
        public void AddEntries(string sectionUID, List<FormEntry> entries, int index)
        {
            var section = items?.FirstOrDefault(s => s.UID == sectionUID);
            if (section == null || entries == null)
                return;

            if (section.Children == null)
                section.Children = new List<FormEntry>();
            index = Math.Max(0, Math.Min(index, section.Children.Count));
            section.Children.InsertRange(index, entries);
        }

        /// <summary>
        /// Lets every shown row measure itself again.
        /// </summary>
        public void RefreshLayout()
        {
            foreach (var entry in AllEntries)
                entry.RefreshLayout();
        }

        /// <summary>
        /// Scrolls the row of the entry with this UID to the top.
        /// </summary>
        public void ScrollTo(string uid)
        {
            if (!(ItemsSource is List<Group> groups))
                return;

            foreach (var group in groups)
            {
                var entry = group.FirstOrDefault(e => e.UID == uid);
                if (entry != null)
                {
                    ScrollTo(entry, group, ScrollToPosition.Start, true);
                    return;
                }
            }
        }

        /// <summary>
        /// A row cell that brings no view of its own (its look comes from the phone) shows the
        /// entry's label and the text of its value.
        /// </summary>
        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);
            if (content is ViewCell viewCell && viewCell.View == null && viewCell.BindingContext is FormEntry)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, nameof(FormEntry.Label));
                var value = new Label { TextColor = Color.Gray };
                value.SetBinding(Label.TextProperty, "Value.Value");
                viewCell.View = new StackLayout { Padding = FormCells.RowPadding, Spacing = 2, Children = { label, value } };
            }
        }

        void Watch()
        {
            foreach (var section in watchedSections)
                section.VisibleChanged -= Part_VisibleChanged;
            foreach (var entry in watchedEntries)
                entry.VisibleChanged -= Part_VisibleChanged;
            watchedSections.Clear();
            watchedEntries.Clear();

            foreach (var section in items ?? new List<FormSection>())
            {
                if (section == null)
                    continue;
                section.VisibleChanged += Part_VisibleChanged;
                watchedSections.Add(section);
                foreach (var entry in section.Children ?? new List<FormEntry>())
                {
                    if (entry == null)
                        continue;
                    entry.VisibleChanged += Part_VisibleChanged;
                    watchedEntries.Add(entry);
                }
            }
        }

        void Part_VisibleChanged(object sender, EventArgs e)
        {
            if (!IsVisibleChangedHandlerEnabled)
                return;

            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(NotifyItemsChanged);
            else
                NotifyItemsChanged();
        }

        static object CreateGroupHeaderCell()
        {
            var label = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray,
                Margin = new Thickness(15, 12, 15, 4)
            };
            label.SetBinding(Label.TextProperty, nameof(Group.Title));
            label.SetBinding(IsVisibleProperty, nameof(Group.HasTitle));
            return new ViewCell { View = label };
        }

        /// <summary>
        /// The shown entries of one section.
        /// </summary>
        class Group : List<FormEntry>
        {
            public FormSection Section { get; }
            public string Title => Section.Title;
            public bool HasTitle => !string.IsNullOrWhiteSpace(Section.Title);

            public Group(FormSection section, IEnumerable<FormEntry> entries) : base(entries)
            {
                Section = section;
            }
        }

        /// <summary>
        /// Each row shows the cell its entry builds.
        /// </summary>
        class EntryTemplateSelector : DataTemplateSelector
        {
            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                var entry = (FormEntry)item;
                return new DataTemplate(entry.GetOrCreateCell);
            }
        }
    }
}
