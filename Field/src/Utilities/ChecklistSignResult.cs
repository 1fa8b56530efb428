/*
 * Bundles the signs, the cached checklists and the outbox checklist actions that a checklist sign
 * lookup returns.
 */
using System.Collections.Generic;
using Field.Caching.Synchronization;
using Field.Service;
using Field.ViewModels;

namespace Field.Utilities
{
    public class ChecklistSignResult
    {
        public List<RegistrationSign> Signs;
        public List<ChecklistCompactItem> Checklists;
        public List<ChecklistAction> OutboxChecklists;
    }
}
