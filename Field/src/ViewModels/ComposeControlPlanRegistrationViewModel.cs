/*
 * Backs a page for composing or editing a control plan registration by keeping a posted
 * registration object in step with the selected inspection items, the location, the comment and
 * the photos. It is built in one of two ways: from a reflected checklist ID, loading the
 * registration from the cache or the network, or from a ready post registration such as recovered
 * draft data. The item, location and photo setters write through to the registration and store
 * recovery data once IsChanged is true. Save validates the form, turns local photos into post
 * images, queues and fires an outbox action, then clears the recovery data.
 */
using Common.Caching;
using Common.Caching.Synchronization;
using Common.DependencyServices;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Models;
using Field.Service;
using Field.Utilities;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Field.ViewModels
{
	internal class ComposeControlPlanRegistrationViewModel : Common.ViewModels.ViewModelBase
	{
		public event EventHandler ItemsChanged;
		public event EventHandler RegistrationSent;

		private List<APP_ControlPlanItem> _SelectedItems = new List<APP_ControlPlanItem>();
		private bool _IsChanged;
		private DateTime composeStarted = DateTime.Now;

		public bool LocationChanged;
		public BimSelection ScreenCaptureLocation;
		private BimSelection _Location;

		private ObservableCollection<DocumentFile> _Photos;

		public List<APP_ControlPlanItem> SelectedItems
		{
			get
			{
				return _SelectedItems;
			}
			set
			{
				// A null list becomes an empty one, and the IDs are copied onto Registration, so
				// Registration must already be set before this setter runs.
				_SelectedItems = value ?? new List<APP_ControlPlanItem>();
				Registration.ItemIDs = _SelectedItems.Select(item => item.ID).ToList();
				SaveRecoveryData();
			}
		}

		public List<int> SelectedItemIDs => SelectedItems?.Select(item => item.ID).ToList() ?? new List<int>();

		public bool GotData => Registration != null;

		public bool IsChanged
		{
			get
			{
				return _IsChanged;
			}
			set
			{
				if (!IsChanged)
				{
					// If we are already changed, we will not reset back to false (anyway the checklist registration will require resetting as well)
					_IsChanged = value;
				}
			}
		}

		public FormattedString LocationTextFormatted => Location?.ToLocationTextFormatted() ?? new FormattedString();

		public BimSelection Location
		{
			get
			{
				return _Location;
			}
			set
			{
				_Location = value;
				// Registration has to exist before a location is assigned, which is why the second
				// constructor sets Registration before Location.
				Registration.Location = Location == null ? null : LocationUtilities.ToPostLocation(Location);
				ScreenCaptureLocation = Location?.Clone();
				OnPropertyChanged(nameof(LocationTextFormatted));
				SaveRecoveryData();
			}
		}

		public PostActionEnum LocationAction
		{
			set
			{
				Registration.LocationAction = value;
			}
		}

		/// <summary>
		/// When no location is chosen, a selection built from the project settings is returned
		/// instead of null.
		/// </summary>
		public BimSelection LocationClone => Location?.Clone() ?? BimSelection.From(ProjectCache.Instance.Settings);

		public ObservableCollection<DocumentFile> Photos
		{
			get
			{
				// A missing collection yields a fresh empty one on each read, so anything added to
				// that copy is not kept.
				return _Photos ?? new ObservableCollection<DocumentFile>();
			}
			set
			{
				// A change is flagged only when an earlier collection existed and the counts
				// differ. Replacing 2 photos with 3 marks the model changed, replacing 2 with 2
				// others does not, and the first assignment never does.
				if (_Photos != null && _Photos?.Count != value?.Count)
				{
					IsChanged = true;
				}
				_Photos = value;
				OnPropertyChanged(nameof(Photos));
				SaveRecoveryData(savePhotos: true);
			}
		}

		public string Comment
		{
			get
			{
				return Registration?.Comment ?? "";
			}
			set
			{
				// The comparison runs before the value is stored. When Registration is null,
				// IsChanged can still become true even though the value is dropped.
				if (!CalbedexUtil.IsEqual(value, Comment))
				{
					IsChanged = true;
				}
				if (Registration != null)
				{
					Registration.Comment = value;
				}

				OnPropertyChanged(nameof(Comment));
			}
		}

		public string TypeName { get; private set; }
		public int ControlPlanID { get; private set; }
		public ControlPlanTypeEnum PlanType { get; private set; }

		public int? PlannedID { get; set; }
		public bool IsPlanned => PlannedID != null;

		private APP_PostControlPlanRegistration Registration
		{
			get => _Registration;
			set
			{
				_Registration = value;

				// Each ID is resolved through the configuration lookup's fourth tuple element, and
				// unresolved items are dropped. Because the SelectedItems setter rewrites ItemIDs,
				// IDs [5, 9] with 9 unresolved end up as [5].
				var selectedItems = value.ItemIDs.Select(id => ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanInformationFromItem(id).Item4).Where(item => item != null);
				SelectedItems = selectedItems.ToList();
				OnPropertyChanged(nameof(Comment));
			}
		}

		private string RegistrationName;
		/// <summary>
		/// A null Registration gives false here, since a null ID does not equal 0.
		/// </summary>
		public bool IsNew => Registration?.ID == 0;

		public bool InOutbox => Outbox<ControlPlanRegistrationAction>.Instance.ContainsAction(Registration?.Guid);

		protected override void OnIsBusyChanged()
		{
			base.OnIsBusyChanged();
			// Raised so that bindings to SaveEnabled refresh whenever the busy state flips.
			OnPropertyChanged(nameof(SaveEnabled));
		}

		public bool SaveEnabled => !IsBusy && !NoData;

		private APP_PostControlPlanRegistration _Registration;

		public ComposeControlPlanRegistrationViewModel(int reflectedChecklistID, string registrationName)
		{
			PageTitle = registrationName;
			RegistrationName = registrationName;

			// Outdated cached data is removed first, so the cached read below cannot return it.
			// Refresh later skips the cache entirely.
			ControlPlanUtilities.DeleteIfOutdated(reflectedChecklistID);
			Update(reflectedChecklistID, getFromCache: true);
			RefreshCommand = new ClickCommand(
				action: () => Update(reflectedChecklistID, getFromCache: false)
			);
		}

		public ComposeControlPlanRegistrationViewModel(APP_PostControlPlanRegistration registration, bool recovered, List<DocumentFile> existingPhotos = null, BimSelection selection = null, int? plannedID = null)
		{
			// Registration is set first because the Location assignment, SetLocationAction and the
			// lines below all read it.
			Registration = registration;
			Location = selection ?? BimSelection.From(registration.Location);
			// Recovered drafts start as changed, so their edits keep being written to recovery
			// storage.
			IsChanged = recovered;

			var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(registration.ControlPlanID);
			var controlPlanType = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlanType(registration.ControlPlanID, registration.ControlPlanType);

			TypeName = controlPlanType.Name;
			ControlPlanID = controlPlan.ID;
			RegistrationName = controlPlan.ReflectedChecklistPrefix;
			PlanType = controlPlan.PlanType;
			PlannedID = plannedID;

			// Switches the shared project setting to the registration mode that matches this
			// plan's type.
			ProjectCache.Instance.Settings.RegistrationMode = ControlPlanUtilities.ControlPlanTypeToRegistrationMode(PlanType).Value;

			SetLocationAction(registration, recovered);

			// Missing reflected checklist type and template IDs are stored as 0.
			Registration.ChecklistTypeID = controlPlan.ReflectedChecklistTypeID ?? 0;
			Registration.ChecklistTemplateID = controlPlan.ReflectedChecklistTemplateID ?? 0;

			if (String.IsNullOrEmpty(Registration.Guid))
			{
				Registration.Guid = Guid.NewGuid().ToString();
			}

			PageTitle = TypeName;

			var existingDocuments = existingPhotos ?? new List<DocumentFile>();

			// Decoded registration photos are appended after the existing ones. The list itself is
			// mutated, so a caller-supplied existingPhotos list grows.
			SetPhotos(registration.Photos, existingDocuments);
		}

		private async void Update(int reflectedChecklistID, bool getFromCache)
		{
			// NoData starts as true so nothing can be saved while loading is under way.
			NoData = true;

			// UpdateNoDate is used to override IsLoading after BeginInitAsync
			// So overriding it here so that refreshing UI for  a second probably
			// because of message "data received" is shown for a second already here
			UpdateNoData(false, true);

			var cache = ProjectCache.Instance.GetControlPlanRegistrationCache();
			APP_ControlPlanRegistration registration = null;
			bool fail = false;
			if (getFromCache)
			{
				registration = cache.Get(reflectedChecklistID);
			}
			// The network is tried only after a cache miss, or on every refresh. When there is no
			// connection or the load throws, the attempt counts as a failure instead of
			// propagating.
			if (registration == null)
			{
				try
				{
					if (DependencyServiceFactory.AppUtils.IsInternetAvailable())
					{
						registration = await cache.LoadAsync(reflectedChecklistID);
					}
					else
					{
						fail = true;
					}
				}
				catch (Exception)
				{
					fail = true;
				}
			}

			NoData = registration == null;
			UpdateNoData(fail, false);

			if (registration != null)
			{
				Setup(registration);
				ItemsChanged?.Invoke(this, EventArgs.Empty);
			}
			// The backing field is written directly because the IsChanged setter never goes back
			// to false. This clears any flag raised by the Photos assignment during Setup.
			_IsChanged = false;
		}

		private void Setup(APP_ControlPlanRegistration registration)
		{
			// Registration is assigned before Location because the Location setter writes into it.
			Registration = registration.PostData;
			Location = BimSelection.From(registration.Location);
			TypeName = registration.TypeName;
			ControlPlanID = registration.ControlPlanID;
			// A loaded registration already holds its location on the server, so by default no
			// location change is posted.
			Registration.LocationAction = PostActionEnum.None;
			var controlPlan = ProjectCache.Instance.ControlPlanConfiguration.GetControlPlan(registration.ControlPlanID);
			PlanType = controlPlan.PlanType;
			if (String.IsNullOrEmpty(Registration.Guid))
			{
				Registration.Guid = Guid.NewGuid().ToString();
			}

			List<DocumentFile> photoFiles = new List<DocumentFile>();
			foreach (var photo in registration.Photos)
			{
				// Server photos become document files pointing at their HTTPS-converted URLs. Save
				// later skips these as remote files.
				photoFiles.Add(
					new DocumentFile
					{
						Guid = photo.Guid,
						OriginalPath = Common.Utilities.Utilities.HTTPSify(photo.Url),
						ThumbnailPath = Common.Utilities.Utilities.HTTPSify(photo.Thumbnail)
					}
				);
			}
			Photos = new ObservableCollection<DocumentFile>(photoFiles);
		}

		public async Task<bool> Save()
		{
			// Logged before validation, so abandoned attempts are tracked too. The elapsed seconds
			// are rounded, for example 95.6 becomes 96.
			Analytics.TrackEvent("Registration", "Send", "ControlPlanRegistration", Convert.ToInt32((DateTime.Now - composeStarted).TotalSeconds));

			if (!SaveEnabled)
			{
				return false;
			}
			if (!await ValidateForm())
			{
				return false;
			}

			// Only local, non-remote photos are uploaded, because remote ones already exist on the
			// server.
			Registration.Photos = Photos
				.Where(photo => photo != null && !photo.IsRemoteFile)
				.Select(document => document.ToPostImage())
				.ToList();

			var action = new ControlPlanRegistrationAction(Registration, ControlPlanID, PlannedID, ProjectCache.Instance.ProjectID)
			{
				Name = RegistrationName
			};

			ProjectCache.Instance.Settings.UpdateControlPlanRegistrationSettings(SelectedItemIDs, PlanType);

			// Any queued action with the same object GUID is removed first, so saving again
			// replaces the pending upload instead of duplicating it.
			Outbox<ControlPlanRegistrationAction>.Instance.DeleteAction(action.ObjectGuid);
			Outbox<ControlPlanRegistrationAction>.Instance.AddAction(action);
			Outbox<ControlPlanRegistrationAction>.Instance.Fire(failOnTimeout: false);

			// The cached copy of an existing registration is dropped so that the next open reloads
			// the updated version.
			if (Registration.ID > 0)
			{
				// Updating active registration so need to delete the cached notice.
				ProjectCache.Instance.GetControlPlanRegistrationCache().Delete(Registration.ID);
			}

			RegistrationSent?.Invoke(this, EventArgs.Empty);
			ControlPlanDataRecovery.Clear();
			return true;
		}

		private void SetPhotos(List<PostImage> registrationPhotos, List<DocumentFile> photos)
		{
			foreach (var photo in registrationPhotos ?? new List<PostImage>())
			{
				if (photo.Data != null)
				{
					var photoFile = DependencyService.Get<IPhotoUtil>().CreatePhotoFile(photo.Data, FileType.ControlPlanRegistrationJpg) as DocumentFile;
					// Metadata is copied except for the AppDocumentFileGuid key.
					photoFile.Metadata = photo.Metadata?.Where(x => x.Key != "AppDocumentFileGuid").Select(m => new KeyValuePair<string, string>(m.Key, m.Value)).ToList();
					photoFile.IsDeletable = true;
					photoFile.IsEditable = true;
					photos.Add(photoFile);
				}
			}
			Photos = new ObservableCollection<DocumentFile>(photos);
		}

		private void SetLocationAction(APP_PostControlPlanRegistration registration, bool recovered)
		{
			// Recovered registrations keep the location action they were saved with. A new
			// registration posts Delete when it has no location and Save when it has one.
			if (!recovered)
			{
				if (IsNew)
				{
					Registration.LocationAction = registration.Location == null ? PostActionEnum.Delete : PostActionEnum.Save;
				}
				else // Updating
				{
					Registration.LocationAction = PostActionEnum.None;
				}
			}
		}

		private async Task<bool> ValidateForm()
		{
			// The 3D image check runs only when the location was changed or the registration is
			// new.
			if (LocationChanged || IsNew)
			{
				if (LocationUtilities.IsMissing3DLocationImage(Registration?.Location))
				{
					await Navigation.DisplayAlert("Error in selected 3D location".T(), "Please choose the 3D location again.".T(), "OK".T());
					CalbedexUtil.ReportError("Missing 3D image in ComposeControlPlanRegistrationViewModel");
					return false;

				}
			}

			if (String.IsNullOrWhiteSpace(Comment) && Photos.Count == 0)
			{
				await Navigation.DisplayAlert("Photo or comment is required".T(), "You must add either a photo or a comment.".T(), "OK".T());
				return false;
			}
			if (SelectedItemIDs.Count == 0)
			{
				await Navigation.DisplayAlert("No inspection points".T(), "You must add at least one inspection point.".T(), "OK".T());
				return false;
			}
			// The prompt appears only for new registrations that are not already queued in
			// projects that may contain buildings. Validation fails when the user picks Cancel.
			if (Location == null && !InOutbox && IsNew && BimUtilities.ProjectPotentiallyContainsBuildings() && !await Navigation.DisplayAlert("No location".T(), "Are you sure you want to save the registration without location?".T(), "Save without location".T(), "Cancel".T()))
			{
				return false;
			}
			return true;
		}

		public void OnDocumentAttachmentDeleted(DocumentFile document)
		{
			// Deleting an attachment only flags the change. The photo collection is updated
			// elsewhere.
			IsChanged = true;
		}

		public void SaveRecoveryData(bool savePhotos = false)
		{
			// Nothing is stored until an edit has marked the model changed. Photos are included
			// only when savePhotos is true.
			if (IsChanged)
			{
				ControlPlanDataRecovery.Save(Registration, Photos, savePhotos);
			}
		}
	}
}
