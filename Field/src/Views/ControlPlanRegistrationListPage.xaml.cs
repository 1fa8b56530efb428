/*
 * Lists the registrations of one control plan item and routes taps, toolbar commands and filter
 * changes to other pages. The view model is built from the constructor arguments and loaded on a
 * background task. The toolbar then gets its commands, and the add and offline-download commands
 * appear only when the view model allows creating registrations. Each path that opens an editor
 * first passes the edit-permission check. Registrations that are sent return through
 * GoToDrawingAfterRegistration, and the filter and download popups detach their own handlers when
 * they close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Common.Controls;
using Common.Models;
using Common.Utilities;
using Common.Extensions;
using Common.Caching.Synchronization;
using Field.Caching;
using Field.Caching.Synchronization;
using Field.Service;
using Field.Services;
using Field.Models;
using Field.Utilities;
using Field.Views.Popups;
using Field.ViewModels;
using Common.Views;
using Common.ViewModels;
using Common;

namespace Field.Views
{
	public partial class ControlPlanRegistrationListPage : ExtendedContentPage
	{
		public ControlPlanRegistrationListViewModel ViewModel;
		private bool ZoneIsLocked { get { return !string.IsNullOrWhiteSpace( ViewModel.ZoneName ); } }
		private bool justCreated = true;

		public ControlPlanRegistrationListPage( int controlPlanItemID, string zoneName = null, int? filterLockedBuildingBaseID = null, string elementUniqueID = null, string roomExternalID = null, bool showPlannedRegistrations = false )
		{
			ViewModel = new ControlPlanRegistrationListViewModel( controlPlanItemID, zoneName, filterLockedBuildingBaseID, elementUniqueID, roomExternalID, showPlannedRegistrations );
			BindingContext = ViewModel;
			// The first load runs off the UI thread before InitializeComponent, and ReportError is
			// attached only for a faulted task, so a load failure is reported rather than lost.
			Task.Run( () => { ViewModel.Update( true, false ); } ).ContinueWith( CalbedexUtil.ReportError, TaskContinuationOptions.OnlyOnFaulted );
			InitializeComponent();
			SetupToolbarItems();
		}

		private void SetupToolbarItems()
		{
			var showOnDrawingItem = new ExtendedToolbarItem { Text = L.T( "Show on drawing" ), Order = ToolbarItemOrder.Secondary, Command = new ClickCommand( ShowOnDrawing_OnClicked ) };
			var filterItem = new ExtendedToolbarItem { Text = L.T( "Filter (verb)", key: "Filter" ), Order = ToolbarItemOrder.Secondary, Command = new ClickCommand( Filter_OnClicked ) };
			var toolbarItems = new List<ExtendedToolbarItem>
			{
				filterItem,
				showOnDrawingItem,
			};
         
			// Filter and show-on-drawing are always present; add and prepare-for-offline are
			// appended after them only for users who may create registrations.
			if ( ViewModel.CanCreateRegistrations )
			{
				var addItem = new ExtendedToolbarItem {  IconImageSource = "Plus.png", Order = ToolbarItemOrder.Primary, Command = new ClickCommand( Compose_OnClicked ) };
				var downloadItem = new ExtendedToolbarItem { Text = L.T( "Prepare for offline" ), Order = ToolbarItemOrder.Secondary, Command = new ClickCommand( Download_OnClicked ) };
				toolbarItems.Add( addItem );
				toolbarItems.Add( downloadItem );
			}
			SetToolbarItems( toolbarItems );
		}

		private async void Compose_OnClicked()
		{
			Analytics.TrackEvent( "Registration", "New", nameof( ControlPlanRegistrationListPage ) );
			// Repeats the permission test, since the command can still run even though the toolbar
			// was built with the same condition.
			if ( !ViewModel.CanCreateRegistrations )
				return;
			var postRegistration = ControlPlanUtilities.GetNewControlPlanRegistration( ViewModel.Item.ID );
			var (canEditControlPlanRegistrations, title, message) = ControlPlanUtilities.CanEditControlPlanRegistration( new List<int> { ViewModel.Item.ID } );
			if ( !canEditControlPlanRegistrations )
			{
				await DisplayAlert(title, message, L.T("OK"));
			}
			else
			{
				// The sent callback lets a finished registration lead straight to a drawing.
				await Navigation.PushModalAsyncFixed( new ExtendedNavigationPage( new ComposeControlPlanRegistrationPage( postRegistration ) { RegistrationSentCallback = GoToDrawingAfterRegistration } ) );
			}
		}

		private async void Filter_OnClicked()
		{
			// A clone is edited so that cancelling the popup leaves the current filter unchanged;
			// a null filter is passed as null. ZoneIsLocked is true whenever the view model has a
			// non-blank zone name.
			var popup = new ControlPlanRegistrationFilterMainPage((ControlPlanRegistrationFilter)ViewModel.Filter?.Clone(), ZoneIsLocked) ;
			popup.FilterSelected += ControlPlanRegistrationFilterMainPage_OnFilterSelected;
			popup.Popped += ControlPlanRegistrationFilterMainPage_OnPopped;
			await Navigation.PushModalAsyncFixed( new ExtendedNavigationPage( popup ) );
		}

		private void ControlPlanRegistrationFilterMainPage_OnPopped(object sender, EventArgs e)
		{
			var page = (ControlPlanRegistrationFilterMainPage)sender;
			// Both handlers are removed when the popup closes, so the closed page keeps no
			// references back to this page.
			page.FilterSelected -= ControlPlanRegistrationFilterMainPage_OnFilterSelected;
			page.Popped -= ControlPlanRegistrationFilterMainPage_OnPopped;
		}

		private void ControlPlanRegistrationFilterMainPage_OnFilterSelected( object sender, ControlPlanRegistrationFilter filter )
		{
			// The chosen filter replaces the view model's filter only here, after the user
			// confirms in the popup.
			ViewModel.Filter = filter;
			Navigation.PopModalAsyncFixed();
		}

		private async void Download_OnClicked()
		{
			Analytics.TrackEvent("Registration", "Download", nameof(ControlPlanRegistrationListPage));
			var popup = new ActivityPopupPage(ViewModel.GetOfflineDownloadViewModel(), true);
			popup.Closed += OfflineDownloadClosed;
			await Navigation.PushPopupAsyncFixed(popup);
		}

		private void OfflineDownloadClosed(object sender, Common.ViewModels.ActivityPopupViewModelBase.ClosedEvent args)
		{
			// Closed may be raised off the UI thread, so unsubscribing and popping all popups are
			// marshalled to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
			   (sender as ActivityPopupPage).Closed -= OfflineDownloadClosed;
				Navigation.PopAllPopupAsyncFixed(true);
			});
		}

		private void ShowOnDrawing_OnClicked()
		{
			Analytics.TrackEvent( "Registration", "Show on drawing", nameof( ControlPlanRegistrationListPage ) );
			// The selection sent to the drawing chooser comes from the view model's current
			// filter, and GetCount is passed so the chooser can ask for counts.
			var bimSelection = ViewModel.ControlPlanRegistrationFilter.GetSelection();
			DrawingUtilities.ShowDrawingSelection( GotDrawing, Navigation, bimSelection, ViewModel.GetCount );
		}

		private void GotDrawing( BimSelection selection )
		{
			Navigation.PopModalAsyncFixed();
			// Works on a copy so that stripping location filtering for the drawing does not change
			// the filter this list uses; the stripped copy is stored in the project settings.
			var filter = (ControlPlanRegistrationFilter)ViewModel.ControlPlanRegistrationFilter.Clone();
			filter.RemoveLocationFiltering();
			ProjectCache.Instance.Settings.SetControlPlanRegistrationFilter( filter );
			var drawingPage = new DrawingPage( filter, selection, true, true, true );
			Navigation.PushAsyncFixed( drawingPage );
		}

		private void SearchTextChanged(object sender, TextChangedEventArgs args)
		{
			ViewModel.PerformSearch( args.NewTextValue );
		}

		private void SearchButtonPressed(object sender, EventArgs e)
		{
			( sender as SearchBar )?.Unfocus();
		}

		private async void OnItemSelected( object sender, SelectedItemChangedEventArgs e )
		{
			// Reads the list's SelectedItem rather than the event args. Outbox entries are pending
			// local registrations and are found by their Guid.
			if ( ChecklistView.SelectedItem is OutboxControlPlanRegistrationCompactItem outboxItem )
			{
				if ( !await CanEdit( outboxItem.ControlPlanItemIDs ) )
					return;
				var action = Outbox<ControlPlanRegistrationAction>.Instance.GetAction( outboxItem.Guid );
				await OpenRegistration( action );
			}
			else if ( ChecklistView.SelectedItem is ChecklistCompactItem item )
			{
				if ( ViewModel.CanCreateRegistrations )
				{
					if ( !await CanEdit( item.ControlPlanItemIDs ) )
						return;
					// A pending outbox action stored under the checklist ID is reopened first;
					// only when none exists is a new registration composed.
					var action = Outbox<ControlPlanRegistrationAction>.Instance.GetAction( item.ID );
					if ( !await OpenRegistration( action ) )
					{
						ExtendedNavigationPage postPage = null;
						// Planned items start a new registration at the item's location, using its
						// first control plan item ID, and lock the location. Other statuses open
						// the compose page with the checklist ID and title.
						if ( item.Status == ChecklistStatusEnum.Planned )
						{
							var (postRegistration, bimSelection) =
								ControlPlanUtilities.CreateNewPlannedControlPlanRegistration(
									item.ControlPlanItemIDs.FirstOrDefault(), item.Location );
							if ( postRegistration != null )
							{
								postPage = new ExtendedNavigationPage(
									new ComposeControlPlanRegistrationPage( postRegistration, false,
										item.ID, bimSelection ) { ReadOnlyLocation = true } );
							}
						}
						else
						{
							postPage = new ExtendedNavigationPage( new ComposeControlPlanRegistrationPage( item.ID, item.Title ) );
						}
						await Navigation.PushModalAsyncFixed( postPage );
					}
				}
				else
				{
					// Users who cannot create registrations get a read-only PDF, fetched from the
					// print service on a background task when the viewer asks for it.
					var pdfViewer = PDFViewerPage.GetPage( () =>
						Task.Run( async () =>
						{
							var printService = await WS.GetPrintService();
							return ( await printService.PrintChecklistAsync( item.ID, new ChecklistExportSettings() ) ).Value;
						} ), item.Title, true );
					await Navigation.PushModalAsyncFixed( new ExtendedNavigationPage( pdfViewer ) );
				}
			}
		}

		private async Task<bool> CanEdit(List<int> controlPlanItemIDs)
		{
			var (canEditControlPlanRegistrations, title, message) = ControlPlanUtilities.CanEditControlPlanRegistration( controlPlanItemIDs );
			if ( !canEditControlPlanRegistrations )
			{
				// Clearing the selection before the alert means the same row can be tapped again
				// afterwards.
				ChecklistView.SelectedItem = null;
				await DisplayAlert( title, message, L.T("OK"));
				return false;
			}
			return true;
		}

		private async Task<bool> OpenRegistration( ControlPlanRegistrationAction action )
		{
			// Returns false when there is no action or it has no data, which tells the caller to
			// compose a new registration.
			if ( action?.Data != null )
			{
				var page = new ComposeControlPlanRegistrationPage( action.Data, false, action.PlannedID ) { RegistrationSentCallback = GoToDrawingAfterRegistration };
				await Navigation.PushModalAsyncFixed( new ExtendedNavigationPage( page ) );
				return true;
			}
			return false;
		}

		private void GoToDrawingAfterRegistration( RegistrationSentResult result )
		{
			// Navigates only when the utility returns a drawing page for the sent result.
			var drawingPage = RegistrationUtilities.GetDrawingAfterRegistrationSent( result );
			if ( drawingPage != null )
			{
				Navigation.PushAsyncFixed( drawingPage );
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			justCreated = false;
			// Clearing the selection when the page comes back lets the same item be selected
			// again, because selecting an item that is already selected raises no change.
			ChecklistView.SelectedItem = null;
		}

		public override string ToString()
		{
			// Adds the checklist type ID, type name and subject to the base text.
			return $"{base.ToString()} TypeID={ViewModel.ReflectedChecklistTypeID} TypeName={ViewModel.TypeName} Subject={ViewModel.Subject}";
		}

		public override void DisposePage()
		{
			StatusBar?.Dispose();
		}

		private void Info_OnTapped(object sender, EventArgs e)
		{
			var popup = new ControlPlanItemDetails(ViewModel.Item.ID);
			Navigation.PushPopupAsyncFixed( popup );
		}
	}
}
