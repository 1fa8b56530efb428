using Field.DependencyServices;
using Xamarin.Forms;

namespace FieldHost
{
	/// <summary>
	/// IFieldUtils as FieldUtils_Droid gives it.
	/// </summary>
	public class HostFieldUtils : IFieldUtils
	{
		public Color TableViewBackgroundColor => Common.Utilities.CalbedexUtil.LightGray;
	}
}
