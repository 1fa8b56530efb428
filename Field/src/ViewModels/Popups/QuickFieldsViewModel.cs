/*
 * Builds the grouped suggestion list for a quick-field popup. Typed text is matched against
 * personal quick fields (cache entries with a site user ID) and work-package quick fields (entries
 * whose discipline or contract matches the responsible's role), and the matches are laid out in up
 * to three groups. Every change to Title reruns ApplyFilter, which builds new group objects and
 * replaces Groups. AddQuickField and RemoveQuickField change both the shared project cache and the
 * local personal list, then queue a QuickFieldAction in the outbox and fire it.
 */
using Field.Service;
using Common.Caching.Synchronization;
using Common.ViewModels;
using Field.Caching;
using Field.Caching.Synchronization;
using Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Field.ViewModels.Popups
{
	public class QuickFieldsViewModel : ViewModelBase
	{
		private List<QuickFieldItem> personalQuickFields;
		private List<QuickFieldItem> workPackageQuickFields;
		/// <summary>
		/// One instance is kept across filter passes. ApplyFilter rewrites its Title in place,
		/// which is why QuickFieldItem.Title raises change notification.
		/// </summary>
		private QuickFieldItem enteredQuickField = new QuickFieldItem { Type = QuickFieldItem.QuickFieldItemType.UseThis, Icon = Device.RuntimePlatform == "iOS" ? "CheckmarkSquare.png" : "Checkmark.png", TintColor = CalbedexUtil.CalbedexGreenColor };
		private QuickFieldItem saveQuickField = new QuickFieldItem { Type = QuickFieldItem.QuickFieldItemType.Save, Icon = "Add.png", TintColor = Color.Gray };
		private QuickFieldItemGroup addQuickFieldsGroup = new QuickFieldItemGroup { Name = null };
		private QuickFieldItemGroup personalQuickFieldsGroup = new QuickFieldItemGroup { Name = L.T("Personal (pl)", "Personal") };
		private QuickFieldItemGroup workPackageQuickFieldsGroup = new QuickFieldItemGroup { Name = L.T("Work package", null) };

		public ICommand ClearCommand { get; set; }

		/// <summary>
		/// Exact, case-sensitive comparison of trimmed titles. For example, a stored " Door "
		/// matches typed "Door", so the Save entry is not offered for it.
		/// </summary>
		bool HasCurrentTitleAsQuickField
			=> this.personalQuickFields?.Any(x => x.Title?.Trim() == this.TrimmedTitle) == true ||
				this.workPackageQuickFields?.Any(x => x.Title?.Trim() == this.TrimmedTitle) == true;

		string _Title;
		public string Title
		{
			get { return this._Title; }
			set
			{
				this._Title = value;
				OnPropertyChanged("Title");
				// This also runs from the constructor before the lists are loaded. The null checks
				// in ApplyFilter cover that first pass, which yields only the Use/Save group.
				ApplyFilter();
				// The clear button appears only on Android and only when there is non-blank text.
				IsClearButtonVisible = Device.RuntimePlatform == "Android" && !string.IsNullOrWhiteSpace(this.Title);
			}
		}

		ObservableCollection<QuickFieldItemGroup> _Groups = new ObservableCollection<QuickFieldItemGroup>();
		public ObservableCollection<QuickFieldItemGroup> Groups
		{
			get { return this._Groups; }
			set
			{
				this._Groups = value;
				OnPropertyChanged("Groups");
			}
		}

		bool _IsClearButtonVisible;
		public bool IsClearButtonVisible
		{
			get { return this._IsClearButtonVisible; }
			set
			{
				this._IsClearButtonVisible = value;
				OnPropertyChanged("IsClearButtonVisible");
			}
		}

		public APP_Subordinate Responsible { get; set; }

		public Color EntryBackgroundColor => Device.RuntimePlatform == "iOS" ? Color.FromHex("#c9c9ce") : Color.White;

		public string TrimmedTitle => this.Title?.Trim();

		public QuickFieldsViewModel(APP_Subordinate responsible, string title)
		{
			this.Responsible = responsible;
			this.Title = title;

			this.ClearCommand = new ClickCommand(() => this.Title = string.Empty);

			// Personal entries are built through the ViewQuickField constructor, so they carry the
			// server ID and show the more button.
			this.personalQuickFields = ProjectCache.Instance.TaskConfiguration.QuickFields?.Where(x => x.SiteUserID > 0).Select(x => new QuickFieldItem(x) { HasMoreButton = true }).ToList() ?? new List<QuickFieldItem>();

			// Work-package entries copy only the subject. Their ID stays 0 and they have no more
			// button. An entry that has a site user ID and a matching role appears in both lists.
			this.workPackageQuickFields = ProjectCache.Instance.TaskConfiguration.QuickFields?
				.Where(x => (x.DisciplineID > 0 && x.DisciplineID == this.Responsible?.Role.DisciplineID) || (x.ContractID > 0 && x.ContractID == this.Responsible?.Role.WorkPackageID))
				.Select(x => new QuickFieldItem { Title = x.Subject, Type = QuickFieldItem.QuickFieldItemType.WorkPackage }).ToList() ?? new List<QuickFieldItem>();

			// This reruns the filter now that both lists exist.
			ApplyFilter();
		}

		void ApplyFilter()
		{
			var groups = new ObservableCollection<QuickFieldItemGroup>();

			// Groups are recreated on every pass, not cleared. RemoveQuickField depends on
			// personalQuickFieldsGroup being the same instance that is currently in Groups.
			this.personalQuickFieldsGroup = new QuickFieldItemGroup { Name = L.T("Personal (pl)", "Personal") };
            this.workPackageQuickFieldsGroup = new QuickFieldItemGroup { Name = L.T("Work package", null) };
            this.addQuickFieldsGroup = new QuickFieldItemGroup { Name = null };

			if (this.personalQuickFields != null)
			{
				// Personal matches are sorted by title. Work-package matches keep cache order.
				foreach (var item in this.personalQuickFields.OrderBy(x => x.Title).ToList())
				{
					if (CalbedexUtil.ContainsWords(this.TrimmedTitle, item.Title))
					{
						this.personalQuickFieldsGroup.Add(item);
					}
				}
			}

			if (this.workPackageQuickFields != null)
			{
				foreach (var item in this.workPackageQuickFields.ToList())
				{
					if (CalbedexUtil.ContainsWords(this.TrimmedTitle, item.Title))
					{
						this.workPackageQuickFieldsGroup.Add(item);
					}
				}
			}

			if (!string.IsNullOrWhiteSpace(this.TrimmedTitle))
			{
				this.addQuickFieldsGroup.Add(this.enteredQuickField);
			}

			// Save is offered only for non-blank text that no existing quick field already has.
			if (!this.HasCurrentTitleAsQuickField && !string.IsNullOrWhiteSpace(this.TrimmedTitle))
			{
				this.addQuickFieldsGroup.Add(this.saveQuickField);
			}

			this.enteredQuickField.Title = string.Format(L.T("Use \"{0}\"", null), this.TrimmedTitle);
			this.saveQuickField.Title = string.Format(L.T("Save \"{0}\"", null), this.TrimmedTitle);

			// Display order is add actions, then personal, then work package. Empty groups are
			// left out.
			if (this.addQuickFieldsGroup.Any())
				groups.Add(this.addQuickFieldsGroup);

			if (this.personalQuickFieldsGroup.Any())
                groups.Add(this.personalQuickFieldsGroup);

			if (this.workPackageQuickFieldsGroup.Any())
				groups.Add(this.workPackageQuickFieldsGroup);

			this.Groups = groups;
		}

		public void AddQuickField(string title)
		{
			// Blank titles are ignored, and the stored subject is trimmed.
			if (string.IsNullOrWhiteSpace(title))
				return;

			title = title.Trim();

			var apiModel = new Service.ViewQuickField
			{
				ID = 0,
				Subject = title,
				SiteUserID = ProjectCache.Instance.ProjectConfiguration.Project.SiteUserID
			};
			// Appending to the cache lets later instances of this view model load the new entry.
			ProjectCache.Instance.TaskConfiguration.QuickFields.Add(apiModel);

			var action = new QuickFieldAction(apiModel);
			Outbox<QuickFieldAction>.Instance.AddAction(action);
			Outbox<QuickFieldAction>.Instance.Fire(false);

			// The local item keeps ID 0 and is shown right away. The rebuild that follows also
			// drops Save, because the title now exists.
			var newItem = new QuickFieldItem
			{
				Title = title,
				Type = QuickFieldItem.QuickFieldItemType.Personal,
				HasMoreButton = true
			};
			this.personalQuickFields.Add(newItem);

			ApplyFilter();
		}

		/// <summary>
		/// The delete is queued as an action with the item's ID and a null subject. The cache
		/// removes every entry with that ID.
		/// </summary>
		public void RemoveQuickField(QuickFieldItem item)
		{
			var action = new QuickFieldAction(new ViewQuickField { ID = item.ID, Subject = null });
			Outbox<QuickFieldAction>.Instance.AddAction(action);
			Outbox<QuickFieldAction>.Instance.Fire(false);

			ProjectCache.Instance.TaskConfiguration.QuickFields.RemoveAll(x => x.ID == item.ID);

			this.personalQuickFieldsGroup.Remove(item);
			this.personalQuickFields.Remove(item);

			// An emptied personal group is removed from Groups directly, without a rebuild. The
			// Use/Save entries are not re-evaluated until Title changes again.
			if (!this.personalQuickFieldsGroup.Any())
			{
				this.Groups.Remove(this.personalQuickFieldsGroup);
			}
		}
	}

	/// <summary>
	/// Row model for the popup list. Only Title notifies the UI; the other properties are set once
	/// when the item is created.
	/// </summary>
	public class QuickFieldItem : ViewModelBase
	{
        public enum QuickFieldItemType
		{
			UseThis,
			Save,
			Personal,
			WorkPackage
		}

		public int ID { get; set; }

		public ImageSource Icon { get; set; }

		public Color TintColor { get; set; }

		public bool HasMoreButton { get; set; }

		string _Title;
		public string Title
		{
			get { return this._Title; }
			set
			{
				this._Title = value;
				OnPropertyChanged("Title");
			}
		}

		public QuickFieldItemType Type { get; set; }

		public QuickFieldItem() { }

		public QuickFieldItem(ViewQuickField quickField)
		{
			this.ID = quickField.ID;
			this.Title = quickField.Subject;
			this.Type = QuickFieldItemType.Personal;
		}
	}

	/// <summary>
	/// Observable collection with a header name. The add-actions group has a null Name.
	/// </summary>
	public class QuickFieldItemGroup : ObservableCollection<QuickFieldItem>
	{
		public string Name { get; set; }
	}
}
