/*
 * Holds the building selection for the offline-drawings popup and reports whether any selected
 * building has 3D content. Update adds a building to the list or removes it by BaseID,
 * ItemIsSelected tests membership by BaseID, and Show3DSection checks the selected buildings for
 * Contains3D. The constructor and Update raise a change notification for Show3DSection after
 * setting the list, so a bound view re-reads it. GetBuildings and GetDisciplines read the project
 * cache, not the selection.
 */
using Field.Caching;
using Field.Models;
using System.Collections.Generic;
using System.Linq;
using Common.ViewModels;

namespace Field.ViewModels.Popups
{
    class OfflineDrawingsViewModel : ViewModelBase
    {
        public bool Show3DSection
        {
            get
            {
                // A null or empty selection yields false, so the 3D section stays hidden until at
                // least one building is chosen.
                if (SelectedBuildings?.Any() == true)
                {
                    return SelectedBuildings.Any(b => b.Building.Contains3D);
                }

                return false;
            }
        }

        private bool _Offline3DSelected = false;
        public bool Offline3DSelected
        {
            get { return _Offline3DSelected; }
            set
            {
                _Offline3DSelected = value;
                OnPropertyChanged(nameof(Offline3DSelected));
            }
        }

        public List<BuildingData> SelectedBuildings { get; private set; }

        public OfflineDrawingsViewModel(List<BuildingData> selectedBuildings, bool offline3D)
        {
            PageTitle = Common.Utilities.L.T("Drawings");
            this.SelectedBuildings = selectedBuildings;
            Offline3DSelected = offline3D;
            // Show3DSection has no setter, so its notification is raised here and after each
            // Update.
            OnPropertyChanged(nameof(OfflineDrawingsViewModel.Show3DSection));
        }

        public void Update(BuildingData building, bool add)
        {
            if (this.SelectedBuildings == null)
            {
                this.SelectedBuildings = new List<BuildingData>();
            }

            if (add)
            {
                // Add does not check for an existing entry with the same BaseID, so adding the
                // same building twice leaves two entries.
                this.SelectedBuildings.Add(building);
            }
            else
            {
                // Matches on BaseID rather than on the instance, so a different BuildingData
                // object for the same building still removes it, along with any duplicates.
                this.SelectedBuildings.RemoveAll(b => b.Building.BaseID == building.Building.BaseID);
            }

            OnPropertyChanged(nameof(OfflineDrawingsViewModel.Show3DSection));
        }

        public bool ItemIsSelected(BuildingData b)
        {
            // A null selection counts as not selected.
            var match = this.SelectedBuildings?.FirstOrDefault(x => x.Building.BaseID == b.Building.BaseID);
            return match != null;
        }

        public List<BuildingData> GetBuildings()
        {
            var buildings = ProjectCache.Instance.Bim.Buildings;
            if (buildings == null)
            {
                // A null cache list is returned as null, not as an empty list.
                return null;
            }

            return buildings.ToList();
        }

        public List<string> GetDisciplines()
        {
            var items = new List<string>();
            foreach (var building in ProjectCache.Instance.Bim.Buildings)
            {
                var discs = building.GetDrawings();
                foreach (var disc in discs)
                {
                    var disciplineToDisplay = disc.Discipline;
                    if (string.IsNullOrEmpty(disciplineToDisplay) == false)
                    {
                        // Keeps first-seen order and drops empty and repeated names; disciplines
                        // "A", "B", "A", "" across two buildings give ["A", "B"].
                        if (items.Contains(disciplineToDisplay) == false)
                        {
                            items.Add(disciplineToDisplay);
                        }
                    }
                }
            }

            return items;
        }
    }
}
