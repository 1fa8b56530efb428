using System;
using Common.ViewModels;

namespace Common.Controls.Form
{
    /// <summary>
    /// An entry holding a value of type T. Built with a view model and property names, the value,
    /// visibility and required flag follow those view model properties, and a value set on the
    /// entry is written back to the view model.
    /// </summary>
    public abstract class FormEntry<T> : FormEntry
    {
        /// <summary>
        /// Raised on every set of Value, also when the value is the same, so "Value = Value"
        /// makes the row redraw.
        /// </summary>
        public event EventHandler<T> ValueChanged;

        readonly PropertyLink ValueLink;
        readonly PropertyLink VisibleLink;
        readonly PropertyLink RequiredLink;

        protected FormEntry()
        {
        }

        protected FormEntry(BindableViewModel bindingContext, string propertyName, string visiblePropertyName = "", string requiredPropertyName = null)
        {
            ValueLink = PropertyLink.Create(bindingContext, propertyName, () => SetValueFromSource(ValueLink.GetValue<T>()));
            VisibleLink = PropertyLink.Create(bindingContext, visiblePropertyName, () => Visible = VisibleLink.GetValue<bool>());
            RequiredLink = PropertyLink.Create(bindingContext, requiredPropertyName, () => IsRequired = RequiredLink.GetValue<bool>());

            if (ValueLink != null)
                value = ValueLink.GetValue<T>();
            if (VisibleLink != null)
                Visible = VisibleLink.GetValue<bool>();
            if (RequiredLink != null)
                IsRequired = RequiredLink.GetValue<bool>();
        }

        T value;
        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                ValueLink?.SetValue(value);
                OnPropertyChanged();
                ValueChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Redraws the row from the current value, e.g. after the value object was changed in
        /// place.
        /// </summary>
        public void ForceUpdateDisplay()
        {
            OnPropertyChanged(nameof(Value));
            ValueChanged?.Invoke(this, value);
        }

        void SetValueFromSource(T newValue)
        {
            // The view model echoes the entry's own writes; only real changes are passed on.
            if (Equals(value, newValue))
                return;
            value = newValue;
            OnPropertyChanged(nameof(Value));
            ValueChanged?.Invoke(this, newValue);
        }
    }
}
