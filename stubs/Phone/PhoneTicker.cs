// Stand-in for the Android animation ticker of Xamarin.Forms: animation frames are signalled from a
// main-thread timer (about 60 per second). Like a phone whose "remove animations" setting is on, it
// reports animations as switched off unless AnimationsEnabled is set, so animations end at once.
using System;
using Xamarin.Forms.Internals;

namespace Stubs.Phone
{
    public sealed class PhoneTicker : Ticker
    {
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(16);
        private bool running;

        /// <summary>Whether animations run frame by frame (true) or finish at once (false, default).</summary>
        public static bool AnimationsEnabled { get; set; }

        public override bool SystemEnabled => AnimationsEnabled;

        protected override void EnableTimer()
        {
            if (running)
            {
                return;
            }

            running = true;
            PhoneMainThread.StartTimer(Frame, () =>
            {
                if (running)
                {
                    SendSignals(-1);
                }

                return running;
            });
        }

        protected override void DisableTimer()
        {
            running = false;
        }
    }
}
