/*
 * Supplies the Android values for IFieldUtils, such as the shared light grey used as the table
 * view background.
 */
using Android.Content;
using Field.DependencyServices;
using Xamarin.Forms;

namespace Field.Droid.DependencyServices
{
    public class FieldUtils_Droid : IFieldUtils
    {
        const string CHANNEL_ID = "calbedex_field_channel_id";

        public Color TableViewBackgroundColor
        {
            get { return Common.Utilities.CalbedexUtil.LightGray; }
        }
    }
}
