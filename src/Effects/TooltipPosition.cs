/*
 * Names the four sides a tooltip can sit on, with fixed values 0 to 3.
 */
using Xamarin.Forms;

namespace ralnelia.Effects
{
    public enum TooltipPosition
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }
}
