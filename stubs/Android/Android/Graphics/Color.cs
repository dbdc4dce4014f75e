// Stands in for Android.Graphics.Color: an ARGB colour value with the named colours and parsing the app uses.
namespace Android.Graphics
{
    public partial struct Color
    {
        readonly int _argb;
        public Color(int argb) { _argb = argb; }

        public static Color Red => new(unchecked((int)0xFFFF0000));
        public static Color Green => new(unchecked((int)0xFF008000));
        public static Color Gray => new(unchecked((int)0xFF808080));
        public static Color DarkOrange => new(unchecked((int)0xFFFF8C00));

        public static Color Argb(int a, int r, int g, int b) => new((a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF));

        // "#RRGGBB" or "#AARRGGBB", as android.graphics.Color.parseColor reads them.
        public static Color ParseColor(string colorString)
        {
            if (colorString.StartsWith('#') && colorString.Length is 7 or 9)
            {
                var value = System.Convert.ToUInt32(colorString[1..], 16);
                return new(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
            }
            // Colour names such as red also end here and throw, though the real parseColor accepts
            // them.
            throw new System.ArgumentException("Unknown color");
        }

        public int ToArgb() => _argb;
        public override string ToString() => $"Color [A={(_argb >> 24) & 0xFF}, R={(_argb >> 16) & 0xFF}, G={(_argb >> 8) & 0xFF}, B={_argb & 0xFF}]";
        public static implicit operator int(Color color) => color._argb;
    }
}
