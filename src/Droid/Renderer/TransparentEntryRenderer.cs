/*
 * Registers an Android renderer for the shared TransparentEntry control. Once the base renderer
 * has set up the native text field, it removes that field's background and sets its text to a
 * fixed dark blue.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ralnelia.Renderer.TransparentEntry), typeof(ralnelia.Droid.Renderer.TransparentEntryRenderer))]

namespace ralnelia.Droid.Renderer
{
    public class TransparentEntryRenderer : EntryRenderer
    {
        public TransparentEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is read only after the base call, because that call is what sets up the
            // native view. If Control is still null, the colors are skipped.
            if (Control != null)
            {
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                // Rgb(25, 73, 125) is applied here, when the element is attached.
                Control.SetTextColor(Android.Graphics.Color.Rgb(25, 73, 125)); 
            }
        }
        
    }
}
