// Stand-in for the Mono.Android package: an ARGB colour, as native views take it.
namespace Android.Graphics
{
    /// <summary>A colour with 8-bit alpha, red, green and blue.</summary>
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public static Color Rgb(int r, int g, int b)
        {
            return new Color((byte)r, (byte)g, (byte)b, 255);
        }

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }
}
