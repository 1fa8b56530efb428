/*
 * Form entry behind a registration item row: it holds a RegistrationItemData value, builds a
 * RegistrationItemCell, and routes taps, list-button presses and text edits to callbacks its owner
 * sets. Text edits for Integer and Float items are parsed, reverted to the stored value when
 * unusable, written back into Value, and then passed on through TextValueChanged with an
 * invariant-culture form of the number.
 */
using Common.Controls;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Field.Controls.Form
{
    public class RegistrationItemFormEntry : Common.Controls.Form.FormEntry<RegistrationItemData>
    {
        public Action<SegmentedControlOption> SegmentedControlValueChanged;
        public Action<RedGreenCounterValue> RedGreenCounterValueChanged;
        public Action<DateTime?> DateChanged;
        public Func<DateTime?> GetMinimumDate;
        public Func<DateTime?> GetMaximumDate;

        /// <summary>
        /// Styling constants that are the same for every registration item row.
        /// </summary>
        public static Color OutlineColor
        {
            get
            {
                return Color.DarkGray;
            }
        }

        public static Color TextColor
        {
            get
            {
                return Color.Gray;
            }
        }

        public static double MinHeight
        {
            get
            {
                return 40;
            }
        }

        public bool IsImageRequired;

        /// <summary>
        /// These callbacks can be set from outside but only this class reads and invokes them.
        /// </summary>
        public Action Clicked { private get; set; }

        public Action InfoClicked { private get; set; }

        public Action ListButtonClicked { private get; set; }

        public Action<RegistrationItemTextData> TextValueChanged { private get; set; }

        public RegistrationItemFormEntry()
        {
            CellAccessory = AccessoryType.None;
        }

        public override Cell GetCell()
        {
            return new RegistrationItemCell(this);
        }

        /// <summary>
        /// Navigation takes priority: a navigable item never opens its info, even with help text or
        /// a document, and an item with neither does nothing on tap.
        /// </summary>
        public void OnClicked()
        {
            if (Value.CanNavigate)
            {
                Clicked?.Invoke();
            }
            else if (Value.HasHelpTextOrDocument)
            {
                InfoClicked?.Invoke();
            }
        }

        public void OnListButtonClicked()
        {
            ListButtonClicked?.Invoke();
        }

        public void UpdateDisplayValue(string displayValue)
        {
            // The text is changed inside the existing data object rather than by assigning Value,
            // and ForceUpdateDisplay is then called to refresh the display.
            Value.Value = displayValue;
            ForceUpdateDisplay();
        }

        public void OnTextChanged(RegistrationItemTextData e)
        {
            // oldValue starts as the typed text and ends as the text kept in Value.Value; newValue
            // is what listeners receive.
            var oldValue = e.NewTextValue;
            // While typing is still in progress, text equal to the stored value, with null counted
            // as empty, is ignored; a completed edit always goes through.
            if (e.TextIsCompleted == false)
            {
                if (string.Equals(oldValue ?? string.Empty, Value.Value ?? string.Empty))
                {
                    return;
                }
            }
            var isInvalid = false;
            var newValue = oldValue;

            if (Value.Type == RegistrationItemData.ValueType.Integer)
            {
                // Non-blank text that does not parse keeps the stored value; otherwise the parsed
                // integer's text replaces it, and blank text becomes empty.
                var integer = CalbedexUtil.ParseInteger(oldValue);
                if (!string.IsNullOrWhiteSpace(oldValue) && !integer.HasValue)
                {
                    oldValue = Value.Value;
                }
                else
                {
                    oldValue = integer?.ToString() ?? string.Empty;
                }
                // Any difference between the typed and kept text marks the entry invalid, unless
                // CalbedexUtil.IsMinusCharacter accepts the typed text.
                if (e.NewTextValue != oldValue && !CalbedexUtil.IsMinusCharacter(e.NewTextValue))
                {
                    isInvalid = true;
                }

                // Reparsed from the kept text and formatted with the invariant culture; null when
                // the kept text holds no integer.
                var intValue = CalbedexUtil.ParseInteger(oldValue);
                newValue = intValue?.ToString(CultureInfo.InvariantCulture);
            }
            else if (Value.Type == RegistrationItemData.ValueType.Float)
            {
                var newDoubleValue = CalbedexUtil.ParseDouble(oldValue);
                // Blank text, or a number strictly between int.MinValue and int.MaxValue as
                // floats, is accepted and reformatted in the current culture; for example, a
                // parsed 5000000000 exceeds the bound, so the stored text is kept.
                if (string.IsNullOrWhiteSpace(oldValue) ||
                    (newDoubleValue.HasValue && newDoubleValue < (float)int.MaxValue && newDoubleValue > (float)int.MinValue))
                {
                    oldValue = newDoubleValue?.ToString() ?? string.Empty;
                }
                else
                {
                    oldValue = Value.Value;
                }

                // As for integers, a difference marks the entry invalid unless
                // CalbedexUtil.IsMinusOrDecimalSeparator accepts the typed text.
                if (e.NewTextValue != oldValue &&
                    !CalbedexUtil.IsMinusOrDecimalSeparator(e.NewTextValue))
                {
                    isInvalid = true;
                }

                // The number sent on is formatted with the invariant culture, so its decimal
                // separator does not depend on the device's locale.
                var doubleValue = CalbedexUtil.ParseDouble(oldValue);
                newValue = doubleValue?.ToString(CultureInfo.InvariantCulture);
            }

            // For types other than Integer and Float, the typed text is stored unchanged.
            Value.Value = oldValue;
            // Only runs when the kept text differs from what the user typed.
            if (isInvalid)
            {
                // invalidate formEntry
                Value = Value;
            }
            // Listeners get the invariant-culture number for Integer and Float items and the typed
            // text for all other types, together with the completion flag.
            TextValueChanged?.Invoke(new RegistrationItemTextData
            {
                NewTextValue = newValue,
                TextIsCompleted = e.TextIsCompleted
            });
        }
    }
}
