/*
 * View model for a checklist filter popup. It hands the filter and the zone-lock flag to the
 * shared base and exposes the filter. Clear nulls the zone, building and level selections.
 */
using Common;
using Common.Utilities;
using Field.Models;
using Field.Service;
using Field.Services;

namespace Field.ViewModels.Popups
{
    internal class ChecklistFilterMainViewModel : RegistrationListFilterMainViewModelBase<ChecklistFilter>
    {
        public ChecklistFilter Filter { get; }

        public ChecklistFilterMainViewModel(ChecklistFilter filter, bool isZoneLocked)
            : base(filter, isZoneLocked)
        {
            Filter = filter;
        }

        public void Clear()
        {
            Zones = null;
            Building = null;
            Level = null;
        }
    }
}
