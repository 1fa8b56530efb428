/*
 * A white, padded report grid with two column pairs side by side, each pair being an auto-sized
 * column followed by a star-sized column.
 */
using Xamarin.Forms;

namespace Field.Controls.Report
{
    public class DoubleColumnGrid : Grid
    {
        public DoubleColumnGrid()
        {
            BackgroundColor = Color.White;
            Padding = 10;
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The two 0.5 star columns share equally whatever width the two auto columns leave.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        }
    }
}
