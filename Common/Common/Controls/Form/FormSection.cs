using System;
using System.Collections.Generic;
using Common.ViewModels;

namespace Common.Controls.Form
{
    /// <summary>
    /// A titled group of form entries.
    /// </summary>
    public class FormSection
    {
        /// <summary>
        /// Raised when Visible changes, so the FormView can add or drop the section.
        /// </summary>
        public event EventHandler VisibleChanged;

        readonly PropertyLink VisibleLink;

        public string UID { get; } = Guid.NewGuid().ToString();

        public string Title { get; set; }

        public List<FormEntry> Children { get; set; } = new List<FormEntry>();

        bool visible = true;
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FormSection()
        {
        }

        /// <summary>
        /// The section is shown while the named bool property of the view model is true.
        /// </summary>
        public FormSection(BindableViewModel bindingContext, string visiblePropertyName)
        {
            VisibleLink = PropertyLink.Create(bindingContext, visiblePropertyName, () => Visible = VisibleLink.GetValue<bool>());
            if (VisibleLink != null)
                visible = VisibleLink.GetValue<bool>();
        }
    }
}
