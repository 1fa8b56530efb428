/*
 * Pairs a task report with a flag marking whether it is outdated.
 */
using Field.Service;

namespace Field.Caching
{
	public class HasNewestReportResult
	{
		public APP_TaskReport Report { get; set; }
		public bool IsOutdated { get; set; }
	}
}
