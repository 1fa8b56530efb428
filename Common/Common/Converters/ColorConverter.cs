using Xamarin.Forms;

namespace Common.Converters
{
    public static class ColorConverter
    {
        /// <summary>
        /// A colour from 0xAARRGGBB; a value without alpha byte (0xRRGGBB) is taken as opaque.
        /// </summary>
        public static Color UIntToColor(uint color)
        {
            if ((color & 0xFF000000) == 0)
                color |= 0xFF000000;
            return Color.FromUint(color);
        }
    }
}
