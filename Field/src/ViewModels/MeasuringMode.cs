/*
 * AxisMeasure is 1, so AxisMeasureCut and FreeMeasure take 2 and 3, and the default 0 names no
 * mode.
 */
namespace Field.ViewModels
{
    public enum MeasuringMode
    {
        AxisMeasure = 1,
        AxisMeasureCut,
        FreeMeasure
    }
}
