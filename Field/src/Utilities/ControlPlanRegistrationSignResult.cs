/*
 * Bundles the signs, the cached registrations and the outbox registration actions that a control
 * plan registration sign lookup returns.
 */
using System.Collections.Generic;
using Field.Caching.Synchronization;
using Field.Service;
using Field.ViewModels;

namespace Field.Utilities
{
    public class ControlPlanRegistrationSignResult
    {
        public List<RegistrationSign> Signs;
        public List<ChecklistCompactItem> Registrations;
        public List<ControlPlanRegistrationAction> OutboxRegistrations;
    }
}
