// Stand-in for the sizes Android's native views report when Xamarin.Forms measures them: plain sizes
// from the text a view shows (about half the font size per character, 1.2 font sizes per line,
// wrapping at the width offered) and Android's usual minimum sizes for controls.
using System;
using System.Linq;
using Xamarin.Forms;

namespace Stubs.Phone
{
    /// <summary>
    /// Estimates a native view's size from a per-type table. Text views get a width from their
    /// character count and a line count from MeasureText, then padding and touch-sized minimums are
    /// added. Fit then caps the width at the constraint. Other views get fixed sizes, and views not
    /// listed take the space offered.
    /// </summary>
    public static class PhoneNativeSizes
    {
        private const double CharWidthPerFontSize = 0.5;
        private const double LineHeightPerFontSize = 1.2;
        private const double TouchSize = 48;

        public static SizeRequest Measure(VisualElement view, double widthConstraint, double heightConstraint)
        {
            Size size;
            switch (view)
            {
                case Label label:
                    size = MeasureText(TextOf(label), FontSizeOf(label.FontSize), label.LineHeight, widthConstraint,
                        label.LineBreakMode == LineBreakMode.WordWrap || label.LineBreakMode == LineBreakMode.CharacterWrap,
                        label.MaxLines);
                    return Fit(size, widthConstraint, label.FontSize);
                case Button button:
                    size = MeasureText(button.Text, FontSizeOf(button.FontSize), -1, Available(widthConstraint, 32), true, -1);
                    size = new Size(Math.Max(88, size.Width + 32), Math.Max(TouchSize, size.Height + 24));
                    break;
                case ImageButton _:
                    size = new Size(TouchSize, TouchSize);
                    break;
                case Entry entry:
                    size = MeasureText(Longer(entry.Text, entry.Placeholder), FontSizeOf(entry.FontSize), -1, double.PositiveInfinity, false, 1);
                    size = new Size(Math.Max(100, size.Width + 16), Math.Max(TouchSize, size.Height + 16));
                    break;
                case Editor editor:
                    size = MeasureText(Longer(editor.Text, editor.Placeholder), FontSizeOf(editor.FontSize), -1, Available(widthConstraint, 16), true, -1);
                    size = new Size(Math.Max(100, size.Width + 16), Math.Max(TouchSize, size.Height + 16));
                    break;
                case SearchBar searchBar:
                    size = MeasureText(Longer(searchBar.Text, searchBar.Placeholder), FontSizeOf(searchBar.FontSize), -1, double.PositiveInfinity, false, 1);
                    size = new Size(Math.Max(200, size.Width + 64), TouchSize);
                    break;
                case Picker picker:
                    size = MeasureText(Longer(picker.SelectedItem?.ToString(), picker.Title), FontSizeOf(picker.FontSize), -1, double.PositiveInfinity, false, 1);
                    size = new Size(Math.Max(100, size.Width + 16), TouchSize);
                    break;
                case DatePicker datePicker:
                    size = MeasureText(datePicker.Date.ToString(datePicker.Format ?? "d"), FontSizeOf(datePicker.FontSize), -1, double.PositiveInfinity, false, 1);
                    size = new Size(size.Width + 16, TouchSize);
                    break;
                case TimePicker timePicker:
                    size = MeasureText(DateTime.Today.Add(timePicker.Time).ToString(timePicker.Format ?? "t"), FontSizeOf(timePicker.FontSize), -1, double.PositiveInfinity, false, 1);
                    size = new Size(size.Width + 16, TouchSize);
                    break;
                case Switch _:
                    size = new Size(52, TouchSize);
                    break;
                case CheckBox _:
                    size = new Size(TouchSize, TouchSize);
                    break;
                case Slider _:
                    size = new Size(200, TouchSize);
                    break;
                case Stepper _:
                    size = new Size(100, TouchSize);
                    break;
                case ProgressBar _:
                    size = new Size(100, 4);
                    break;
                case ActivityIndicator _:
                    size = new Size(TouchSize, TouchSize);
                    break;
                // Every Image measures 24 by 24 here, whatever its source, whereas Android sizes
                // an image view from its loaded bitmap.
                case Image _:
                    size = new Size(24, 24);
                    break;
                default:
                    // Views that fill what they are given (web, lists drawn natively, maps, renderers
                    // of the app's own controls) take the space offered, or a screen-sized area.
                    size = new Size(
                        double.IsInfinity(widthConstraint) ? 360 : widthConstraint,
                        double.IsInfinity(heightConstraint) ? 640 : heightConstraint);
                    return new SizeRequest(size, new Size(40, 40));
            }

            return Fit(size, widthConstraint, 14);
        }

        private static SizeRequest Fit(Size size, double widthConstraint, double fontSize)
        {
            var request = new Size(Math.Min(size.Width, widthConstraint), size.Height);
            var minimum = new Size(
                Math.Min(request.Width, FontSizeOf(fontSize) * CharWidthPerFontSize),
                Math.Min(request.Height, FontSizeOf(fontSize) * LineHeightPerFontSize));
            return new SizeRequest(request, minimum);
        }

        private static Size MeasureText(string text, double fontSize, double lineHeight, double widthConstraint, bool wrap, int maxLines)
        {
            var charWidth = fontSize * CharWidthPerFontSize;
            var line = fontSize * (lineHeight > 0 ? LineHeightPerFontSize * lineHeight : LineHeightPerFontSize);
            var paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
            var width = 0.0;
            var lines = 0;
            foreach (var paragraph in paragraphs)
            {
                var paragraphWidth = paragraph.Length * charWidth;
                // For example, 30 characters at font size 14 are 210 wide; with 100 offered they
                // wrap to ceil(2.1) = 3 lines of 16.8, giving 100 by 50.4.
                if (wrap && !double.IsInfinity(widthConstraint) && widthConstraint > charWidth && paragraphWidth > widthConstraint)
                {
                    lines += (int)Math.Ceiling(paragraphWidth / widthConstraint);
                    width = widthConstraint;
                }
                else
                {
                    lines++;
                    width = Math.Max(width, paragraphWidth);
                }
            }

            if (maxLines > 0)
            {
                lines = Math.Min(lines, maxLines);
            }

            return new Size(width, Math.Max(1, lines) * line);
        }

        private static string TextOf(Label label) =>
            label.FormattedText != null
                ? string.Concat(label.FormattedText.Spans.Select(s => s.Text))
                : label.Text;

        private static string Longer(string a, string b) => (a ?? string.Empty).Length >= (b ?? string.Empty).Length ? a : b;

        private static double FontSizeOf(double fontSize) => fontSize > 0 ? fontSize : 14;

        private static double Available(double constraint, double padding) =>
            double.IsInfinity(constraint) ? constraint : Math.Max(0, constraint - padding);
    }
}
