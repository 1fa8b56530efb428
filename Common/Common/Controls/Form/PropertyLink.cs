using System;
using System.ComponentModel;
using System.Reflection;

namespace Common.Controls.Form
{
    /// <summary>
    /// Reads and writes one named property of a view model and reports its changes, so form
    /// entries and sections can follow the view model by property name.
    /// </summary>
    public class PropertyLink
    {
        readonly object Source;
        readonly PropertyInfo Property;
        readonly Action Changed;

        public PropertyLink(object source, string propertyName, Action changed)
        {
            Source = source;
            Changed = changed;
            Property = source?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (Property == null)
                return;

            if (source is INotifyPropertyChanged notifier)
                notifier.PropertyChanged += Source_PropertyChanged;
        }

        /// <summary>
        /// Null or blank names and names the source does not have give no link.
        /// </summary>
        public static PropertyLink Create(object source, string propertyName, Action changed)
        {
            if (source == null || string.IsNullOrWhiteSpace(propertyName))
                return null;

            var link = new PropertyLink(source, propertyName, changed);
            return link.Property == null ? null : link;
        }

        public object GetValue()
        {
            return Property.GetValue(Source);
        }

        public T GetValue<T>()
        {
            return ConvertTo<T>(GetValue());
        }

        /// <summary>
        /// Writes the value when the property has a setter and the value converts to its type.
        /// </summary>
        public void SetValue(object value)
        {
            if (!Property.CanWrite || Property.GetSetMethod(true) == null)
                return;

            var target = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
            object converted = value;
            if (value != null && !Property.PropertyType.IsInstanceOfType(value))
            {
                try
                {
                    converted = target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target);
                }
                catch (Exception)
                {
                    return;
                }
            }
            else if (value == null && Property.PropertyType.IsValueType && Nullable.GetUnderlyingType(Property.PropertyType) == null)
            {
                return;
            }

            if (Equals(Property.GetValue(Source), converted))
                return;

            Property.SetValue(Source, converted);
        }

        public static T ConvertTo<T>(object value)
        {
            if (value is T t)
                return t;
            if (value == null)
                return default(T);
            if (typeof(T) == typeof(string))
                return (T)(object)value.ToString();

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                return (T)Convert.ChangeType(value, target);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty name means every property may have changed.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == Property.Name)
                Changed?.Invoke();
        }
    }
}
