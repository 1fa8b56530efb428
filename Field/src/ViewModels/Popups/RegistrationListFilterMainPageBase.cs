namespace Field.ViewModels.Popups
{
    using Common;
    using Common.Controls;
    using Common.Controls.Form;
    using Common.Controls.Form.Entries;
    using Common.Extensions;
    using Common.Utilities;
    using Common.ViewModels;
    using Common.Views;
    using Common.Views.Popups;

    using BIMProxy;

    using Field.Caching;
    using Field.Models;
    using Field.Service;
    using Field.Utilities;

    using Xamarin.Forms;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    #region Class RegistrationListFilterMainPageBase
    /// <summary>
    /// Registration list filter main page base
    /// </summary>
    /// <typeparam name="T">Type of filter data</typeparam>
    public abstract class RegistrationListFilterMainPageBase<T> : TablePage where T : RegistrationFilterBase
    {
        /// <summary>
        /// Clear all filters
        /// </summary>
        protected abstract void Clear();

        /// <summary>
        /// View model
        /// </summary>
        public RegistrationListFilterMainViewModelBase<T> ViewModel { get; }

        /// <summary>
        /// Create a new <see cref="RegistrationListFilterMainPageBase{T}"/>
        /// </summary>
        /// <param name="viewModel">View model</param>
        public RegistrationListFilterMainPageBase(RegistrationListFilterMainViewModelBase<T> viewModel)
        {
            // The page binds straight to the view model, so the NavigateFormEntry rows resolve
            // their text and visibility property names against it.
            this.ViewModel = viewModel;
            this.BindingContext = viewModel;
            NavigationPage.SetBackButtonTitle(this, L.T("Back"));
            this.AddOKCancelButtons();
        }

        /// <summary>
        /// Create a new <see cref="FormSection"/> for location filters
        /// </summary>
        /// <returns>Location filter form section</returns>
        protected FormSection GetLocationFilterSection()
        {
            // Each row takes a value property and a visibility property by name; the Show*
            // properties on the view model decide which location rows appear.
            return new FormSection()
            {
                Title = L.T("Location"),
                Children = new List<FormEntry>
                {
                    new NavigateFormEntry(this.ViewModel, nameof(RegistrationListFilterMainViewModelBase<T>.BuildingName), nameof(RegistrationListFilterMainViewModelBase<T>.ShowBuilding))
                    {
                        // The label depends on the project's construction type, so an unsupported
                        // type throws here while the section is built.
                        Label = this.GetLocationBuildingOrAreaLabel(),
                        Clicked = this.SelectBuilding
                    },

                    new NavigateFormEntry(this.ViewModel, nameof(RegistrationListFilterMainViewModelBase<T>.LevelName), nameof(RegistrationListFilterMainViewModelBase<T>.ShowLevel))
                    {
                        Label = L.T("Level"),
                        Clicked = this.SelectLevel
                    },

                    new NavigateMultiLineFormEntry(this.ViewModel, nameof(RegistrationListFilterMainViewModelBase<T>.ZoneNames), nameof(RegistrationListFilterMainViewModelBase<T>.ShowZone))
                    {
                        Label = L.T("Zone"),
                        Clicked = this.SelectZone
                    }
                }
            };
        }

        /// <summary>
        /// Get a label for the location filter for buildings or area (dependent on the project construction type)
        /// </summary>
        /// <returns>Location filter label for buildings or area</returns>
        private string GetLocationBuildingOrAreaLabel()
        {
            // Any construction type other than the three listed throws, and the list view model
            // uses the same switch for its "all" entry.
            switch (ProjectCache.Instance.Bim.ConstructionType)
            {
                case ProjectConstructionType.OnlyBuildings:
                    return L.T("Building");
                case ProjectConstructionType.OnlyInfrastructure:
                    return L.T("Area");
                case ProjectConstructionType.Both:
                    return L.T("Building/Area");
                default:
                    throw new ArgumentOutOfRangeException($"'{ProjectCache.Instance.Bim.ConstructionType}' is not supported as {nameof(ProjectCache.Instance.Bim.ConstructionType)}");
            }
        }

        /// <summary>
        /// Get a new <see cref="FormSection"/> for the clear button
        /// </summary>
        /// <returns>Clear button form section</returns>
        public FormSection GetClearSection()
        {
            return new FormSection()
            {
                Children = new List<FormEntry>
                {
                    new ButtonFormEntry
                    {
                        Value = L.T("Reset filter"),
                        TextColor = Color.Red,
                        Clicked = this.Clear
                    }
                }
            };
        }

        /// <summary>
        /// Show the select location page
        /// </summary>
        private void SelectBuilding()
        {
            // The first item is always the "all" entry with null Data, so choosing it clears the
            // building filter.
            List<ListItem> items = this.ViewModel.GetBuildingListItems();
            SelectItemPage page = new SelectItemPage(L.T("Select location"), items);
            // Both handlers are removed again in SelectBuildingPopped, so the pushed page holds no
            // reference back to this page once it closes.
            page.Popped += this.SelectBuildingPopped;
            page.ItemSelected += this.BuildingSelected;
            this.Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Building has been selected
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void BuildingSelected(object sender, ListItem e)
        {
            // Data is null for the "all" entry, so the cast leaves Building null, and setting
            // Building also resets Level in the view model.
            this.Navigation.PopAsyncFixed();
            this.ViewModel.Building = e.Data as ViewBuilding;
        }

        /// <summary>
        /// Select location page has been popped
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void SelectBuildingPopped(object sender, EventArgs e)
        {
            // Popped is raised by the SelectItemPage pushed in SelectBuilding, so the sender is
            // always that type.
            SelectItemPage page = (SelectItemPage)sender;
            page.Popped -= this.SelectBuildingPopped;
            page.ItemSelected -= this.BuildingSelected;
        }

        /// <summary>
        /// Select level clicked
        /// </summary>
        private void SelectLevel()
        {
            // This can set Building itself when the project has exactly one building, so the level
            // list gets that building's levels.
            List<ListItem> items = this.ViewModel.GetLevelListItems();
            SelectItemPage page = new SelectItemPage(L.T("Select level"), items);
            page.Popped += this.SelectLevelPopped;
            page.ItemSelected += this.LevelSelected;
            this.Navigation.PushAsyncFixed(page);
        }

        /// <summary>
        /// Level has been selected
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void LevelSelected(object sender, ListItem e)
        {
            this.Navigation.PopAsyncFixed();
            this.ViewModel.Level = e.Data as ViewLevel;
            // Choosing "All levels" in a single-building project also clears the building that
            // GetLevelListItems filled in automatically.
            if (e.Data is null)
            {
                if (ProjectCache.Instance.Bim.Buildings?.Count == 1)
                {
                    // Setting Building to null also sets Level to null and raises the visibility
                    // changes.
                    this.ViewModel.Building = null;
                }
            }
        }

        /// <summary>
        /// Select level page has been popped
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void SelectLevelPopped(object sender, EventArgs e)
        {
            // Removing the handlers here keeps a later pop of the same page from calling
            // LevelSelected again.
            SelectItemPage page = (SelectItemPage)sender;
            page.Popped -= this.SelectLevelPopped;
            page.ItemSelected -= this.LevelSelected;
        }

        /// <summary>
        /// Select zone clicked
        /// </summary>
        private void SelectZone()
        {
            // The current zone names are passed in so the popup can mark them as already selected.
            SelectItemPopupPage page = ZoneUtilities.GetSelectZonePage(this.ViewModel.Zones);
            page.Popped += this.SelectZonePopped;
            page.ItemsSelected += this.ZonesSelected;
            // Zones are chosen in a popup, so it is closed with PopPopupAsyncFixed rather than a
            // page pop.
            this.Navigation.PushPopupAsyncFixed(page);
        }

        /// <summary>
        /// Zones has been selected
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="zones">The selected zones</param>
        private void ZonesSelected(object sender, List<ListItem> zones)
        {
            // The popup is closed before the filter is updated.
            this.Navigation.PopPopupAsyncFixed();
            // A null list gives null Zones, which is how "no zone filter" is stored; otherwise
            // each item's MatchName is kept.
            this.ViewModel.Zones = zones?.Select(z => z.MatchName).ToList();
        }

        /// <summary>
        /// Select zone popup has been popped
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        private void SelectZonePopped(object sender, EventArgs e)
        {
            // The zone popup is a SelectItemPopupPage, unlike the building and level pages, so the
            // cast uses that type.
            SelectItemPopupPage page = (SelectItemPopupPage)sender;
            page.Popped -= this.SelectZonePopped;
            page.ItemsSelected -= this.ZonesSelected;
        }
    }
    #endregion
}
