using Xamarin.Forms;

namespace Common
{
	/// <summary>
	/// Removes the underline Android draws under an entry. The platform registers the effect; elsewhere it does nothing.
	/// </summary>
	public class RemoveUnderlineEffectAndroid : RoutingEffect
	{
		public RemoveUnderlineEffectAndroid() : base("Common.RemoveUnderlineEffectAndroid")
		{
		}
	}
}
