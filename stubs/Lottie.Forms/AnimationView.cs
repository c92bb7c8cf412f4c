// Stand-in for the Lottie.Forms package: a plain view naming the animation it would play.
using Xamarin.Forms;

namespace Lottie.Forms
{
    /// <summary>A view that names its animation file; nothing is drawn.</summary>
    public class AnimationView : View
    {
        public string Animation { get; set; }

        public bool AutoPlay { get; set; }

        public bool Loop { get; set; }
    }
}
