using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Common.Extensions;
using Xamarin.Forms;

namespace Common.Controls.Form
{
    /// <summary>
    /// One row of a FormView. The row's cell comes from GetCell; the FormView asks for it once and
    /// keeps it while the entry lives.
    /// </summary>
    public abstract class FormEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when Visible changes, so the FormView can add or drop the row.
        /// </summary>
        public event EventHandler VisibleChanged;

        public string UID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Free slot for the caller's own data.
        /// </summary>
        public object DataObject { get; set; }

        string label;
        public string Label
        {
            get => label;
            set => SetField(ref label, value);
        }

        bool visible = true;
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                OnPropertyChanged();
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool isReadOnly;
        public bool IsReadOnly
        {
            get => isReadOnly;
            set => SetField(ref isReadOnly, value);
        }

        bool isRequired;
        public bool IsRequired
        {
            get => isRequired;
            set => SetField(ref isRequired, value);
        }

        AccessoryType cellAccessory = AccessoryType.Disclosure;
        public AccessoryType CellAccessory
        {
            get => cellAccessory;
            set => SetField(ref cellAccessory, value);
        }

        /// <summary>
        /// The cell the FormView shows for this entry, once created.
        /// </summary>
        public Cell CreatedCell { get; private set; }

        public abstract Cell GetCell();

        /// <summary>
        /// The FormView's way to the cell: built on first use, then reused.
        /// </summary>
        public Cell GetOrCreateCell()
        {
            if (CreatedCell == null)
                CreatedCell = GetCell();
            return CreatedCell;
        }

        /// <summary>
        /// Lets an ExtendedViewCell show this entry's accessory, now and after later changes.
        /// </summary>
        protected void SetAccessoryType(Cell cell)
        {
            if (!(cell is ExtendedViewCell extendedCell))
                return;

            extendedCell.Accessory = CellAccessory;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(CellAccessory))
                    extendedCell.Accessory = CellAccessory;
            };
        }

        /// <summary>
        /// Asks the row to measure itself again, e.g. after its content grew.
        /// </summary>
        public void RefreshLayout()
        {
            CreatedCell?.ForceUpdateSize();
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
