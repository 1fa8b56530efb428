// Stand-in for the map engine's text-sign drawing modes (not rebuilt here). None draws only the
// signs' markers, which is the default; Full draws each text with an arrow to its position.
namespace Common.Overlay
{
    public enum TextDrawingMode
    {
        Default,
        Arrow,
        FullCentered,
        None = Default,
        Full = Arrow
    }
}
