/*
 * Holds one markup point as a pair of single-precision X and Y values.
 */
using System.Reflection;

namespace Field.Service {
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class MarkupCoordinate {
        public float X { get; set; }

        public float Y { get; set; }
    }
}
