/*
 * Bundles the signs, cached tasks, outbox task actions and drafts that a task sign lookup returns.
 */
using System.Collections.Generic;
using Field.Caching.Synchronization;
using Field.Service;
using Field.ViewModels;

namespace Field.Utilities
{
    public class TaskSignResult
    {
        public List<RegistrationSign> Signs;
        public List<TaskCompactItem> Tasks;
        public List<TaskAction> OutboxTasks;
        public List<APP_Draft> Drafts;
    }
}
