// Stand-in for the Mono.Android package: the background a view draws.
namespace Android.Graphics.Drawables
{
    /// <summary>Something a view draws behind itself.</summary>
    public abstract class Drawable
    {
    }

    /// <summary>A background of one colour (what SetBackgroundColor sets).</summary>
    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }

        public override string ToString()
        {
            return Color.ToString();
        }
    }
}
