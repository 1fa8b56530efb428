/*
 * Four print task kinds, implicitly numbered 0 to 3, with SingleReport as the default.
 */
namespace Field.ViewModels.Popups
{
	public enum PrintTaskTypes
	{
		SingleReport,
		WorkerReport,
		OverviewDrawing,
		StatusReport
	}
}
