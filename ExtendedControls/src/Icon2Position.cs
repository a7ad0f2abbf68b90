/*
 * Lists the placement choices taken by IconSource.Icon2Position for its second glyph.
 */
namespace ExtendedControls
{
    public enum Icon2Position
    {
        Hidden,
        Identical,
        Background,
        Left,
        Right,
        Top,
        Bottom,
        LeftCenter,
        RightCenter,
        TopCenter,
        BottomCenter,
    }
}
