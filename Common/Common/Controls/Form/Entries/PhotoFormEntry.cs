/*
 * Builds a form row whose cell lists the attached files as tappable labels, with buttons below for
 * adding more. GetCell's local update redraws the list on every PropertyChanged of the entry and
 * on every change of the collection in Value, and it moves its subscription when Value is
 * replaced. AddPhoto and AddDocument first pass CheckCanAdd, then get files from an action sheet,
 * a platform picker or the caller's callback, and each path ends in Add. Add and OnFileTapped
 * never change the collection in place; they assign a new one to Value, so the view model gets the
 * write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Common.ViewModels;
using Xamarin.Forms;

namespace Common.Controls.Form.Entries
{
    /// <summary>
    /// A row listing the photos and files attached to a registration, with buttons to add more.
    /// "Add photo" offers the photo library and the caller's additional choices; the secondary
    /// button picks a document. Files are added by assigning a new collection to Value, so a bound
    /// view model sees the change.
    /// </summary>
    public class PhotoFormEntry : FormEntry<ObservableCollection<DocumentFile>>
    {
        /// <summary>
        /// Runs for a chosen additional choice, with this entry, the choice, a callback taking
        /// files to be edited before they are attached, and one taking files to attach as they are.
        /// </summary>
        public Action<PhotoFormEntry, ActionSheetItem, Action<List<DocumentFile>>, Action<List<DocumentFile>>> AdditionalChoiceClicked;

        /// <summary>
        /// Runs when an attached file is tapped; without it a tap offers to remove the file.
        /// </summary>
        public Action<PhotoFormEntry, DocumentFile> PhotoClicked;

        /// <summary>
        /// Runs after the user removed a file.
        /// </summary>
        public Action<DocumentFile> ItemDeleted;

        /// <summary>
        /// Asked before adding; false stops the adding and shows the message.
        /// </summary>
        public Func<(bool, string)> CanAddPhoto;

        /// <summary>
        /// Text and icon of the second add button (e.g. "Attach file"); no text, no button.
        /// </summary>
        public string SecondaryLabel { get; set; }
        public ImageSource SecondaryIcon { get; set; }

        /// <summary>
        /// Used only by ShowAlert; when null, alerts go to the application's main page.
        /// </summary>
        readonly Page ParentPage;
        readonly ActionSheetItem[] AdditionalChoices;

        public PhotoFormEntry()
        {
            // An empty array, not null, so AddPhoto's AddRange works for entries built without
            // choices.
            AdditionalChoices = new ActionSheetItem[0];
        }

        public PhotoFormEntry(Page parentPage, BindableViewModel bindingContext, string propertyName, ActionSheetItem[] additionalChoices)
            : this(parentPage, bindingContext, propertyName, "", null, additionalChoices)
        {
        }

        public PhotoFormEntry(Page parentPage, BindableViewModel bindingContext, string propertyName, string visiblePropertyName, string requiredPropertyName, ActionSheetItem[] additionalChoices)
            : base(bindingContext, propertyName, visiblePropertyName, requiredPropertyName)
        {
            ParentPage = parentPage;
            AdditionalChoices = additionalChoices ?? new ActionSheetItem[0];
        }

        public override Cell GetCell()
        {
            var title = FormCells.CreateTitleLabel(this);
            // An entry without a Label gets the translated "Photos" title; CreateTitleLabel sets
            // the text again from Label when Label or IsRequired changes.
            title.Text = title.Text ?? L.T("Photos");
            var files = new StackLayout { Spacing = 2 };
            var addButton = new Button { Text = L.T("Add photo"), ImageSource = "Camera.png", HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent, Command = new Command(AddPhoto) };
            var secondaryButton = new Button { HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.Transparent, Command = new Command(AddDocument) };

            // Holds the collection whose CollectionChanged is subscribed, so the handler can be
            // taken off the old collection when Value is given a new one.
            ObservableCollection<DocumentFile> watched = null;
            void update()
            {
                // Files the view model adds to or removes from the collection itself show too.
                if (watched != Value)
                {
                    if (watched != null)
                        watched.CollectionChanged -= collectionChanged;
                    watched = Value;
                    if (watched != null)
                        watched.CollectionChanged += collectionChanged;
                }

                // The labels are rebuilt from scratch on each update; a null Value shows no files.
                files.Children.Clear();
                foreach (var file in Value ?? new ObservableCollection<DocumentFile>())
                {
                    var tapped = file;
                    var label = new Label { Text = GetName(file), LineBreakMode = LineBreakMode.MiddleTruncation };
                    label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnFileTapped(tapped)) });
                    files.Children.Add(label);
                }
                // SecondaryLabel and SecondaryIcon raise no change event, so changes to them show
                // only at the next update.
                addButton.IsVisible = !IsReadOnly;
                secondaryButton.Text = SecondaryLabel;
                secondaryButton.ImageSource = SecondaryIcon;
                secondaryButton.IsVisible = !IsReadOnly && !string.IsNullOrEmpty(SecondaryLabel);
            }
            void collectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => update();
            // This first call fills the cell before it is shown; later calls come from any
            // property change of the entry.
            update();
            PropertyChanged += (s, e) => update();

            var cell = new ExtendedViewCell
            {
                View = new StackLayout
                {
                    Padding = FormCells.RowPadding,
                    Spacing = 4,
                    Children = { title, files, new StackLayout { Orientation = StackOrientation.Horizontal, Children = { addButton, secondaryButton } } }
                }
            };
            return cell;
        }

        static string GetName(DocumentFile file)
        {
            if (!string.IsNullOrWhiteSpace(file.Caption))
                return file.Caption;
            // The order is Caption, then the original path, then a photo's edited path. Text after
            // '?' is cut off, so "dir/a.jpg?v=2" shows as "a.jpg".
            var path = file.OriginalPath ?? (file as PhotoFile)?.EditedImagePath;
            return string.IsNullOrWhiteSpace(path) ? L.T("Photo") : Path.GetFileName(path.Split('?')[0]);
        }

        bool CheckCanAdd()
        {
            // A read-only entry refuses without a message.
            if (IsReadOnly)
                return false;
            if (CanAddPhoto == null)
                return true;

            var (canAdd, message) = CanAddPhoto();
            // A refusal with a blank message stays silent.
            if (!canAdd && !string.IsNullOrWhiteSpace(message))
                ShowAlert(message);
            return canAdd;
        }

        async void AddPhoto()
        {
            if (!CheckCanAdd())
                return;

            var library = new ActionSheetItem(L.T("Photo library"), "Photos.png");
            var choices = new List<ActionSheetItem> { library };
            choices.AddRange(AdditionalChoices);

            // A null choice means the sheet was dismissed.
            var choice = await ActionSheet.Show(choices);
            if (choice == null)
                return;

            // This is a reference comparison; the library item is created anew on each call, so it
            // cannot clash with a caller's choice.
            if (choice == library)
            {
                // Picked photos are cast to DocumentFile; a null result reaches Add as null and is
                // ignored there.
                DependencyServiceFactory.PhotoUtil?.ShowPhotoPicker(photos => Add(photos?.Cast<DocumentFile>().ToList()));
            }
            else if (choice.RequiresInternet && DependencyServiceFactory.AppUtils?.IsInternetAvailable() == false)
            {
                ShowAlert(L.T("Please check your internet connection."));
            }
            else
            {
                // Add is passed for both callbacks, so files meant for editing are attached
                // unedited here.
                AdditionalChoiceClicked?.Invoke(this, choice, Add, Add);
            }
        }

        void AddDocument()
        {
            if (!CheckCanAdd())
                return;

            DependencyServiceFactory.Document?.ShowDocumentPicker(path =>
            {
                if (string.IsNullOrWhiteSpace(path))
                    return;
                // A picked document shows its file name and can be removed again.
                Add(new List<DocumentFile>
                {
                    new DocumentFile { OriginalPath = path, Caption = Path.GetFileName(path), IsDeletable = true }
                });
            });
        }

        void Add(List<DocumentFile> files)
        {
            // A null or empty list does nothing; null items in a list are filtered out below.
            if (files == null || !files.Any())
                return;

            void add()
            {
                // The files are copied into a new collection so the Value setter runs. That writes
                // the change to the view model and raises PropertyChanged, which redraws the list.
                var all = (Value ?? new ObservableCollection<DocumentFile>()).ToList();
                all.AddRange(files.Where(f => f != null));
                Value = new ObservableCollection<DocumentFile>(all);
            }

            // Picker callbacks may arrive off the main thread, and Value drives the UI, so the
            // change is moved to the main thread.
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(add);
            else
                add();
        }

        async void OnFileTapped(DocumentFile file)
        {
            // A PhotoClicked handler replaces the delete menu entirely, even for read-only
            // entries.
            if (PhotoClicked != null)
            {
                PhotoClicked(this, file);
                return;
            }

            if (IsReadOnly || !file.IsDeletable)
                return;

            var remove = new ActionSheetItem(L.T("Delete"), "Trash.png");
            // The file's name is the sheet's title; any answer but Delete leaves the file
            // attached.
            if (await ActionSheet.Show(new List<ActionSheetItem> { remove }, GetName(file)) != remove)
                return;

            // Removal is by reference, so every occurrence of this object goes.
            Value = new ObservableCollection<DocumentFile>((Value ?? new ObservableCollection<DocumentFile>()).Where(f => f != file));
            ItemDeleted?.Invoke(file);
        }

        void ShowAlert(string message)
        {
            var page = ParentPage ?? Application.Current?.MainPage;
            page?.DisplayAlert(null, message, L.T("OK"));
        }
    }
}
