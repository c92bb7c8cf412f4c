// Stand-in for the Mono.Android package: the native text boxes behind Entry and Picker.
using Android.Content;
using Android.Graphics;

namespace Android.Widget
{
    /// <summary>A native view showing text in the colour last set.</summary>
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public Color? CurrentTextColor { get; private set; }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }
    }

    /// <summary>A native editable text box, drawn over Android's default box background.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Background = new Android.Graphics.Drawables.ColorDrawable(Color.Rgb(250, 250, 250));
        }
    }
}
