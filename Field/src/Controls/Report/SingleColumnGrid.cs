/*
 * A white, padded report grid with two star columns whose split depends on
 * ReportView.IsNarrowDevice.
 */
using Xamarin.Forms;

namespace Field.Controls.Report
{
    public class SingleColumnGrid : Grid
    {
        public SingleColumnGrid()
        {
            BackgroundColor = Color.White;
            Padding = 10;
            // Narrow devices split the width 50/50; others give 30 percent to the first column and
            // 70 percent to the second.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ReportView.IsNarrowDevice ? 0.5 : 0.3, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ReportView.IsNarrowDevice ? 0.5 : 0.7, GridUnitType.Star) });
        }
    }
}
