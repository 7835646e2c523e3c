/*
 * Lists the four screen corners: top left, top right, bottom left, bottom right.
 */
namespace FairHazards
{
    internal enum HudCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }
}
