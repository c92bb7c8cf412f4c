// Stand-in for the Xamarin.Forms.Platform.Android package: the Entry and Picker renderers, each on a native EditText.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>Renders an Entry as an EditText.</summary>
    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }
    }

    /// <summary>Renders a Picker as an EditText that opens the choices.</summary>
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }
    }
}
