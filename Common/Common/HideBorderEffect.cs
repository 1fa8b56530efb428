using Xamarin.Forms;

namespace Common
{
	/// <summary>
	/// Hides the border of an entry. The platform registers the effect; elsewhere it does nothing.
	/// </summary>
	public class HideBorderEffect : RoutingEffect
	{
		public HideBorderEffect() : base("Common.HideBorderEffect")
		{
		}
	}
}
