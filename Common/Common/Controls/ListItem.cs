using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Common.Controls
{
    /// <summary>
    /// A row of a list to pick from: a name with details under it, an optional image, and a
    /// checkmark when Checked. Data carries the object the row stands for; ID and MatchName
    /// identify it. Changes are notified, so a shown row follows them.
    /// </summary>
    public class ListItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        int _ID;
        string _Name;
        string _Detail;
        string _VerticalDetail;
        string _Image;
        Color _ImageTintColor = Color.Default;
        string _AccessoryImage;
        bool _ShowAccessory;
        bool _ShowMoreButton;
        bool _Checked;
        bool _Navigate;
        FontAttributes _FontAttribute = FontAttributes.None;

        public int ID
        {
            get => _ID;
            set => SetField(ref _ID, value);
        }

        public string Name
        {
            get => _Name;
            set => SetField(ref _Name, value);
        }

        /// <summary>
        /// A short text beside the name, e.g. a count.
        /// </summary>
        public string Detail
        {
            get => _Detail;
            set => SetField(ref _Detail, value);
        }

        /// <summary>
        /// Text shown under the name, possibly over several lines.
        /// </summary>
        public string VerticalDetail
        {
            get => _VerticalDetail;
            set => SetField(ref _VerticalDetail, value);
        }

        /// <summary>
        /// More text a search looks in, beside the name and details; not shown.
        /// </summary>
        public string SearchString { get; set; }

        /// <summary>
        /// A key the caller picks to tell rows apart (a list value's key, a language ID, ...).
        /// </summary>
        public string MatchName { get; set; }

        public object Data { get; set; }

        public string Image
        {
            get => _Image;
            set => SetField(ref _Image, value);
        }

        public Color ImageTintColor
        {
            get => _ImageTintColor;
            set => SetField(ref _ImageTintColor, value);
        }

        public string AccessoryImage
        {
            get => _AccessoryImage;
            set => SetField(ref _AccessoryImage, value);
        }

        public bool ShowAccessory
        {
            get => _ShowAccessory;
            set => SetField(ref _ShowAccessory, value);
        }

        public bool Checked
        {
            get => _Checked;
            set => SetField(ref _Checked, value);
        }

        /// <summary>
        /// The row leads to another page (shown with a disclosure arrow).
        /// </summary>
        public bool Navigate
        {
            get => _Navigate;
            set => SetField(ref _Navigate, value);
        }

        /// <summary>
        /// Bold for an unread row, None otherwise.
        /// </summary>
        public FontAttributes FontAttribute
        {
            get => _FontAttribute;
            set => SetField(ref _FontAttribute, value);
        }

        /// <summary>
        /// The row shows a more button that calls MoreButtonClicked with the row.
        /// </summary>
        public bool ShowMoreButton
        {
            get => _ShowMoreButton;
            set => SetField(ref _ShowMoreButton, value);
        }

        public Action<ListItem> MoreButtonClicked { get; set; }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
