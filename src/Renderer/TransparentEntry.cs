using Xamarin.Forms;

namespace ralnelia.Renderer
{
    /// <summary>
    /// An Entry drawn without its platform underline and background (see the Android renderer).
    /// </summary>
    public class TransparentEntry : Entry
    {
    }
}
