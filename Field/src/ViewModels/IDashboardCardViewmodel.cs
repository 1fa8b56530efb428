/*
 * Contract for a dashboard card that updates with or without cache and exposes a badge count, a
 * busy flag with change event, and a nullable last-update time.
 */
using System;

namespace Field.ViewModels
{
    public interface IDashboardCardViewmodel
    {
        void Update(bool loadFromCache);
        int BadgeValue { get; set; }
        bool IsBusy { get; set; }
        event EventHandler IsBusyChanged;
        DateTime? LastUpdated { get; }
        void DisposeViewModel();
    }
}
