/*
 * Replaces the Android renderer for the plain Xamarin.Forms Picker type, so every Picker is
 * affected. On first attachment it clears the native background, margins and padding, so the
 * picker sits flush inside its layout.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ralnelia.Droid.Renderer;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: ExportRenderer(typeof(Picker), typeof(TransparentPickerRenderer))]

namespace ralnelia.Droid.Renderer
{
    public class TransparentPickerRenderer : PickerRenderer
    {
        public TransparentPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            // OldElement is null only the first time an element is attached, so the reset runs
            // once per renderer. Control is used without a null check and relies on the base call
            // having built it.
            if (e.OldElement == null)
            {
                Control.Background = null;
                // Margins are copied from the control's current layout params and then zeroed. The
                // same object is then set on both the renderer and the native control, so neither
                // keeps an outer gap.
                ViewGroup.MarginLayoutParams MarginsLayoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                MarginsLayoutParams.SetMargins(0, 0, 0, 0);
                LayoutParameters = MarginsLayoutParams;
                Control.LayoutParameters = MarginsLayoutParams;
                // Padding is cleared on the native picker and on the renderer container, which
                // removes both inner insets.
                Control.SetPadding(0, 0, 0, 0);
                this.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
