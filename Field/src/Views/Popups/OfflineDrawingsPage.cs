/*
 * Lets the user pick drawings for offline use, and choose whether to include offline 3D. Building
 * data from the view model is split into a Buildings section and an Areas section by construction
 * type. Each item gets a toggle and an icon, and changes go to the view model. An empty Buildings
 * or Areas section is left out, but the bound Offline 3D section is always last. When the page
 * disappears, BuildingsSelected carries the selected buildings and the 3D flag back to the opener.
 */
using System.Collections.Generic;
using System.Linq;

using Common.Controls.Form;
using Common.Utilities;
using Common.Views;

using Field.Models;
using Field.ViewModels.Popups;

namespace Field.Views.Popups
{
    class OfflineDrawingsPage : TablePage
    {
        OfflineDrawingsViewModel ViewModel;

        public event System.EventHandler<DrawingResult> BuildingsSelected;

        public OfflineDrawingsPage(List<BuildingData> selectedBuildings, bool offline3D)
        {
            ViewModel = new OfflineDrawingsViewModel(selectedBuildings, offline3D);
            BindingContext = ViewModel;
        }

        protected override List<FormSection> GetListItems()
        {
            var sections = new List<FormSection>();

            var buildings = new FormSection(){ Title = L.T("Buildings") };
            var areas = new FormSection(){ Title = L.T("Areas") };
            // A null list from the view model is treated as empty, so no sections are filled and
            // only the 3D section remains.
            foreach (var bd in ViewModel.GetBuildings() ?? new List<BuildingData>())
            {
                var entry = new BoolFormEntry()
                {
                    Label = bd.Building.Name,
                    Value = ViewModel.ItemIsSelected(bd),
                    DataObject = bd,
                    Image = bd.Building.IsConstructionTypeBuilding() ? "BuildingSelected.png" : "RoadsSelected.png",
                };

                entry.ValueChanged += BoolFormEntry_ValueChanged;

                if (bd.Building.IsConstructionTypeBuilding())
                {
                    buildings.Children.Add(entry);
                }
                else
                {
                    areas.Children.Add(entry);
                }
            }

            // This section and its toggle are bound by property name to the view model's
            // Show3DSection and Offline3DSelected, so the 3D choice is stored there directly and
            // not through BoolFormEntry_ValueChanged.
            var offline3DSection = new FormSection(ViewModel, "Show3DSection")
            {
                Children = new List<FormEntry>
                {
                    new BoolFormEntry(ViewModel, "Offline3DSelected")
                    {
                        Label = L.T("Offline 3D")
                    }
                }
            };

            // With no construction-type buildings, the Buildings title is not shown; the same
            // holds for Areas below.
            if (buildings.Children.Any())
                sections.Add(buildings);

            if (areas.Children.Any())
                sections.Add(areas);

            sections.Add(offline3DSection);

            return sections;
        }

        void BoolFormEntry_ValueChanged(object sender, bool boolValue)
        {
            // Only per-building entries use this handler, and each stores its BuildingData as
            // DataObject.
            var bd = (BuildingData)((FormEntry)sender).DataObject;

            ViewModel.Update(bd, boolValue);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The view model's list is passed as is; the main page copies it with ToList when it
            // stores the result.
            BuildingsSelected?.Invoke(this, new DrawingResult()
            {
                Buildings = ViewModel.SelectedBuildings,
                Offline3D = ViewModel.Offline3DSelected
            });
        }
    }

    /// <summary>
    /// Carries the chosen buildings and the offline 3D choice back to the main offline page.
    /// </summary>
    public class DrawingResult
    {
        public List<BuildingData> Buildings;
        public bool Offline3D;
    }
}
