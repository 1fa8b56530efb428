/*
 * Pairs an open count with a closed count; as a struct it is copied on assignment and both fields
 * start at 0.
 */
namespace Field.ViewModels
{
    public struct CountResult
    {
        public int Open;
        public int Closed;
    }
}
