using System;
using Xamarin.Forms;

namespace Common.Animations
{
	/// <summary>
	/// An animation from start to end that runs its callback on each frame.
	/// </summary>
	public class ExtendedAnimation : Animation
	{
		public ExtendedAnimation(Action<double> callback, double start, double end, Easing easing = null, Action finished = null)
			: base(callback, start, end, easing, finished)
		{
		}
	}
}
