/*
 * Control-plan registration filter popup model. It passes the filter and zone-lock flag to the
 * base, exposes the filter, and Clear nulls the zones, building and level.
 */
using Field.Models;

namespace Field.ViewModels.Popups
{
    internal class ControlPlanRegistrationFilterMainViewModel : RegistrationListFilterMainViewModelBase<ControlPlanRegistrationFilter> 
    {
        public ControlPlanRegistrationFilter Filter { get; }

        public ControlPlanRegistrationFilterMainViewModel(ControlPlanRegistrationFilter filter, bool isZoneLocked)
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
