/*
 * Pairs a task action with the task it applies to. Given a full task, Perform wraps it after
 * giving it new identifiers. Given a compact item, it first fetches the task from the project
 * cache, and when none is cached it returns a result that holds only the item.
 */
using Common.Caching;
using Field.Caching;
using Field.Service;
using System;

namespace Field.Utilities
{
    public class TaskReportAction
    {
        public TaskActionEnum Action;

        public TaskReportAction() { }

        public TaskReportAction(TaskActionEnum action)
        {
            Action = action;
        }

        public ReportActionResult Perform(PostTask task)
        {
            ReportActionResult actionResult = new ReportActionResult
            {
                Action = Action,
                Task = task,
            };

            // This changes the caller's task object itself, overwriting both of its identifiers.
            actionResult.Task.SetGuids();
            return actionResult;
        }

        public ReportActionResult Perform(TaskCompactItem item)
        {
            var taskCache = ProjectCache.Instance.GetTaskCache(item.TaskID);
            taskCache.Poke();
            PostTask task = taskCache.Task;

            return task != null ? Perform(task) : new ReportActionResult { Item = item, Action = Action };
        }
    }

    public class ReportActionResult
    {
        public TaskCompactItem Item { get; set; }
        public TaskActionEnum Action { get; set; }
        public PostTask Task { get; internal set; }
    }
}
