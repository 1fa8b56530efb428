/*
 * Holds named groups of items for a bindable list. Each group is an observable collection with a
 * name and subtitle, and each item raises PropertyChanged when its donut percentage, donut
 * visibility, enabled, checked or navigate value is set. Name, Data and DisabledMessageFunc raise
 * no notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Common.Annotations;
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace Field.Controls {
    public class ControlPlanGroup : ObservableCollection<ControlPlanItem> {

        /// <summary>
        /// Fills the group with the given items; later adds or removes raise collection-change
        /// events.
        /// </summary>
        public ControlPlanGroup(IEnumerable<ControlPlanItem> controlPlanItems) : base(controlPlanItems) {
        }

        public string Name { get; set; }

        public string Subtitle { get; set; }
    }

    public class ControlPlanItem : INotifyPropertyChanged {
        public string Name { get; set; }
        public double DonutPercentage {
            get { return _DonutPercentage; }
            // Notifies on every set, even when the value is unchanged.
            set { _DonutPercentage = value; OnPropertyChanged(nameof(DonutPercentage)); }
        }
        public bool ShowDonut {
            get { return _ShowDonut; }
            set { _ShowDonut = value; OnPropertyChanged(nameof(ShowDonut)); }
        }
        public bool IsEnabled {
            get { return _IsEnabled; }
            set { _IsEnabled = value; OnPropertyChanged(nameof(IsEnabled)); }
        }
        public bool Checked {
            get { return _Checked; }
            set { _Checked = value; OnPropertyChanged(nameof(Checked)); }
        }
        public bool Navigate {
            get { return _Navigate; }
            set { _Navigate = value; OnPropertyChanged(nameof(Navigate)); }
        }

        /// <summary>
        /// A null result from the function means no string pair is supplied.
        /// </summary>
        public Func<(string, string)?> DisabledMessageFunc;
        public object Data { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // Raising is skipped when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double _DonutPercentage;
        private bool _ShowDonut;
        /// <summary>
        /// Items start enabled, while the other flags start false and the percentage starts at
        /// zero.
        /// </summary>
        private bool _IsEnabled = true;
        private bool _Checked;
        private bool _Navigate;
    }
}
