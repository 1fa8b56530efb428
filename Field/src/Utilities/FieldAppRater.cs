/*
 * Gives the app rater a fixed score of 100, and leaves MinimumScore at its default of 0.
 */
using Common.Models;
using Common.Utilities;

namespace Field.Utilities
{
    class FieldAppRater : AppRater<AppRaterData>
    {
        public FieldAppRater(AppRaterData data) : base(data) { }

        protected override int MinimumScore { get; }

        protected override int ComputeScore()
        {
            return 100;
        }
    }
}
