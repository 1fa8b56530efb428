/*
 * Holds what one registration item row displays: indicator flags, a text or date value, an
 * optional red/green counter, the value's type and any list options for a segmented control.
 */
using Common.Controls;
using Common.Models;
using Xamarin.Forms;
using Field.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Field.Controls.Form
{
    public class RegistrationItemData
    {
        public RedGreenCounterValue CounterValue;

        public bool HasComment { get; set; }
        public bool HasTask { get; set; }
        public bool HasPhoto { get; set; }
        public bool HasDocumentAttachment { get; set; }
        public bool HasHelpTextOrDocument { get; set; }
        public string Value { get; set; }
        public DateTime? DateValue { get; set; }

        public ValueType Type { get; set; }

        public bool ShowSegmentedControl
        {
            get
            {
                // Both a null and an empty option list give false.
                return ListOptions?.Any() == true;
            }
        }

        public bool CanNavigate { get; set; }

        public List<SegmentedControlOption> ListOptions = new List<SegmentedControlOption>();

        public enum ValueType
        {
            Undefined, Text, List, RGY, Integer, Float, Date, DateTime, Counter
        }

        /// <summary>
        /// Compares only flags, values and counter counts; Type, CanNavigate, HasHelpTextOrDocument
        /// and ListOptions are ignored, so items differing only in those count as the same.
        /// </summary>
        public bool HasSameValues(RegistrationItemData other)
        {
            if (other == null)
            {
                // A null other item never has the same values.
                return false;
            }

            // Two null counters match; a null counter never matches a non-null one whose counts
            // hold values.
            return HasComment == other.HasComment
                    && HasTask == other.HasTask
                    && HasPhoto == other.HasPhoto
                    && HasDocumentAttachment == other.HasDocumentAttachment
                    && Value == other.Value
                    && DateValue == other.DateValue
                    && CounterValue?.RedCountValue == other.CounterValue?.RedCountValue
                    && CounterValue?.GreenCountValue == other.CounterValue?.GreenCountValue;
        }
    }
}
