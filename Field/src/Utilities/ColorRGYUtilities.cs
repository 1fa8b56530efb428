/*
 * Converts ColorRGY values to icon names and localized display text, and to and from the numeric
 * string stored in answers. It also builds the segmented-control options for red, yellow and
 * green, in that order. The data string is the enum's integer as text; parsing text that is not an
 * integer gives None.
 */
using Common.Controls;
using Common.Utilities;
using System.Collections.Generic;

namespace Field.Utilities
{
    class ColorRGYUtilities
    {
        /// <summary>
        /// Each option uses the icon name as its constructor argument, Icon and Text, and holds the
        /// numeric data string in Data.
        /// </summary>
        public static List<SegmentedControlOption> GetColorSegmentedControlOptions()
        {
            return new List<SegmentedControlOption>
            {
                new SegmentedControlOption(ColorToIcon(ColorRGY.Red)) { Icon = ColorToIcon(ColorRGY.Red), Data = ColorToDataString(ColorRGY.Red), Text = ColorToIcon(ColorRGY.Red) },
                new SegmentedControlOption(ColorToIcon(ColorRGY.Yellow)) { Icon = ColorToIcon(ColorRGY.Yellow), Data = ColorToDataString(ColorRGY.Yellow), Text = ColorToIcon(ColorRGY.Yellow) },
                new SegmentedControlOption(ColorToIcon(ColorRGY.Green)) { Icon = ColorToIcon(ColorRGY.Green), Data = ColorToDataString(ColorRGY.Green), Text = ColorToIcon(ColorRGY.Green) },
            };
        }

        /// <summary>
        /// None has no icon and gives null; any undefined value throws.
        /// </summary>
        public static string ColorToIcon(ColorRGY color)
        {
            switch (color)
            {
                case ColorRGY.Green:
                    return "GreenDot.png";
                case ColorRGY.Yellow:
                    return "YellowDot.png";
                case ColorRGY.Red:
                    return "RedDot.png";
                case ColorRGY.None:
                    return null;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// None gives an empty string; any undefined value throws.
        /// </summary>
        public static string ColorToDisplayValue(ColorRGY color)
        {
            switch (color)
            {
                case ColorRGY.Green:
                    return L.T("Green");
                case ColorRGY.Yellow:
                    return L.T("Yellow");
                case ColorRGY.Red:
                    return L.T("Red");
                case ColorRGY.None:
                    return "";
                default:
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// The inverse of DataStringToColor, so the enum round-trips through stored answer text.
        /// </summary>
        public static string ColorToDataString(ColorRGY color)
        {
            var colorEnum = (int)color;
            return colorEnum.ToString();
        }

        /// <summary>
        /// Blank data gives null without parsing.
        /// </summary>
        public static string DataStringToIcon(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return null;
            }
            return ColorToIcon(DataStringToColor(data));
        }

        /// <summary>
        /// Only text that is not an integer falls back to None. A parsed integer is not
        /// range-checked, so an undefined value later throws in ColorToIcon.
        /// </summary>
        public static ColorRGY DataStringToColor(string data)
        {
            if (!int.TryParse(data, out var colorEnum))
            {
                colorEnum = (int)ColorRGY.None;
            }

            return (ColorRGY)colorEnum;
        }
    }
}
