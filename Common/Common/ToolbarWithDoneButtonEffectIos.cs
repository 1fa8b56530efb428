using Xamarin.Forms;

namespace Common
{
	/// <summary>
	/// Gives an entry's iOS keyboard a toolbar with a Done button. The platform registers the effect; elsewhere it does nothing.
	/// </summary>
	public class ToolbarWithDoneButtonEffectIos : RoutingEffect
	{
		public ToolbarWithDoneButtonEffectIos() : base("Common.ToolbarWithDoneButtonEffectIos")
		{
		}
	}
}
